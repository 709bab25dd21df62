/*
 * Asks the backend for multiplayer server details for either a route or an online race, always for
 * cycling. It turns the reply into a connection string and a set of connection-limitation flags.
 * The ids are sent only when positive, so passing 0 leaves that parameter out.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MPCommon.Messages;
using NLog;
using Sydenor.Backend.Api;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.AR {
    public class ApiOperationGetMultiplayerServerInfo : ApiOperation<MultiplayerServerInfo> {
        public const int UnselectedRouteId = 0;
        public const int UnselectedRaceId = 0;

        private const string CommunicationField = "communicationlimit";
        private readonly int routeId;
        private readonly int raceId;

        public ApiOperationGetMultiplayerServerInfo(int routeId, int raceId, ApiManager apiManager = null) : base(apiManager) {
            this.routeId = routeId;
            this.raceId = raceId;
        }

        protected override string Uri => "/multiplayer/server";

        /// <summary>
        /// With routeId 12 and raceId 0, only routeid=12 and sporttype=cycling are sent.
        /// </summary>
        protected override void SetUpParameters( IDictionary<string, string> p ) {
            if (routeId > 0) {
                p["routeid"] = routeId.ToString();
            }

            if (raceId > 0) {
                p["raceid"] = raceId.ToString();
            }
            
            p["sporttype"] = "cycling";
        }

        /// <summary>
        /// Maps the limitation text to flags: "limit_outgoing_incoming" sets both the outgoing and
        /// the incoming flag. A missing or unknown value is logged as an error and left as
        /// NoLimitation.
        /// </summary>
        protected override MultiplayerServerInfo ParseResultObject( IDictionary<string, object> json ) {
            var connection = ConnectionLimitationStatus.NoLimitation;
            var communicationLimitation = JsonConvertor.GetString(json, CommunicationField, null);
            switch ( communicationLimitation ) {
                case "no_limit":
                    connection = ConnectionLimitationStatus.NoLimitation;
                    break;
                case "limit_outgoing":
                    connection = ConnectionLimitationStatus.OutgoingLimitation;
                    break;
                case "limit_outgoing_incoming":
                    connection = ConnectionLimitationStatus.OutgoingLimitation | ConnectionLimitationStatus.IncomingLimitation;
                    break;
                default:
                    Log.Error("Not valid field: "  + CommunicationField + " value:'" + communicationLimitation + "' from " + Uri + ".");
                    break;
            }
            
            // A configured fake limitation replaces whatever the server returned.
            if (AppConfig.FakeMultiplayerConnectionLimitation.HasValue) {
                connection = AppConfig.FakeMultiplayerConnectionLimitation.Value;
            }
            
            return new MultiplayerServerInfo {
                                                 ConnectionString = JsonConvertor.GetString(json, "connectionstring", null),
                                                 ConnectionLimitation = connection
                                             };
        }
        
        static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
