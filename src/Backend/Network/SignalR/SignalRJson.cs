/*
 * Thin static wrappers over Newtonsoft.Json. ToJson uses the default settings when none are given,
 * and FromString deserializes straight to T.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR
{
        public static class SignalRJson
        {
            public static string ToJson<T>(T data, JsonSerializerSettings settings = null)
            {
                return settings != null 
                    ? JsonConvert.SerializeObject(data, settings) 
                    : JsonConvert.SerializeObject(data);
            }

            public static T FromString<T>([NotNull] string data)
            {
                return JsonConvert.DeserializeObject<T>(data);
            }
        }
}
