/*
 * Serialization container that adds the task list, read from the "tasks" member, to the base
 * challenge data.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Sydenor.Backend.Challenge.Models.DataContainer;

namespace Sydenor.Backend.TrialChallenge.Model.DataContainer
{
    public class TrialChallengeData : ChallengeData
    {
        [DataMember(Name = "tasks")]
        public List<TrialChallengeTaskData> Tasks { get; set; }
    }
}
