/*
 * Holds the server reply, plus helpers that build the request with exactly one id set. The other
 * id stays at its unselected value of 0, so only one id parameter goes to the server.
 */
using System.Threading;
using System.Threading.Tasks;
using MPCommon.Messages;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.AR {
    public class MultiplayerServerInfo {
        public string ConnectionString { get; set; }
        public ConnectionLimitationStatus ConnectionLimitation { get; set; }
    }

    public static class MultiplayerServerInfoDownloader {
        public static async Task<MultiplayerServerInfo> GetRoute(int routeId, CancellationToken token)
        {
            var apiCall = new ApiOperationGetMultiplayerServerInfo(routeId: routeId, raceId: ApiOperationGetMultiplayerServerInfo.UnselectedRaceId);
            return await apiCall.SendAsync(token);
        }
        public static async Task<MultiplayerServerInfo> GetOnlineRace(int onlineRaceId, CancellationToken token)
        {
            var apiCall = new ApiOperationGetMultiplayerServerInfo(routeId: ApiOperationGetMultiplayerServerInfo.UnselectedRouteId, raceId: onlineRaceId);
            return await apiCall.SendAsync(token);
        }
    }
}
