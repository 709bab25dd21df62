/*
 * Onboarding question kinds; Sport carries the ObsoleteRunningMode attribute.
 */
using Sydenor.Utils;

namespace Sydenor.Backend.Onboarding.Model
{
    public enum SegmentationQuestionType
    {
        [ObsoleteRunningMode]
        Sport = 0,
        TimeSpentPerWeek = 1,
        ExpectedValue = 2
    }
}
