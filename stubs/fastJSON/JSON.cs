// Stand-in for fastJSON's JSON class (fastJSON serializer), handing the work to Newtonsoft.Json.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace fastJSON
{
    /// <summary>
    /// Turns objects into JSON text and back with fastJSON's rules: public fields and properties
    /// (properties without a public setter only with ShowReadOnlyProperties), names from
    /// [DataMember(Name = ...)], members with an attribute of IgnoreAttributes skipped, nulls left
    /// out unless SerializeNullValues, enums as numbers with UseValuesOfEnums, dates as UTC with
    /// UseUTCDateTime. Values read into an object-typed place become Dictionary&lt;string, object&gt;,
    /// List&lt;object&gt;, string, long, double, bool or null, as <see cref="Parse"/> gives them.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// The parameters used when a call passes none.
        /// </summary>
        public static JSONParameters Parameters = new JSONParameters();

        private static readonly ConcurrentDictionary<string, FastJsonContractResolver> Resolvers =
            new ConcurrentDictionary<string, FastJsonContractResolver>();

        public static string ToJSON(object obj)
        {
            return ToJSON(obj, Parameters);
        }

        public static string ToJSON(object obj, JSONParameters param)
        {
            return Write(obj, param, Formatting.None);
        }

        /// <summary>
        /// Indented JSON, FormatterIndentSpaces spaces a level.
        /// </summary>
        public static string ToNiceJSON(object obj, JSONParameters param)
        {
            return Write(obj, param, Formatting.Indented);
        }

        public static T ToObject<T>(string json)
        {
            return ToObject<T>(json, Parameters);
        }

        public static T ToObject<T>(string json, JSONParameters param)
        {
            var serializer = JsonSerializer.Create(CreateSettings(param));
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                return serializer.Deserialize<T>(reader);
            }
        }

        /// <summary>
        /// The JSON as plain values: objects as Dictionary&lt;string, object&gt;, arrays as
        /// List&lt;object&gt;, whole numbers as long, other numbers as double, dates left as strings.
        /// </summary>
        public static object Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                if (!reader.Read())
                {
                    return null;
                }
                return PlainValueConverter.ReadValue(reader);
            }
        }

        /// <summary>
        /// A copy made by writing the object out and reading it back, nulls and date kinds kept.
        /// </summary>
        public static T DeepCopy<T>(T obj)
        {
            var settings = CreateSettings(Parameters);
            settings.NullValueHandling = NullValueHandling.Include;
            settings.DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind;
            settings.DateFormatString = "o";
            var text = JsonConvert.SerializeObject(obj, settings);
            return JsonConvert.DeserializeObject<T>(text, settings);
        }

        private static string Write(object obj, JSONParameters param, Formatting formatting)
        {
            var serializer = JsonSerializer.Create(CreateSettings(param));
            using (var text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            using (var writer = new JsonTextWriter(text))
            {
                writer.Formatting = formatting;
                writer.Indentation = param.FormatterIndentSpaces;
                serializer.Serialize(writer, obj);
                writer.Flush();
                return text.ToString();
            }
        }

        private static JsonSerializerSettings CreateSettings(JSONParameters param)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = GetResolver(param),
                NullValueHandling = param.SerializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore,
                DateTimeZoneHandling = param.UseUTCDateTime ? DateTimeZoneHandling.Utc : DateTimeZoneHandling.Unspecified,
                DateFormatString = "yyyy-MM-dd'T'HH:mm:ss" + (param.DateTimeMilliseconds ? ".fff" : "") + (param.UseUTCDateTime ? "'Z'" : ""),
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double,
                StringEscapeHandling = param.UseEscapedUnicode ? StringEscapeHandling.EscapeNonAscii : StringEscapeHandling.Default,
                TypeNameHandling = TypeNameHandling.None,
                MetadataPropertyHandling = MetadataPropertyHandling.Ignore
            };
            settings.Converters.Add(new PlainValueConverter());
            if (!param.UseValuesOfEnums)
            {
                settings.Converters.Add(new StringEnumConverter());
            }
            return settings;
        }

        private static FastJsonContractResolver GetResolver(JSONParameters param)
        {
            var key = param.ShowReadOnlyProperties + "|" + string.Join("|", param.IgnoreAttributes.Select(t => t.AssemblyQualifiedName));
            return Resolvers.GetOrAdd(key, _ => new FastJsonContractResolver(param.ShowReadOnlyProperties, param.IgnoreAttributes.ToArray()));
        }

        /// <summary>
        /// Picks the members fastJSON writes and reads, and their names.
        /// </summary>
        private class FastJsonContractResolver : DefaultContractResolver
        {
            private readonly bool showReadOnlyProperties;
            private readonly Type[] ignoreAttributes;

            public FastJsonContractResolver(bool showReadOnlyProperties, Type[] ignoreAttributes)
            {
                this.showReadOnlyProperties = showReadOnlyProperties;
                this.ignoreAttributes = ignoreAttributes;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);

                var dataMember = member.GetCustomAttribute<DataMemberAttribute>();
                if (dataMember?.Name != null)
                {
                    property.PropertyName = dataMember.Name;
                }

                if (ignoreAttributes.Any(a => member.IsDefined(a, true)))
                {
                    property.Ignored = true;
                }

                if (member is PropertyInfo info && info.GetSetMethod() == null && !showReadOnlyProperties)
                {
                    property.Ignored = true;
                }

                return property;
            }
        }

        /// <summary>
        /// Reads a value bound for an object-typed place as plain dictionaries, lists and
        /// primitives.
        /// </summary>
        private class PlainValueConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(object);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return ReadValue(reader);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Reads the value at the reader's current token, leaving the reader on its last token.
            /// </summary>
            public static object ReadValue(JsonReader reader)
            {
                while (reader.TokenType == JsonToken.Comment)
                {
                    reader.Read();
                }

                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        var dictionary = new Dictionary<string, object>();
                        while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                        {
                            if (reader.TokenType == JsonToken.Comment)
                            {
                                continue;
                            }
                            var name = (string)reader.Value;
                            reader.Read();
                            dictionary[name] = ReadValue(reader);
                        }
                        return dictionary;
                    case JsonToken.StartArray:
                        var list = new List<object>();
                        while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                        {
                            if (reader.TokenType == JsonToken.Comment)
                            {
                                continue;
                            }
                            list.Add(ReadValue(reader));
                        }
                        return list;
                    case JsonToken.Integer:
                        return reader.Value is BigInteger big ? (object)(double)big : Convert.ToInt64(reader.Value);
                    case JsonToken.Float:
                        return Convert.ToDouble(reader.Value);
                    case JsonToken.Null:
                    case JsonToken.Undefined:
                        return null;
                    default:
                        return reader.Value;
                }
            }
        }
    }
}
