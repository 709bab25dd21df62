/*
 * Lets Newtonsoft.Json read and write VectorData as an object with x, y and z properties. ReadJson
 * walks tokens up to the closing brace, copies those three names and ignores others. WriteJson
 * always writes all three in that order.
 */
using System;
using Newtonsoft.Json;

namespace PeldaRia.Maths
{
    /// <summary>
    /// Reads and writes <see cref="VectorData"/> as a JSON object {"x":..,"y":..,"z":..}; a
    /// missing component reads as 0 and null as null.
    /// </summary>
    public class VectorDataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(VectorData);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives a null VectorData. Otherwise the reader is expected to sit on the
            // opening brace.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var result = new VectorData();
            while (reader.Read() && reader.TokenType != JsonToken.EndObject)
            {
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    continue;
                }

                var name = (string)reader.Value;
                // Moves onto the value. A null value counts as 0, and Convert.ToSingle turns the
                // long or double the reader holds into a float, so {"x":1} sets x to 1f.
                reader.Read();
                var value = Convert.ToSingle(reader.Value ?? 0);
                // Names other than x, y and z are skipped. A component that never appears keeps
                // its default.
                switch (name)
                {
                    case "x": result.x = value; break;
                    case "y": result.y = value; break;
                    case "z": result.z = value; break;
                }
            }

            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var v = (VectorData)value;
            // A null value casts to null and is written as JSON null.
            if (v == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(v.x);
            writer.WritePropertyName("y");
            writer.WriteValue(v.y);
            writer.WritePropertyName("z");
            writer.WriteValue(v.z);
            writer.WriteEndObject();
        }
    }
}
