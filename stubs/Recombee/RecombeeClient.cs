// Stand-in for the Recombee API client (Recombee.ApiClient): sends recommendation requests
// over HTTP to the database's endpoint, signed with the secret token as the Recombee API asks
// (hmac_timestamp and hmac_sign query parameters), and reads the JSON answer.
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Recombee.ApiClient.ApiRequests;
using Recombee.ApiClient.Bindings;
using Recombee.ApiClient.Util;

namespace Recombee.ApiClient
{
    /// <summary>
    /// A client of one Recombee database.
    /// </summary>
    public class RecombeeClient
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private readonly string databaseId;
        private readonly string secretToken;
        private readonly Uri baseUri;

        /// <summary>
        /// baseUri (a host name) and port replace the region's endpoint when given.
        /// </summary>
        public RecombeeClient(string databaseId, string secretToken, bool useHttpsAsDefault, string baseUri, int? port, Region? region)
        {
            this.databaseId = databaseId;
            this.secretToken = secretToken;
            string host = baseUri ?? RegionHost(region ?? Region.EuWest);
            var builder = new UriBuilder(useHttpsAsDefault ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, host);
            if (port.HasValue)
            {
                builder.Port = port.Value;
            }

            this.baseUri = builder.Uri;
        }

        public Task<RecommendationResponse> SendAsync(RecommendItemsToItem request)
        {
            return PostAsync<RecommendationResponse>(request);
        }

        public Task<RecommendationResponse> SendAsync(RecommendNextItems request)
        {
            return PostAsync<RecommendationResponse>(request);
        }

        private async Task<T> PostAsync<T>(Request request)
        {
            string path = "/" + databaseId + request.Path;
            string signed = path + (path.Contains("?") ? "&" : "?") + "hmac_timestamp=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string sign;
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secretToken ?? string.Empty)))
            {
                sign = BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(signed))).Replace("-", string.Empty).ToLowerInvariant();
            }

            var uri = new Uri(baseUri, signed + "&hmac_sign=" + sign);
            string body = JsonConvert.SerializeObject(request.BodyParameters().Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value));
            using (var content = new StringContent(body, Encoding.UTF8, "application/json"))
            using (HttpResponseMessage response = await Client.PostAsync(uri, content))
            {
                string answer = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // A failed status gives HttpRequestException with code and body here; the
                    // Recombee client throws its own ResponseException.
                    throw new HttpRequestException($"Recombee answered {(int)response.StatusCode}: {answer}");
                }

                return JsonConvert.DeserializeObject<T>(answer);
            }
        }

        private static string RegionHost(Region region)
        {
            switch (region)
            {
                case Region.EuWest:
                    return "rapi-eu-west.recombee.com";
                default:
                    // Only EuWest has a host here; any other region throws, while the Recombee
                    // client maps each region it offers.
                    throw new ArgumentOutOfRangeException(nameof(region), region, null);
            }
        }
    }
}
