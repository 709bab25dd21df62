using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Writes enum values as camelCase names ("TrainingStarted" as "trainingStarted") and reads
    /// them back in any letter case.
    /// </summary>
    public class CamelCaseEnumConverter : StringEnumConverter
    {
        public CamelCaseEnumConverter() : base(new CamelCaseNamingStrategy())
        {
        }
    }
}
