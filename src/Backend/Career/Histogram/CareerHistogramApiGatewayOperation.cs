/*
 * Describes an authenticated GET on a fixed overview route whose response becomes a
 * CareerHistogramData, with a ten-second request timeout.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Career.Histogram
{
	public class CareerHistogramApiGatewayOperation : BaseAuthApiGatewayOperation<CareerHistogramData>
	{
		private const string FeatureUriPath = "/career/user-overview";

		public CareerHistogramApiGatewayOperation(CancellationToken cancellationToken = default)
			: base(HttpMethod.Get, FeatureUriPath, cancellationToken: cancellationToken)
		{
			Timeout = TimeSpan.FromSeconds(10);
		}
	}
}
