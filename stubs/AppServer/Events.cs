// Stand-in for the app's servers: events (races and group rides), registration to them, their
// pictures, the virtual leaders' rides and the instant rides.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// The calls on events. The events of Data/events.json start again and again at times counted
    /// from the server's start, so their status follows the server's clock; registrations are kept per
    /// event id. Instant rides start again and again from the server's start.
    /// </summary>
    public static class Events
    {
        private const string Name = "event-registrations";

        /// <summary>Keys of the event data that only the server reads.</summary>
        private static readonly string[] ServerOnly = { "startminutes", "durationminutes", "everyminutes", "password", "image", "leader" };

        /// <summary>The keys of a rider's public profile (/user/profile) and their names in an event's riders.</summary>
        private static readonly (string, string)[] RiderKeys =
        {
            ("username", "username"), ("firstname", "firstname"), ("lastname", "lastname"), ("team", "team"), ("avatar", "avatar"), ("countryid", "countrycode"),
            ("ftp", "ftp"), ("sex", "gender"), ("skincolor", "skincolor"), ("jersey_color", "jersey_color"), ("jersey_id", "jersey_id"),
        };

        public static void Map(WebApplication app, ServerState state)
        {
            var started = DateTime.UtcNow;
            var registrations = state.Store.Load<Dictionary<int, List<int>>>(Name);

            // The events as the program reads them, in order of their start.
            List<JsonObject> Catalog()
            {
                var data = state.Data.Json("events.json");
                var entering = TimeSpan.FromMinutes((double)data["enteringminutes"]);
                var now = DateTime.UtcNow;
                return data["events"].AsArray().Select(item =>
                {
                    var source = item.AsObject();
                    // The event repeats every everyminutes: this is its first run that has not ended.
                    var first = started.AddMinutes((double)source["startminutes"]);
                    var duration = (double)source["durationminutes"];
                    var start = first.AddMinutes((double)source["everyminutes"] * (Math.Floor(((now - first).TotalMinutes - duration) / (double)source["everyminutes"]) + 1));
                    var end = start.AddMinutes(duration);
                    var result = source.DeepClone().AsObject();
                    foreach (var key in ServerOnly)
                    {
                        result.Remove(key);
                    }
                    result["status"] = now >= end ? "finished" : now >= start ? "running" : now >= start - entering ? "entering" : "planned";
                    result["starttime"] = Api.Date(start);
                    result["passwordrequired"] = source["password"] != null;
                    lock (registrations)
                    {
                        result["registeredusers"] = new JsonArray(Registered(registrations, (int)source["id"]).Select(id => (JsonNode)id).ToArray());
                    }
                    if ((string)source["type"] == "groupride")
                    {
                        result["distancemeters"] = (int)source["distance"];
                        result["durationseconds"] = (int)((end - start).TotalSeconds);
                        if (source["leader"] != null)
                        {
                            result["virtualleadertimeseriesurl"] = state.Url("/events/leaders/" + source["leader"]);
                        }
                    }
                    return result;
                }).OrderBy(e => (string)e["starttime"]).ToList();
            }

            JsonObject Source(int id)
            {
                return state.Data.Json("events.json")["events"].AsArray().Select(e => e.AsObject()).FirstOrDefault(e => (int)e["id"] == id);
            }

            // The registered riders' public profiles, finished with the distance of their activity of this run of the event.
            JsonArray Riders(JsonObject eventData)
            {
                var eventId = (int)eventData["id"];
                var start = DateTime.SpecifyKind(DateTime.Parse((string)eventData["starttime"], CultureInfo.InvariantCulture), DateTimeKind.Utc);
                var riders = new JsonArray();
                foreach (var userId in eventData["registeredusers"].AsArray().Select(n => (int)n))
                {
                    var user = state.Users.ById(userId);
                    if (user == null)
                    {
                        continue;
                    }
                    var ride = state.Activities.Of(user.Uid).LastOrDefault(a => (int?)a.Data["eventId"] == eventId && a.Received >= start);
                    var rider = new JsonObject
                    {
                        ["userid"] = user.UserId,
                        ["firebase_uid"] = user.Uid,
                        ["age"] = Age(user.Profile["birthdate"]?.ToString()),
                        ["status"] = ride == null ? "registered" : "finished",
                        ["distance"] = ride == null ? 0 : (double?)ride.Data["distM"] ?? 0,
                    };
                    foreach (var (key, riderKey) in RiderKeys)
                    {
                        if (user.Profile[key] != null)
                        {
                            rider[riderKey] = user.Profile[key].DeepClone();
                        }
                    }
                    riders.Add(rider);
                }
                return riders;
            }

            // The event list with the program's filters (ApiEventFilter).
            app.MapGet("/multiplayer/event/list", async (HttpContext context) =>
            {
                var p = await Api.Params(context.Request);
                var userId = state.Users.Caller(context)?.UserId ?? 0;
                var statuses = !p.TryGetValue("status", out var status) ? null : status == "active" ? new[] { "entering", "running" } : new[] { status };
                var events = Catalog().Where(e =>
                    (statuses == null || statuses.Contains((string)e["status"]))
                    && (!p.ContainsKey("userinvolved") || (p["userinvolved"] == "1") == e["registeredusers"].AsArray().Any(n => (int)n == userId))
                    && (!p.ContainsKey("finished") || (p["finished"] == "1") == ((string)e["status"] == "finished"))
                    && (!p.ContainsKey("isexclusive") || (p["isexclusive"] == "1") == (bool)e["isexclusive"])
                    && (!p.ContainsKey("suitableforcycling") || (p["suitableforcycling"] == "1") == (bool)e["suitableforcycling"])
                    && (!p.ContainsKey("suitableforrunning") || (p["suitableforrunning"] == "1") == (bool)e["suitableforrunning"])
                    && (!p.ContainsKey("type") || p["type"] == (string)e["type"])
                    && (!p.ContainsKey("datefrom") || string.CompareOrdinal((string)e["starttime"], p["datefrom"]) >= 0));
                if (p.TryGetValue("exclusivefirst", out var first) && first == "1")
                {
                    events = events.OrderByDescending(e => (bool)e["isexclusive"]);
                }
                var limit = p.TryGetValue("limit", out var text) && int.TryParse(text, out var n) ? n : int.MaxValue;
                return Results.Json(events.Take(limit).ToList());
            });

            app.MapGet("/multiplayer/onlinerace/detail", async (HttpContext context) =>
            {
                var p = await Api.Params(context.Request);
                var race = Catalog().FirstOrDefault(e => (string)e["type"] == "race" && e["id"].ToString() == p.GetValueOrDefault("id"));
                return race == null ? Api.Error(4040, "Race not found.", 404) : Results.Json(new JsonObject { ["onlinerace"] = race, ["racers"] = Riders(race) });
            });

            app.MapGet("/multiplayer/groupride/detail", async (HttpContext context) =>
            {
                var p = await Api.Params(context.Request);
                var ride = Catalog().FirstOrDefault(e => (string)e["type"] == "groupride" && e["id"].ToString() == p.GetValueOrDefault("id"));
                return ride == null ? Api.Error(4040, "Group ride not found.", 404) : Results.Json(new JsonObject { ["event"] = ride, ["participants"] = Riders(ride) });
            });

            // Registers the caller; a wrong password is error 4090, whose message the program reads.
            app.MapPost("/multiplayer/event/register", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                var p = await Api.Params(context.Request);
                var source = int.TryParse(p.GetValueOrDefault("id"), out var id) ? Source(id) : null;
                if (user == null)
                {
                    return Api.NoUser();
                }
                if (source == null)
                {
                    return Api.Error(4040, "Event not found.", 404);
                }
                if (source["password"] != null && (string)source["password"] != p.GetValueOrDefault("password"))
                {
                    return Api.Error(4090, "4090 Wrong password of the event.");
                }
                lock (registrations)
                {
                    var riders = Registered(registrations, id);
                    if (!riders.Contains(user.UserId))
                    {
                        riders.Add(user.UserId);
                        registrations[id] = riders;
                        state.Store.Save(Name, registrations);
                    }
                }
                return Results.Ok();
            });

            app.MapDelete("/multiplayer/event/register", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var p = await Api.Params(context.Request);
                lock (registrations)
                {
                    if (int.TryParse(p.GetValueOrDefault("id"), out var id) && registrations.TryGetValue(id, out var riders) && riders.Remove(user.UserId))
                    {
                        state.Store.Save(Name, registrations);
                    }
                }
                return Results.Ok();
            });

            app.MapGet("/events/{type}/{id:int}/image", (string type, int id) =>
            {
                var source = Source(id);
                return source == null || (string)source["type"] != type || source["image"] == null
                    ? Results.NotFound()
                    : Results.Json(new JsonObject { ["url"] = state.Url("/events/files/" + source["image"]) });
            });

            app.MapGet("/events/files/{name}", (string name) => Results.File(state.Data.PathOf(Path.Combine("events", name)), "image/png"));

            // A leader's ride: one-second series of cadence (1), speed (2), power (3) and distance (5),
            // as base64 of gzipped JSON.
            app.MapGet("/events/leaders/{name}", (string name) =>
            {
                var parts = state.Data.Json("leaders.json")[name]?.AsArray();
                if (parts == null)
                {
                    return Results.NotFound();
                }
                var series = new Dictionary<string, List<double>> { ["1"] = new(), ["2"] = new(), ["3"] = new(), ["5"] = new() };
                var distance = 0.0;
                foreach (var part in parts)
                {
                    for (var second = 0; second < (int)part["seconds"]; second++)
                    {
                        distance += (double)part["speed"];
                        series["1"].Add((double)part["cadence"]);
                        series["2"].Add((double)part["speed"]);
                        series["3"].Add((double)part["power"]);
                        series["5"].Add(distance);
                    }
                }
                return Results.Json(new JsonObject { ["timeseries"] = Convert.ToBase64String(Api.Gzip(JsonSerializer.Serialize(series))) });
            });

            // The next start of each instant ride (of the asked difficulty).
            app.MapGet("/instant-rides", (string difficulty) =>
            {
                var now = DateTime.UtcNow;
                var rides = state.Data.Json("instant-rides.json").AsArray().Select(n => n.AsObject())
                    .Where(r => difficulty == null || (string)r["difficulty"] == difficulty)
                    .Select(r =>
                    {
                        var every = TimeSpan.FromMinutes((double)r["everyminutes"]);
                        var start = started + every * Math.Ceiling((now - started) / every);
                        var ride = r.DeepClone().AsObject();
                        ride.Remove("leader");
                        ride.Remove("everyminutes");
                        ride.Remove("durationminutes");
                        ride["virtualLeaderTimeSeriesUrl"] = state.Url("/events/leaders/" + r["leader"]);
                        ride["startTime"] = start.ToString("o");
                        ride["finishTime"] = start.AddMinutes((double)r["durationminutes"]).ToString("o");
                        return ride;
                    });
                return Results.Json(rides.ToList());
            });
        }

        private static List<int> Registered(Dictionary<int, List<int>> registrations, int eventId)
        {
            return registrations.TryGetValue(eventId, out var riders) ? riders : new List<int>();
        }

        /// <summary>Full years since a yyyy-MM-dd birth date; 0 without one.</summary>
        private static int Age(string birthdate)
        {
            if (!DateTime.TryParse(birthdate, out var born))
            {
                return 0;
            }
            var today = DateTime.UtcNow.Date;
            return today.Year - born.Year - (born > today.AddYears(born.Year - today.Year) ? 1 : 0);
        }
    }
}
