/*
 * Describes an authenticated GET on a fixed user-status route, with no id in the path, whose
 * response becomes a CareerInfoData; the timeout is set to ten seconds.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Career.CareerInfo
{
	public class CareerInfoApiGatewayOperation : BaseAuthApiGatewayOperation<CareerInfoData>
	{
		private const string FeatureUriPath = "/career/user-status";

		public CareerInfoApiGatewayOperation(CancellationToken cancellationToken = default)
			: base(HttpMethod.Get, FeatureUriPath, cancellationToken: cancellationToken)
		{
			Timeout = TimeSpan.FromSeconds(10);
		}
	}
}
