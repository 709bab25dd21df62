// Stand-in for the app's servers: career (points, levels, overview), achievements, personal records,
// the FTP estimate and the coin wallet, all counted from the activities users uploaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// The career and wallet calls. A user's career points are the experience of their activities;
    /// records, achievements and coins come from the activities' distance, climb, time and power
    /// (power samples are one a second).
    /// </summary>
    public static class Career
    {
        private const int PowerSeries = 3;

        public static void Map(WebApplication app, ServerState state)
        {
            app.MapGet("/career/career.json", () => Results.Json(Service.Urls(state, state.Data.Json("career.json"))));

            app.MapGet("/career/user-status", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var rides = Rides(state, user);
                var rules = state.Data.Json("rules.json");
                var history = new JsonObject();
                foreach (var level in Sublevels(state))
                {
                    var reached = Reached(user, rides, level["points"].GetValue<int>(), r => Number(r, "careerInfo", "experience"));
                    if (reached != null)
                    {
                        history[level["id"].GetValue<string>()] = reached.Value.ToString("o");
                    }
                }
                var ftp = rides.Select(r => Number(r, "careerInfo", "careerFtp")).LastOrDefault(f => f > 0);
                return Results.Json(new JsonObject
                {
                    ["points"] = Points(state, user),
                    ["ftp"] = (int)Math.Round(ftp > 0 ? ftp : EstimatedFtp(state, user)),
                    ["rifEnabled"] = rules["rifEnabled"].GetValue<bool>(),
                    ["pointsCoef"] = rules["pointsCoef"].GetValue<double>(),
                    ["history"] = history,
                });
            });

            app.MapGet("/career/user-overview", (HttpContext context) =>
            {
                if (state.Users.Caller(context) == null)
                {
                    return Api.NoUser();
                }
                var thresholds = Sublevels(state).Select(l => l["points"].GetValue<int>()).ToList();
                var points = state.Users.All().Select(u => Points(state, u)).OrderByDescending(p => p).ToList();
                var levels = thresholds.Select((t, i) => (double)points.Count(p => p >= t && (i + 1 == thresholds.Count || p < thresholds[i + 1])));
                var percentile = Enumerable.Range(0, 100).Select(k => (double)points[k * points.Count / 100]);
                return Results.Json(new JsonObject { ["levels"] = new JsonArray(levels.Select(v => (JsonNode)v).ToArray()), ["percentile"] = new JsonArray(percentile.Select(v => (JsonNode)v).ToArray()) });
            });

            app.MapGet("/achievements/users/{uid}", (HttpContext context, string uid) =>
            {
                if (state.Users.Caller(context) == null)
                {
                    return Api.NoUser();
                }
                var user = state.Users.ByUid(uid);
                return user == null ? Api.Error(404, "No user has this uid.", 404) : Results.Json(Achievements(state, user));
            });

            app.MapGet("/personal-records", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var records = Service.Urls(state, state.Data.Json("personal-records.json")).AsArray();
                var endedBy = DateTime.UtcNow.AddMinutes(-state.Data.Json("rules.json")["recordsAfterMinutes"].GetValue<double>());
                foreach (var record in records)
                {
                    var days = record["timeRangeDays"].GetValue<int>();
                    var best = Rides(state, user)
                        .Where(r => Date(r).AddSeconds(Number(r, "elapsedTimeSec")) <= endedBy)
                        .Where(r => Counts(r, record["trainingType"].GetValue<string>()) && (days < 0 || Date(r) >= DateTime.UtcNow.AddDays(-days)))
                        .Select(r => (value: RecordValue(r, record["rootId"].GetValue<string>()), date: Date(r)))
                        .Where(v => v.value >= record["minThreshold"].GetValue<double>() && v.value > 0)
                        .OrderByDescending(v => v.value)
                        .FirstOrDefault();
                    if (best.value > 0)
                    {
                        record["record"] = new JsonObject { ["value"] = Math.Round(best.value, 1), ["dateTime"] = best.date.ToString("o") };
                    }
                }
                return Results.Json(records);
            });

            app.MapGet("/wallet/balance/", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                return user == null ? Api.NoUser() : Results.Json(new JsonObject { ["amount"] = Balance(state, user) });
            });

            app.MapPost("/wallet/charges/charge", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var body = await Service.Body(context.Request);
                var type = body?["resourceType"]?.ToString().ToLowerInvariant();
                var item = Avatars.Find(state, type, body?["resourceId"]?.ToString());
                if (item == null)
                {
                    return Api.Refused("resource_not_found", "No part or preset has this id.");
                }
                var price = item["price"]?.GetValue<int>() ?? 0;
                var refusal = state.Users.Change(user, u =>
                {
                    if (Avatars.Owns(u, type, item))
                    {
                        return Api.Refused("resource_already_owned", "The user owns this already.");
                    }
                    if (Balance(state, u) < price)
                    {
                        return Api.Refused("insufficient_balance", "The balance is too low.");
                    }
                    u.Bought.Add(type + ":" + item["id"]);
                    u.CoinsSpent += price;
                    return null;
                });
                return refusal ?? Results.Json(new JsonObject { ["balance"] = new JsonObject { ["amount"] = Balance(state, user) } });
            });
        }

        /// <summary>The user's career points: the experience of all their activities.</summary>
        public static int Points(ServerState state, User user)
        {
            return (int)Rides(state, user).Sum(r => Number(r, "careerInfo", "experience"));
        }

        /// <summary>
        /// The user's FTP estimate: a share of their best 20-minute power, or, while no activity
        /// holds 20 minutes of power, watts per kg of their weight.
        /// </summary>
        public static int EstimatedFtp(ServerState state, User user)
        {
            var rules = state.Data.Json("rules.json");
            var best = Rides(state, user).Select(r => PeakPower(r, 1200)).DefaultIfEmpty(0).Max();
            if (best > 0)
            {
                return (int)Math.Round(best * rules["ftpShareOf20MinPower"].GetValue<double>());
            }
            var weight = user.Profile["weight"]?.GetValue<double>() ?? rules["defaultWeightKg"].GetValue<double>();
            return (int)Math.Round(weight * rules["ftpWattsPerKg"].GetValue<double>());
        }

        /// <summary>Coins earned by the ridden distance less the coins spent.</summary>
        public static int Balance(ServerState state, User user)
        {
            var km = Rides(state, user).Sum(r => Number(r, "distM")) / 1000;
            return (int)(km * state.Data.Json("rules.json")["coinsPerKm"].GetValue<double>()) - user.CoinsSpent;
        }

        private static List<JsonObject> Achievements(ServerState state, User user)
        {
            var rides = Rides(state, user);
            var unlocked = new Dictionary<string, DateTime?>();
            var result = new List<JsonObject>();
            foreach (var achievement in state.Data.Json("achievements.json").AsArray().Select(a => a.AsObject()))
            {
                var id = achievement["id"].GetValue<string>();
                var after = achievement["successorOf"]?.GetValue<string>();
                var started = after == null ? rides.Select(r => (DateTime?)Date(r)).FirstOrDefault() : unlocked.GetValueOrDefault(after);
                var goals = achievement["goalsToAchieve"].AsArray();
                var done = goals.Select(g => Reached(null, rides, g["value"].GetValue<double>(), r => Goal(r, g["goalId"].GetValue<string>()))).ToList();
                unlocked[id] = started != null && done.All(d => d != null) ? done.Max() : null;
                achievement["userId"] = user.UserId;
                if (started != null)
                {
                    achievement["startedAt"] = started.Value.ToString("o");
                }
                if (unlocked[id] != null)
                {
                    achievement["unlockedAt"] = unlocked[id].Value.ToString("o");
                }
                achievement["goalsProgress"] = new JsonArray(goals.Select(g => (JsonNode)new JsonObject
                {
                    ["goalId"] = g["goalId"].GetValue<string>(),
                    ["value"] = Math.Min(g["value"].GetValue<double>(), rides.Sum(r => Goal(r, g["goalId"].GetValue<string>()))),
                }).ToArray());
                result.Add(Service.Urls(state, achievement).AsObject());
            }
            return result;
        }

        /// <summary>
        /// When the activities' running sum of value first reached target (a target of 0 or less
        /// is reached when the account was made); null when it wasn't reached.
        /// </summary>
        private static DateTime? Reached(User user, List<JsonObject> rides, double target, Func<JsonObject, double> value)
        {
            if (target <= 0 && user != null)
            {
                return DateTime.TryParse(user.Profile["created"]?.GetValue<string>(), null, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var created) ? created : DateTime.UtcNow;
            }
            var sum = 0.0;
            foreach (var ride in rides)
            {
                sum += value(ride);
                if (sum >= target)
                {
                    return Date(ride);
                }
            }
            return null;
        }

        private static double Goal(JsonObject ride, string goal)
        {
            return goal switch
            {
                "distanceInMeters" => Number(ride, "distM"),
                "elevationInMeters" => Number(ride, "elevM"),
                "movingTimeInSeconds" => Number(ride, "movingTimeSec"),
                _ => 0,
            };
        }

        private static double RecordValue(JsonObject ride, string rootId)
        {
            return rootId switch
            {
                "longest-ride" => Number(ride, "distM"),
                "biggest-climb" => Number(ride, "elevM"),
                "most-energy" => Power(ride).Sum() / 1000,
                "new-ftp" => Number(ride, "careerInfo", "careerFtp"),
                "1-minute-pp" => PeakPower(ride, 60),
                "5-minutes-pp" => PeakPower(ride, 300),
                "20-minutes-pp" => PeakPower(ride, 1200),
                _ => 0,
            };
        }

        /// <summary>Whether a ride counts for records of a training type: all, route (no workouts) or workout.</summary>
        private static bool Counts(JsonObject ride, string trainingType)
        {
            var type = ride["activityType"]?.ToString().ToLowerInvariant() ?? "unknown";
            var workout = type.StartsWith("workout");
            return type != "unknown" && type != "unspecified" && (trainingType == "all" || (trainingType == "workout") == workout);
        }

        /// <summary>The best average power held over the given seconds, or 0 when the ride is shorter.</summary>
        private static double PeakPower(JsonObject ride, int seconds)
        {
            var power = Power(ride);
            if (power.Count < seconds)
            {
                return 0;
            }
            var sum = power.Take(seconds).Sum();
            var best = sum;
            for (var i = seconds; i < power.Count; i++)
            {
                sum += power[i] - power[i - seconds];
                best = Math.Max(best, sum);
            }
            return best / seconds;
        }

        private static List<double> Power(JsonObject ride)
        {
            return ActivityStore.Series(ride, PowerSeries).Select(v => double.IsNaN(v) ? 0 : v).ToList();
        }

        /// <summary>The user's activities, oldest first.</summary>
        private static List<JsonObject> Rides(ServerState state, User user)
        {
            return state.Activities.Of(user.Uid).Where(a => a.Data != null).OrderBy(a => Date(a.Data, a.Received)).Select(a =>
            {
                var data = (JsonObject)a.Data.DeepClone();
                data["startUTC"] = Date(data, a.Received).ToString("o");
                return data;
            }).ToList();
        }

        private static DateTime Date(JsonObject ride, DateTime received = default)
        {
            return DateTime.TryParse(ride["startUTC"]?.ToString(), null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var start) ? start : received;
        }

        private static double Number(JsonObject ride, params string[] path)
        {
            JsonNode node = ride;
            foreach (var key in path)
            {
                node = node?[key];
            }
            return node is JsonValue value && value.TryGetValue(out double number) ? number : 0;
        }

        /// <summary>The sublevels of career.json in order.</summary>
        private static List<JsonNode> Sublevels(ServerState state)
        {
            return state.Data.Json("career.json").AsArray().SelectMany(l => l["sublevels"].AsArray()).ToList();
        }
    }
}
