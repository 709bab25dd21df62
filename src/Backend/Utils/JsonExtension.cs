using Newtonsoft.Json;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// JSON text of objects sent to other apps, written by their Newtonsoft attributes.
    /// </summary>
    public static class JsonExtension
    {
        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
