/*
 * Weekly time buckets from under three hours to over ten. The EnumMember strings equal the member
 * names but are set separately, so renaming a member does not change its string form.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Onboarding.Model
{
    public enum TimeSpentPerWeekAnswerType
    {
        [EnumMember(Value = "None")]
        None = -1,
        [EnumMember(Value = "LessThen3Hours")]
        LessThen3Hours = 0,
        [EnumMember(Value = "UpTo5Hours")]
        UpTo5Hours = 1,
        [EnumMember(Value = "UpTo10Hours")]
        UpTo10Hours = 2,
        [EnumMember(Value = "MoreThen10Hours")]
        MoreThen10Hours = 3,
    }
}
