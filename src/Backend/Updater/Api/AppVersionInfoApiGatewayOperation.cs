/*
 * Builds a cancellable GET request to AppConfig.CdnUrl plus "app-versions.json", whose response is
 * read as a CdnVersionInfoResult.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Updater.Api
{
    public class AppVersionInfoApiGatewayOperation : BaseHttpApiOperation<CdnVersionInfoResult>
    {
        public AppVersionInfoApiGatewayOperation(CancellationToken ct = default) : base(HttpMethod.Get, new Uri(AppConfig.CdnUrl), CdnVersionInfoResult.ApiPath, cancellationToken: ct)
        {
        }
    }
}
