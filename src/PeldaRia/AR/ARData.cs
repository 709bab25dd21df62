/*
 * Holds one AR data set, made of a route, object and panorama arrays. It converts the set to and
 * from gzip-compressed JSON, either from a byte array or by streaming from a file.
 */
using System;
using System.IO;
using System.IO.Compression;
using fastJSON;
using Mapbox.Json;
using PeldaRia.Utils;
using UnityEngine;

namespace PeldaRia.AR
{
    [Serializable]
    public class ARData
    {
        public ARRouteData Route;
        public ARObjectData[] Objects;
        public ARPanoramaData[] Panoramas;
        public ARPanoramaData[] Panoramas20;

        public byte[] SaveToByteData()
        {
            // Serializes with fastJSON and then gzips the text; LoadFromByteData reverses both
            // steps.
            return EncoderUtils.ToGzipBytes(JSON.ToJSON(this));
        }

        public static ARData LoadFromByteData(byte[] data)
        {
            // Unity's JsonUtility fills public serializable fields by name, so a field that is
            // missing from the JSON keeps its default value.
            return JsonUtility.FromJson<ARData>(EncoderUtils.UncompressGzipToString(data));
        }
        
        /// <summary>
        /// Decompresses and parses the file as a stream, without building the whole JSON string
        /// first. The added VectorDataConverter takes part in reading the data, and File.Open
        /// throws if the file does not exist.
        /// </summary>
        public static ARData LoadFromFile(string path)
        {
            var serializer = new JsonSerializer();
            serializer.Converters.Add(new Maths.VectorDataConverter());
            using (FileStream fileStream = File.Open(path, FileMode.Open))
            {
                using (var gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
                {
                    using (var sr = new StreamReader(gzipStream))
                    {
                        using(var reader = new JsonTextReader(sr))
                        {
                            return serializer.Deserialize<ARData>(reader);
                        }
                    }
                }
            }
        }
    }
}
