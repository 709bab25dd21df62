/*
 * Serialization container for one timed message of a task: its text, when it starts and how many
 * seconds it stays shown.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.TrialChallenge.Model.DataContainer
{
    public class TrialChallengeTaskInstructionData
    {
        [DataMember(Name = "showFrom")]
        public double ShowAt { get; set; }

        [DataMember(Name = "showForSeconds")]
        public double ShowForSeconds { get; set; }

        [DataMember(Name = "message")]
        public string Text { get; set; }
    }
}
