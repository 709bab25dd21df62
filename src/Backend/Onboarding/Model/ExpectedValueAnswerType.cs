/*
 * Answers to the expected-value question. The EnumMember values give each member's string form,
 * and None is -1 so that real answers start at 0.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Onboarding.Model
{
    public enum ExpectedValueAnswerType
    {
        [EnumMember(Value = "None")]
        None = -1,
        [EnumMember(Value = "Fitness")]
        Fitness = 0,
        [EnumMember(Value = "Races")]
        Races = 1,
        [EnumMember(Value = "RouteScenery")]
        RouteScenery = 2,
        [EnumMember(Value = "Motivation")]
        Motivation = 3,
    }
}
