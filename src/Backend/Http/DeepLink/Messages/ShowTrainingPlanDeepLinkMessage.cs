using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    /// <summary>
    /// Message for showing user training plan data - <see cref="TrainingPlanId"/>
    /// </summary>
    public class ShowTrainingPlanDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-training-plan";
        private const string TrainingPlanIdParameterCaption = "training-plan-id";

        /// <summary>
        /// Training plan id that is going to be shown
        /// </summary>
        public int TrainingPlanId { get; }

        public ShowTrainingPlanDeepLinkMessage(Uri uri) :
            base(UriHostAction, uri)
        {
            // The id must be present and parse as an int. A blank or non-numeric value throws with
            // the same "Missing parameter" message as an absent one.
            if (!TryGetParameterAsInt(ParseParametersFromUri(uri), TrainingPlanIdParameterCaption, out int trainingPlanId))
            {
                throw new ArgumentException(
                    $"Cannot process deeplink: '{uri.Host}'. Missing parameter: " +
                    $"'{TrainingPlanIdParameterCaption}' in the url: {uri.OriginalString}");
            }

            TrainingPlanId = trainingPlanId;
        }
    }
}
