/*
 * Declares registering and unregistering a user, reporting a background or foreground change, and
 * registering an AnalyticContext.
 */
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.User;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface IAnalyticDataRegistration
    {
        void RegisterUser(UserData user);
        void UnregisterUser();
        void UserSessionActivityChanged(bool appOnBackground);
        void RegisterContext(AnalyticContext context);
    }
}
