/*
 * Describes an authenticated GET that returns a list of achievement records for the given id. The
 * id is inserted unchanged after the route, and the base operation sends the request with a
 * ten-second timeout.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Career.Achievements
{
	public class CareerAchievementsApiGatewayOperation : BaseAuthApiGatewayOperation<List<CareerAchievementData>>
	{
		private const string FeatureUriPath = "/achievements/users";

		public CareerAchievementsApiGatewayOperation(string firebaseuid, CancellationToken cancellationToken = default) 
			: base(HttpMethod.Get, $"{FeatureUriPath}/{firebaseuid}", cancellationToken: cancellationToken)
		{
			Timeout = TimeSpan.FromSeconds(10);
		}
	}
}
