/*
 * Sport answers, with the whole enum marked ObsoleteRunningMode; None is -1 and Cycling is 0.
 */
using System.Runtime.Serialization;
using Sydenor.Utils;

namespace Sydenor.Backend.Onboarding.Model
{
    [ObsoleteRunningMode]
    public enum SportAnswerType
    {
        [EnumMember(Value = "None")]
        None = -1,
        [EnumMember(Value = "Cycling")]
        Cycling = 0
    }
}
