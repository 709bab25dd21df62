/*
 * Builds a cancellable GET request for the feature list of one app version; for appVersion
 * "2.10.0" the path is "new_app_features/2.10.0/features.json" under AppConfig.CdnUrl.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Updater.Api
{
    public class FeatureListApiGatewayOperation : BaseHttpApiOperation<CdnFeatureListResult>
    {
        public FeatureListApiGatewayOperation(string appVersion, CancellationToken ct = default) : base(HttpMethod.Get, new Uri(AppConfig.CdnUrl), $"new_app_features/{appVersion}/" + CdnFeatureListResult.ApiPath, cancellationToken: ct)
        {

        }
    }
}
