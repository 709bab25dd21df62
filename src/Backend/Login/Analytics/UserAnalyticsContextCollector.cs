/*
 * Supplies the user_context analytics context, holding the user's Firebase UID and email as
 * parameters. Both setters return this, so calls chain into Register as LoginAnalyticsEventManager
 * does.
 */
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.Login.Analytics
{
    [UsedImplicitly]
    public class UserAnalyticsContextCollector : BaseGenericAnalyticsContextDataCollector
    {
        public override string ContextName => "user_context";

        public UserAnalyticsContextCollector WithFirebaseUID(string firebaseUid)
        {
            DataCollector.WithParameterValue("firebase_uid", firebaseUid);
            return this;
        }

        public UserAnalyticsContextCollector WithEmail(string email)
        {
            DataCollector.WithParameterValue("email", email);
            return this;
        }
    }
}
