/*
 * Message objects for monitoring: a login that carries a username and password, a logout with no
 * data, and an online race selection that carries its EventData.
 */
using Sydenor.Backend.Event;

namespace Sydenor.Backend.Monitoring.Messages
{
    public class MonitoringLoginMessage
    {
        public readonly string username;
        public readonly string userPassword;

        public MonitoringLoginMessage(string username, string userPassword)
        {
            this.username = username;
            this.userPassword = userPassword;
        }
    }

    public class MonitoringLogoutMessage
    {
    }

    public class MonitoringSelectOnlineRaceMessage
    {
        public readonly EventData onlinerace;

        public MonitoringSelectOnlineRaceMessage(EventData onlinerace)
        {
            this.onlinerace = onlinerace;
        }
    }
}
