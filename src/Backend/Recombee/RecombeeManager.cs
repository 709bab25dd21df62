/*
 * Asks Recombee for a route to ride next after a given route. The client is built once from the
 * AppConfig database id, private token and region, with TLS on. The user's Firebase uid is read
 * from the token provider on each call. A first call sends an item-to-item request under the
 * similarItems scenario; passing the returned RecommId back fetches the following item of that
 * same recommendation instead.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Recombee.ApiClient;
using Recombee.ApiClient.ApiRequests;
using Recombee.ApiClient.Bindings;
using Recombee.ApiClient.Util;
using PeldaRia.Logging;
using Sydenor.Backend.Login;
using Sydenor.Backend.Recombee.Models;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Recombee
{
	public class RecombeeManager : IRecombeeManager
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		private const int RecombeeDelayInSeconds = 2592000; // 30 days

		private string FirebaseUid => oAuthTokenProvider.FirebaseUid;
		
		private readonly IOAuthTokenProvider oAuthTokenProvider;
		
		private readonly RecombeeClient client;
		
		public RecombeeManager(IOAuthTokenProvider oAuthTokenProvider)
		{
			this.oAuthTokenProvider = oAuthTokenProvider;

			string databaseId = AppConfig.RecombeeDatabaseId;
			string privateToken = AppConfig.RecombeePrivateToken;
			bool enableTls = true;
			Region? useRegion = AppConfig.RecombeeRegion;

			client = new RecombeeClient(databaseId, privateToken, enableTls, null, null, useRegion);
		}

		public async Task<RecombeeResult<RecombeeItemData>> RecommendRideNextRoute(string routeId, string recommId = null)
		{
			try
			{
				// Route 42 becomes route-42, the id form the items carry in Recombee.
				string recombeeItemId = RecombeeUtils.ToRecombeeItemId(routeId, RecombeeEntityType.Route);
				
				var recommendRequest = new RecommendItemsToItem(
					recombeeItemId,
					FirebaseUid,
					1,
					"similarItems",
					null,
					true,
					null,
					null,
					null,
					null,
					null,
					null,
					null,
					null,
					RecombeeDelayInSeconds);
			
				var recommendNextRequest = new RecommendNextItems(
					recommId,
					1);
				
				// Both requests are built up front; an empty or null recommId selects the
				// item-to-item request, and any other value selects the follow-up.
				RecommendationResponse result = string.IsNullOrEmpty(recommId)
					? await client.SendAsync(recommendRequest)
					: await client.SendAsync(recommendNextRequest);
				
				// Only the first item is mapped. An empty or null response yields null, and so
				// does any exception, which is logged as a warning.
				return result?.Recomms?.Length > 0
					? new RecombeeResult<RecombeeItemData>(result.RecommId, result.Recomms[0].ToRecombeeItem())
					: null;
			}
			catch (Exception ex)
			{
				Log.Warn(ex, "Failed to recommend next route for route with id: {0}", routeId);
				return null;
			}
		}
	}
}
