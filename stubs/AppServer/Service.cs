// Stand-in for the app's servers: the calls of the start-up (network check, app versions, feature
// flags, translations, customer care, the place of an address) and the analytics collectors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace AppServer
{
    /// <summary>
    /// The calls of the start-up, answered from the data files, and the collectors, which keep the
    /// analytics events they receive.
    /// </summary>
    public static class Service
    {
        public static void Map(WebApplication app, ServerState state)
        {
            var events = state.Store.Load<List<JsonObject>>("analytics");

            app.MapMethods("/", new[] { "HEAD" }, () => Results.Ok());

            app.MapGet("/cdn/app-versions.json", () => Results.Json(Urls(state, state.Data.Json("app-versions.json"))));

            app.MapGet("/cdn/new_app_features/{version}/features.json", (string version) =>
            {
                var features = state.Data.Json("app-features.json")[version];
                return features == null
                    ? Results.NotFound()
                    : Results.Json(new JsonObject { ["app_version"] = version, ["features_list"] = Urls(state, features.DeepClone()) });
            });

            app.MapPost("/features", async (HttpRequest request) =>
            {
                var body = await Body(request);
                var userId = body?["userId"]?.GetValue<int>() ?? -1;
                var flags = state.Data.Json("feature-flags.json");
                var on = flags["everyone"].AsArray().Select(f => f.GetValue<string>());
                if (state.Users.ById(userId) != null)
                {
                    on = on.Concat(flags["users"].AsArray().Select(f => f.GetValue<string>()));
                }
                return Results.Json(on.ToList());
            });

            app.MapGet("/localization-resources", () =>
            {
                var translations = state.Data.Json("translations.json");
                var languages = translations["languages"].AsObject();
                return Results.Json(translations["resources"].AsObject().Select(resource => new JsonObject
                {
                    ["fileName"] = resource.Key + ".json",
                    ["locales"] = new JsonArray(resource.Value.AsObject().Select(locale => (JsonNode)new JsonObject
                    {
                        ["twoLetterCodeIso"] = locale.Key,
                        ["langName"] = languages[locale.Key]?.GetValue<string>() ?? locale.Key,
                        ["content"] = locale.Value.DeepClone(),
                    }).ToArray()),
                }).ToList());
            });

            app.MapGet("/customer-care/contact", () => Results.Json(state.Data.Json("customer-care.json")));

            app.MapGet("/geoip", (HttpContext context) =>
            {
                var address = context.Connection.RemoteIpAddress ?? IPAddress.Loopback;
                address = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
                var place = state.Data.Json("geoip.json").AsArray()
                    .Select(n => (network: IPNetwork.Parse(n["network"].GetValue<string>()), code: n["countryCode"].GetValue<string>()))
                    .Where(n => n.network.Contains(address))
                    .OrderByDescending(n => n.network.PrefixLength)
                    .FirstOrDefault();
                return place.code == null ? Results.NotFound() : Results.Json(new JsonObject { ["countryCode"] = place.code });
            });

            // Every event in the body is kept and named whatever query string comes with it, while
            // Google Analytics discards Measurement Protocol events that arrive without a valid
            // measurement_id and api_secret.
            app.MapPost("/mp/collect", async (HttpRequest request) =>
            {
                var body = await Body(request);
                foreach (var e in body?["events"]?.AsArray() ?? new JsonArray())
                {
                    Keep(state, events, "ga", e?["name"]?.GetValue<string>(), e);
                }
                return Results.NoContent();
            });

            app.MapPost("/com.snowplowanalytics.snowplow/tp2", async (HttpRequest request) =>
            {
                var body = await Body(request);
                foreach (var e in body?["data"]?.AsArray() ?? new JsonArray())
                {
                    Keep(state, events, "snowplow", SnowplowName(e), e);
                }
                return Results.Ok();
            });
        }

        /// <summary>
        /// Makes the paths (starting with a slash) of the node's url fields absolute on this
        /// service, so that data files need not know its address; gives the node.
        /// </summary>
        internal static JsonNode Urls(ServerState state, JsonNode node)
        {
            if (node is JsonArray array)
            {
                foreach (var item in array)
                {
                    Urls(state, item);
                }
            }
            else if (node is JsonObject obj)
            {
                foreach (var pair in obj.ToList())
                {
                    if (pair.Key.EndsWith("url", StringComparison.OrdinalIgnoreCase) && pair.Value is JsonValue value
                        && value.TryGetValue(out string path) && path.StartsWith("/"))
                    {
                        obj[pair.Key] = state.Url(path);
                    }
                    else
                    {
                        Urls(state, pair.Value);
                    }
                }
            }
            return node;
        }

        /// <summary>The request's JSON body, or null when it has none or it isn't JSON.</summary>
        internal static async Task<JsonNode> Body(HttpRequest request)
        {
            try
            {
                return await JsonNode.ParseAsync(request.Body);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static void Keep(ServerState state, List<JsonObject> events, string collector, string name, JsonNode e)
        {
            lock (events)
            {
                events.Add(new JsonObject { ["collector"] = collector, ["name"] = name, ["received"] = Api.Date(DateTime.UtcNow), ["event"] = e?.DeepClone() });
                state.Store.Save("analytics", events);
            }
            Console.WriteLine($"analytics {collector}: {name}");
        }

        /// <summary>
        /// A Snowplow event's name: its type ("e"), with the schema of a self-describing event's
        /// data or a structured event's category and action.
        /// </summary>
        private static string SnowplowName(JsonNode e)
        {
            var type = e?["e"]?.GetValue<string>();
            var unstructured = e?["ue_pr"]?.GetValue<string>();
            if (unstructured == null && e?["ue_px"] != null)
            {
                unstructured = Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(e["ue_px"].GetValue<string>()));
            }
            if (unstructured != null)
            {
                return type + " " + JsonNode.Parse(unstructured)?["data"]?["schema"]?.GetValue<string>();
            }
            return type == "se" ? $"se {e["se_ca"]}/{e["se_ac"]}" : type;
        }
    }
}
