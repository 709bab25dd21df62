/*
 * Aggregator payload that the controller publishes for each received in-app message; it wraps the
 * non-null message.
 */
using JetBrains.Annotations;

namespace Sydenor.UI.Braze.Data
{
    public class BrazeInAppMessageReceivedMessage
    {
        #region Properties

        [NotNull]
        public InAppMessageData Message { get; }

        #endregion

        #region Constructors


        public BrazeInAppMessageReceivedMessage([NotNull] InAppMessageData message)
        {
            Message = message;
        }

        #endregion
    }
}
