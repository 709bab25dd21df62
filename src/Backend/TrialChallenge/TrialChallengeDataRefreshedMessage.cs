/*
 * Carries a refreshed TrialChallengeItem as the payload of a message object.
 */
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.TrialChallenge
{
    public class TrialChallengeDataRefreshedMessage
    {
        public TrialChallengeItem Data { get; }

        public TrialChallengeDataRefreshedMessage(TrialChallengeItem data)
        {
            Data = data;
        }
    }
}
