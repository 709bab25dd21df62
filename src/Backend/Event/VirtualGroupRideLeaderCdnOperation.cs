/*
 * Downloads a virtual group ride leader file and returns its timeseries as a list of values per
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia.Utils;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event
{
    public class VirtualGroupRideLeaderCdnOperation : BaseCdnOperation<Dictionary<SydenorAttribute, List<double>>>
    {
        private readonly Uri uri;

        public VirtualGroupRideLeaderCdnOperation(Uri uri, IRetryHttpRequestAsyncPolicy retryPolicy, System.Threading.CancellationToken token)
            : base(uri, HttpCompletionOption.ResponseContentRead, retryPolicy, token)
        {
            this.uri = uri;
        }

        /// <summary>
        /// The timeseries field is a Base64 string of gzip-compressed JSON; it is decoded,
        /// decompressed and then deserialized into the attribute map.
        /// </summary>
        protected override async Task<Dictionary<SydenorAttribute, List<double>>> ParseResponseAsync(HttpResponseMessage response)
        {
            var json = await response.Content.ReadAsStringAsync();
            var resultDict = (IDictionary<string, object>)fastJSON.JSON.Parse(json);
            var result = JsonConvertor.GetString(resultDict, "timeseries");
            return fastJSON.JSON.ToObject<Dictionary<SydenorAttribute, List<double>>>(EncoderUtils.FromBase64GzipString(result));
        }
    }
}
