/*
 * Resource kinds for a charge request, serialized as "part" and "preset".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Sydenor.Backend.Coins.Model
{
    public enum ChargeRequestResourceType
    {
        [EnumMember(Value = "part")]
        Part = 0,
        [EnumMember(Value = "preset")]
        Preset = 1
    }
}
