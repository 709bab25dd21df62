// Stand-in for the app's servers: the route catalog and the route calls (categories, lists, detail,
// recommendations, favourites, ratings, virtual partners, split results, live segments).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// The route calls of the dashboard, the route detail and a ride's start.
    /// </summary>
    public static class Routes
    {
        public static void Map(WebApplication app, ServerState state)
        {
            var catalog = RouteCatalog.Of(state);

            app.MapGet("/route/categories", async (HttpRequest request) =>
            {
                var p = await Api.Params(request);
                var cycling = p.GetValueOrDefault("suitableforcycling") == "1";
                var categories = state.Data.Json("routes-categories.json").AsArray().Select(c => c.DeepClone().AsObject())
                    .Where(c => !cycling || (bool)c["suitableforcycling"])
                    .Select(c =>
                    {
                        c["picture"] = state.Url($"/media/categories/{(int)c["id"]}.png");
                        return c;
                    });
                return Results.Json(new JsonArray(categories.ToArray<JsonNode>()));
            });

            app.MapGet("/route/list", async (HttpContext context) =>
            {
                var p = await Api.Params(context.Request);
                var user = state.Users.Caller(context);
                var routes = catalog.All();
                if (int.TryParse(p.GetValueOrDefault("category"), out var category))
                {
                    routes = routes.Where(r => r["categories"].AsArray().Any(c => (int)c == category)).ToList();
                }
                if (p.TryGetValue("name", out var name))
                {
                    routes = routes.Where(r => ((string)r["name"]).Contains(name, StringComparison.OrdinalIgnoreCase)).ToList();
                }
                if (p.GetValueOrDefault("supportsar") == "true")
                {
                    routes = routes.Where(r => r["ar"] != null).ToList();
                }
                if (p.GetValueOrDefault("arfirst") == "true")
                {
                    routes = routes.OrderBy(r => r["ar"] == null).ToList();
                }
                return Results.Json(new JsonArray(routes.Select(r => (JsonNode)catalog.Info(r, user)).ToArray()));
            });

            app.MapGet("/route/detail", async (HttpContext context) =>
            {
                var p = await Api.Params(context.Request);
                var route = catalog.Find(p.GetValueOrDefault("routeid"));
                return route == null ? Api.Error(4040, "Route not found.", 404) : Results.Json(catalog.Detail(route, state.Users.Caller(context)));
            });

            // Routes the user has not ridden: with riders on now, in a running challenge, or featured
            // (the dashboard's route tile leaves featured ones out).
            app.MapGet("/route/recommended", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                var ridden = user == null ? new HashSet<int>() : state.Activities.Of(user.Uid).Select(a => RouteCatalog.RouteOf(a)).ToHashSet();
                var result = new JsonArray();
                foreach (var route in catalog.All().Where(r => !ridden.Contains((int)r["routeid"])))
                {
                    var riders = Multiplayer.RidersOn(state, (int)route["routeid"]);
                    var challenge = Challenges.Running(state).FirstOrDefault(c => c["segments"].AsArray().Any(s => (int)s["routeid"] == (int)route["routeid"]));
                    if (riders > 0)
                    {
                        result.Add(new JsonObject { ["route"] = catalog.Info(route, user), ["reason"] = "online", ["attributes"] = new JsonObject { ["users"] = riders } });
                    }
                    else if (challenge != null)
                    {
                        var attribute = new JsonObject { ["id"] = (int)challenge["id"], ["name"] = (string)challenge["title"], ["logourl"] = state.Url("/challenges/files/" + challenge["logo"]) };
                        result.Add(new JsonObject { ["route"] = catalog.Info(route, user), ["reason"] = "challenge", ["attributes"] = new JsonObject { ["challenge"] = attribute } });
                    }
                    else if (route["featured"] != null && (bool)route["featured"])
                    {
                        result.Add(new JsonObject { ["route"] = catalog.Info(route, user), ["reason"] = "featured" });
                    }
                }
                return Results.Json(result);
            });

            app.MapMethods("/user/route/favourite", new[] { "PUT", "DELETE" }, async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var route = catalog.Find((await Api.Params(context.Request)).GetValueOrDefault("routeid"));
                if (route == null)
                {
                    return Api.Error(4040, "Route not found.", 404);
                }
                catalog.SetFavourite(user, (int)route["routeid"], context.Request.Method == "PUT");
                return Results.Json(new JsonObject { ["routeid"] = (int)route["routeid"], ["favourite"] = context.Request.Method == "PUT" });
            });

            app.MapPost("/route/rate", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var p = await Api.Params(context.Request);
                var route = catalog.Find(p.GetValueOrDefault("routeid"));
                if (route == null)
                {
                    return Api.Error(4040, "Route not found.", 404);
                }
                if (!int.TryParse(p.GetValueOrDefault("rating"), out var stars) || stars < 1 || stars > 5)
                {
                    return Api.Error(4000, "The rating must be 1 to 5.");
                }
                catalog.Rate(user, (int)route["routeid"], stars);
                var info = catalog.Info(route, user);
                return Results.Json(new JsonObject { ["rating"] = (int)info["rating"], ["ratingcount"] = (int)info["ratingcount"] });
            });

            app.MapGet("/route/virtualpartners", async (HttpContext context) =>
            {
                var p = await Api.Params(context.Request);
                var route = catalog.Find(p.GetValueOrDefault("routeid"));
                if (route == null)
                {
                    return Api.Error(4040, "Route not found.", 404);
                }
                IEnumerable<JsonObject> partners = catalog.Partners(route);
                if (p.TryGetValue("username", out var name))
                {
                    partners = partners.Where(x => ((string)x["username"] ?? "").Contains(name, StringComparison.OrdinalIgnoreCase));
                }
                else if (double.TryParse(p.GetValueOrDefault("wattkg"), NumberStyles.Float, CultureInfo.InvariantCulture, out var wattKg))
                {
                    partners = partners.Where(x => WattKg(x) >= wattKg);
                }
                else if (double.TryParse(p.GetValueOrDefault("duration"), NumberStyles.Float, CultureInfo.InvariantCulture, out var duration))
                {
                    partners = partners.Where(x => (long)x["duration"] <= duration);
                }
                Func<JsonObject, double> key = p.GetValueOrDefault("orderby") == "wattkg" ? WattKg : x => (long)x["duration"];
                if (p.ContainsKey("orderby"))
                {
                    partners = p.GetValueOrDefault("orderdir") == "desc" ? partners.OrderByDescending(key) : partners.OrderBy(key);
                }
                int.TryParse(p.GetValueOrDefault("offset"), out var offset);
                var limit = int.TryParse(p.GetValueOrDefault("limit"), out var l) ? l : int.MaxValue;
                return Results.Json(new JsonArray(partners.Skip(offset).Take(limit).ToArray<JsonNode>()));
            });

            app.MapGet("/workout/detail", async (HttpRequest request) =>
            {
                var p = await Api.Params(request);
                var ride = catalog.PartnerRide(p.GetValueOrDefault("workoutid"));
                if (ride == null)
                {
                    return Api.Error(4058, "Workout not found.", 404);
                }
                var wanted = JsonNode.Parse(p.GetValueOrDefault("timeseriesids") ?? "[]").AsArray().Select(n => (int)n).ToHashSet();
                var series = new JsonArray();
                foreach (var (attribute, values) in ride.Value.Series.Where(s => wanted.Contains(s.Key)))
                {
                    series.Add(new JsonObject { ["meta"] = new JsonObject { ["atributeid"] = attribute }, ["data"] = new JsonArray(values.Select(v => (JsonNode)(double.IsNaN(v) ? 0 : Math.Round(v, 2))).ToArray()) });
                }
                return Results.Json(new JsonObject { ["workoutid"] = ride.Value.Id, ["userid"] = ride.Value.UserId, ["timeseries"] = Zlib(series.ToJsonString()) });
            });

            app.MapGet("/route/splitresults", async (HttpRequest request) =>
            {
                var route = catalog.Find((await Api.Params(request)).GetValueOrDefault("routeid"));
                return route == null ? Api.Error(4040, "Route not found.", 404) : Results.Json(catalog.SplitResults(route));
            });

            app.MapGet("/leaderboards/routes/{id}/splits", (string id) =>
            {
                var route = catalog.Find(id);
                return route == null ? Api.Refused("route_not_found", "Route not found.") : Results.Json(catalog.SplitResults(route));
            });

            // A user who has not linked the segment service: no segments, no premium.
            app.MapGet("/providers/strava/live-segments/routes/{id}", (string id) =>
                catalog.Find(id) == null
                    ? Api.Refused("route_not_found", "Route not found.")
                    : Results.Json(new JsonObject { ["premiumUser"] = false, ["segments"] = new JsonArray() }));
        }

        private static double WattKg(JsonObject partner)
        {
            var weight = (double)partner["userweight"];
            return weight > 0 ? (double)partner["poweravg"] / weight : 0;
        }

        /// <summary>Base64 of zlib-compressed UTF-8 text, as the partner time series travel.</summary>
        private static string Zlib(string text)
        {
            using var output = new MemoryStream();
            using (var zlib = new ZLibStream(output, CompressionLevel.Optimal))
            {
                zlib.Write(Encoding.UTF8.GetBytes(text));
            }
            return Convert.ToBase64String(output.ToArray());
        }
    }

    /// <summary>
    /// The routes of Data/routes-catalog.json with what users add to them: ratings, favourites,
    /// riders online, and the results of the activities uploaded on them.
    /// </summary>
    public sealed class RouteCatalog
    {
        private const string RatingsName = "route-ratings";
        private const string FavouritesName = "route-favourites";
        /// <summary>The series a partner's ride carries: cadence, speed, power, distance.</summary>
        private static readonly int[] PartnerSeries = { 1, 2, 3, 5 };
        private static readonly ConditionalWeakTable<ServerState, RouteCatalog> Catalogs = new ConditionalWeakTable<ServerState, RouteCatalog>();

        private readonly ServerState state;
        private readonly List<JsonObject> routes;
        private readonly Dictionary<int, Dictionary<string, int>> ratings;
        private readonly Dictionary<string, List<int>> favourites;

        private RouteCatalog(ServerState state)
        {
            this.state = state;
            routes = state.Data.Json("routes-catalog.json").AsArray().Select(r => r.AsObject()).ToList();
            ratings = state.Store.Load<Dictionary<int, Dictionary<string, int>>>(RatingsName);
            favourites = state.Store.Load<Dictionary<string, List<int>>>(FavouritesName);
        }

        /// <summary>A partner's ride: its id, rider and time series by attribute id.</summary>
        public struct Ride
        {
            public int Id;
            public int UserId;
            public Dictionary<int, List<double>> Series;
        }

        /// <summary>The one catalog of a running service.</summary>
        public static RouteCatalog Of(ServerState state)
        {
            return Catalogs.GetValue(state, s => new RouteCatalog(s));
        }

        /// <summary>The catalog's routes (their data entries, which callers do not change).</summary>
        public List<JsonObject> All()
        {
            return routes.ToList();
        }

        public JsonObject Find(string routeId)
        {
            return int.TryParse(routeId, out var id) ? routes.FirstOrDefault(r => (int)r["routeid"] == id) : null;
        }

        public static int RouteOf(StoredActivity activity)
        {
            return activity.Data["routeId"] is JsonValue v && v.TryGetValue<int>(out var id) ? id : 0;
        }

        /// <summary>The route's info fields as the route tiles read them, for user (may be null).</summary>
        public JsonObject Info(JsonObject route, User user)
        {
            var id = (int)route["routeid"];
            var points = route["geometry"].AsArray().Select(g => ((double)g["distance"], (double)g["altitude"])).ToList();
            var length = points[^1].Item1;
            double upclimb = 0, maxSlope = 0;
            for (var i = 1; i < points.Count; i++)
            {
                var rise = points[i].Item2 - points[i - 1].Item2;
                upclimb += Math.Max(rise, 0);
                maxSlope = Math.Max(maxSlope, rise / (points[i].Item1 - points[i - 1].Item1) * 100);
            }
            var (rating, count) = Rating(route);
            var info = new JsonObject
            {
                ["routeid"] = id,
                ["name"] = (string)route["name"],
                ["countryid"] = (string)route["countryid"],
                ["videoscreen"] = state.Url($"/media/routes/{id}/videoscreen.png"),
                ["profile"] = state.Url($"/media/routes/{id}/profile.png"),
                ["version"] = (int)route["version"],
                ["rating"] = rating,
                ["ratingcount"] = count,
                ["length"] = length,
                ["upclimb"] = (int)Math.Round(upclimb),
                ["maxslope"] = Math.Round(maxSlope, 1),
                ["avgslope"] = Math.Round(upclimb / length * 100, 1),
                ["favourite"] = user != null && IsFavourite(user, id),
                ["cycling"] = true,
                ["multilap"] = route["multilap"] != null && (bool)route["multilap"],
                ["estimatedtime"] = (int)route["estimatedtime"],
                ["onlineusers"] = Multiplayer.RidersOn(state, id),
                ["coins"] = (int)route["coins"],
                ["categories"] = route["categories"].DeepClone(),
            };
            if (route["video"] is JsonObject video)
            {
                var file = (string)video["file"];
                info["videos"] = new JsonArray(new JsonObject
                {
                    ["quality"] = (int)video["quality"],
                    ["url"] = state.Url("/media/videos/" + file),
                    ["size"] = new FileInfo(state.Data.PathOf(file)).Length,
                    ["oflow"] = false,
                });
            }
            if (route["ar"] != null)
            {
                info["arfile"] = state.Url($"/media/ar/{id}.json.gz");
            }
            return info;
        }

        /// <summary>The info fields with the geometry, video points, splits and the route's records (ms).</summary>
        public JsonObject Detail(JsonObject route, User user)
        {
            var detail = Info(route, user);
            detail["geometry"] = route["geometry"].DeepClone();
            detail["splits"] = route["splits"].DeepClone();
            detail["videopoints"] = route["video"]?["videopoints"]?.DeepClone() ?? new JsonArray();
            var finishes = Best((int)route["routeid"], (double)detail["length"]);
            detail["record"] = finishes.Count > 0 ? finishes[0].Ms : 0;
            detail["userrecord"] = finishes.FirstOrDefault(f => f.Activity.Uid == user?.Uid).Ms;
            return detail;
        }

        /// <summary>Each split of the route with each user's best time to it, fastest first.</summary>
        public JsonArray SplitResults(JsonObject route)
        {
            var result = new JsonArray();
            foreach (var split in route["splits"].AsArray())
            {
                var results = new JsonArray();
                foreach (var (activity, ms) in Best((int)route["routeid"], (double)split["distance"]))
                {
                    var profile = state.Users.ByUid(activity.Uid)?.Profile;
                    results.Add(new JsonObject
                    {
                        ["userid"] = activity.UserId,
                        ["firebaseUID"] = activity.Uid,
                        ["position"] = results.Count + 1,
                        ["time"] = ms,
                        ["avatar"] = profile?["avatar"]?.DeepClone(),
                        ["username"] = profile?["username"]?.DeepClone(),
                        ["usercountryid"] = profile?["countryid"]?.DeepClone(),
                    });
                }
                result.Add(new JsonObject { ["splitname"] = (string)split["name"], ["distance"] = (double)split["distance"], ["results"] = results });
            }
            return result;
        }

        /// <summary>
        /// The rides offered as virtual partners on the route: the catalog's recorded rides and
        /// the uploaded rides that reached its finish (id: their place in the uploads, from 1).
        /// </summary>
        public List<JsonObject> Partners(JsonObject route)
        {
            var id = (int)route["routeid"];
            var length = (double)route["geometry"].AsArray()[^1]["distance"];
            var result = state.Data.Json("routes-partners.json").AsArray().Select(x => x.DeepClone().AsObject()).Where(x => (int)x["routeid"] == id).ToList();
            foreach (var x in result)
            {
                x["speedavg"] = Math.Round(length / ((long)x["duration"] / 1000.0) * 3.6, 1);
            }
            var uploads = state.Activities.All();
            for (var i = 0; i < uploads.Count; i++)
            {
                var activity = uploads[i];
                var seconds = RouteOf(activity) == id ? TimeAt(activity, length) : null;
                if (seconds == null)
                {
                    continue;
                }
                var profile = state.Users.ByUid(activity.Uid)?.Profile;
                var user = activity.Data["user"];
                var power = ActivityStore.Series(activity.Data, 3).Where(v => !double.IsNaN(v)).ToList();
                result.Add(new JsonObject
                {
                    ["workoutid"] = i + 1,
                    ["username"] = profile?["username"]?.DeepClone(),
                    ["usersex"] = profile?["sex"]?.DeepClone(),
                    ["useravatar"] = profile?["avatar"]?.DeepClone(),
                    ["userftp"] = (int)((double?)user?["FTP"] ?? 0),
                    ["userweight"] = (double?)user?["weightKg"] ?? 0,
                    ["poweravg"] = power.Count > 0 ? Math.Round(power.Average(), 1) : 0,
                    ["duration"] = (long)(seconds.Value * 1000),
                    ["speedavg"] = Math.Round(length / seconds.Value * 3.6, 1),
                    ["mode"] = ((string)activity.Data["activityType"] ?? "").Contains("timetrial", StringComparison.OrdinalIgnoreCase) ? "timetrial" : "normal",
                    ["firebase_uid"] = activity.Uid,
                });
            }
            return result;
        }

        /// <summary>
        /// A partner's ride by its id: a catalog ride at an even pace over its route (one sample a
        /// second), or an uploaded ride's own series, speed in km/h.
        /// </summary>
        public Ride? PartnerRide(string workoutId)
        {
            if (!int.TryParse(workoutId, out var id))
            {
                return null;
            }
            var uploads = state.Activities.All();
            if (id >= 1 && id <= uploads.Count)
            {
                var activity = uploads[id - 1];
                var series = new Dictionary<int, List<double>>();
                foreach (var attribute in PartnerSeries)
                {
                    series[attribute] = ActivityStore.Series(activity.Data, attribute).Select(v => attribute == 2 ? v * 3.6 : v).ToList();
                }
                return new Ride { Id = id, UserId = activity.UserId, Series = series };
            }
            var partner = state.Data.Json("routes-partners.json").AsArray().FirstOrDefault(x => (int)x["workoutid"] == id);
            var route = partner == null ? null : Find(((int)partner["routeid"]).ToString());
            if (route == null)
            {
                return null;
            }
            var length = (double)route["geometry"].AsArray()[^1]["distance"];
            var seconds = (int)Math.Ceiling((long)partner["duration"] / 1000.0);
            var speed = length / ((long)partner["duration"] / 1000.0);
            var samples = Enumerable.Range(0, seconds + 1).ToList();
            return new Ride
            {
                Id = id,
                Series = new Dictionary<int, List<double>>
                {
                    [1] = samples.Select(_ => (double)partner["cadence"]).ToList(),
                    [2] = samples.Select(_ => speed * 3.6).ToList(),
                    [3] = samples.Select(_ => (double)partner["poweravg"]).ToList(),
                    [5] = samples.Select(t => Math.Min(speed * t, length)).ToList(),
                },
            };
        }

        public void SetFavourite(User user, int routeId, bool favourite)
        {
            lock (favourites)
            {
                var list = favourites.TryGetValue(user.Uid, out var l) ? l : favourites[user.Uid] = new List<int>();
                list.Remove(routeId);
                if (favourite)
                {
                    list.Add(routeId);
                }
                state.Store.Save(FavouritesName, favourites);
            }
        }

        /// <summary>A user's rating replaces the one they gave before.</summary>
        public void Rate(User user, int routeId, int stars)
        {
            lock (ratings)
            {
                var route = ratings.TryGetValue(routeId, out var r) ? r : ratings[routeId] = new Dictionary<string, int>();
                route[user.Uid] = stars;
                state.Store.Save(RatingsName, ratings);
            }
        }

        private bool IsFavourite(User user, int routeId)
        {
            lock (favourites)
            {
                return favourites.TryGetValue(user.Uid, out var list) && list.Contains(routeId);
            }
        }

        /// <summary>The catalog's rating merged with the users' ratings: rounded mean and count.</summary>
        private (int, int) Rating(JsonObject route)
        {
            double sum = (int)route["rating"] * (int)route["ratingcount"];
            var count = (int)route["ratingcount"];
            lock (ratings)
            {
                if (ratings.TryGetValue((int)route["routeid"], out var users))
                {
                    sum += users.Values.Sum();
                    count += users.Count;
                }
            }
            return (count == 0 ? 0 : (int)Math.Round(sum / count), count);
        }

        /// <summary>
        /// Each user's best time (ms) to reach distance on the route, fastest first, from the
        /// uploaded rides on it whose distance was not moved by a teleport.
        /// </summary>
        private List<(StoredActivity Activity, long Ms)> Best(int routeId, double distance)
        {
            return state.Activities.All()
                .Where(a => RouteOf(a) == routeId && !((bool?)a.Data["pinTeleportUsed"] ?? false))
                .Select(a => (Activity: a, Seconds: TimeAt(a, distance)))
                .Where(x => x.Seconds != null)
                .GroupBy(x => x.Activity.Uid)
                .Select(g => g.OrderBy(x => x.Seconds).First())
                .OrderBy(x => x.Seconds)
                .Select(x => (x.Activity, (long)Math.Round(x.Seconds.Value * 1000)))
                .ToList();
        }

        /// <summary>
        /// Seconds from the start until the ride's distance series (one sample a second) reached
        /// distance, between samples by linear interpolation; null when it never did.
        /// </summary>
        private static double? TimeAt(StoredActivity activity, double distance)
        {
            var d = ActivityStore.Series(activity.Data, 5);
            var i = d.FindIndex(x => x >= distance);
            if (i < 0)
            {
                return null;
            }
            return i == 0 || double.IsNaN(d[i - 1]) ? i : i - 1 + (distance - d[i - 1]) / (d[i] - d[i - 1]);
        }
    }
}
