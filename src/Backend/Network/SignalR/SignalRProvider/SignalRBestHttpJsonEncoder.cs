/*
 * Converts SignalR hub messages between objects and JSON with Newtonsoft.Json for BestHTTP.
 * ConvertTo retypes an object by serializing and then deserializing it, DecodeAs reads one message
 * from a buffer slice, and Encode writes UTF-8 JSON into a pooled buffer with a terminator byte
 * added.
 */
using System.IO;
using System.Text;
using BestHTTP.PlatformSupport.Memory;
using BestHTTP.SignalRCore;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.SignalRProvider
{
    public sealed class SignalRBestHttpJsonEncoder : IEncoder
    {
        public object ConvertTo(System.Type toType, object obj)
        {
            var serialized = JsonConvert.SerializeObject(obj);
            return JsonConvert.DeserializeObject(serialized, toType);
        }

        public T DecodeAs<T>(BufferSegment buffer)
        {
            // Only Count bytes starting at Offset are read, and the serializer uses default
            // settings.
            using(StreamReader sr = new StreamReader(new MemoryStream(buffer.Data, buffer.Offset, buffer.Count)))
            using(JsonTextReader reader = new JsonTextReader(sr))
            {
                JsonSerializer serializer = new JsonSerializer();
                return serializer.Deserialize<T>(reader);
            }
        }

        public BufferSegment Encode<T>(T value)
        {
            string outString = JsonConvert.SerializeObject(value);
            int byteCount = Encoding.UTF8.GetByteCount(outString);
            // The extra byte holds the terminator. The pooled array may be longer than needed, so
            // only the returned segment's count is meaningful, and the buffer passes to the caller
            // inside that segment.
            byte[] rented = BufferPool.Get(byteCount + 1, true);
            Encoding.UTF8.GetBytes(outString, 0, outString.Length, rented, 0);
            // record separator
            rented[byteCount] = 30;
            return new BufferSegment(rented, 0, byteCount + 1);
        }
    }
}
