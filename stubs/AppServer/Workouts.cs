// Stand-in for the app's servers: workouts (the catalog, the files users import, favourites and
// passes) and the workouts of the day of a linked training-log service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// A workout a user imported, as the program reads it, with the uid of its owner.
    /// </summary>
    public sealed class OwnWorkout
    {
        public string Uid;
        public JsonObject Workout;
    }

    /// <summary>
    /// A workout of the catalog that a user's training log plans for a day (yyyy-MM-dd).
    /// </summary>
    public sealed class PlannedWorkout
    {
        public ulong Id;
        public string Day;
        public int WorkoutId;
    }

    /// <summary>
    /// The /interval calls: the catalog of Data/workouts.json and each user's own workouts, which
    /// only their owner sees, changes and deletes.
    /// </summary>
    public static class Workouts
    {
        private const int NotFound = 4058;
        private const int NotReadable = 4059;
        private const int ServiceNotLinked = 5010;
        private const int CreatedCategory = 2;
        private const int TrainingLogCategory = 11;

        public static void Map(WebApplication app, ServerState state)
        {
            var own = state.Store.Load<List<OwnWorkout>>("workouts");
            var favourites = state.Store.Load<Dictionary<string, List<int>>>("workout-favourites");
            // A user has linked the training-log service when this holds their uid; the linking
            // happens on the service's site, not in the program.
            var trainingLog = state.Store.Load<Dictionary<string, List<PlannedWorkout>>>("training-log");

            // The catalog and the caller's own workouts, with the caller's favourites marked.
            List<JsonObject> Visible(User user)
            {
                var list = Catalog(state);
                lock (own)
                {
                    list.AddRange(own.Where(o => o.Uid == user?.Uid).Select(o => (JsonObject)o.Workout.DeepClone()));
                }
                lock (favourites)
                {
                    var marked = user != null && favourites.TryGetValue(user.Uid, out var f) ? f.ToList() : new List<int>();
                    list.ForEach(w => w["isfavourite"] = marked.Contains(Id(w)));
                }
                return list;
            }

            // Keeps a workout as the user's own in the category, or finds the same one kept before.
            JsonObject Keep(User user, JsonObject workout, int category, out bool isNew)
            {
                workout = Complete(workout, Number(user.Profile["ftp"]));
                lock (own)
                {
                    var same = own.FirstOrDefault(o => o.Uid == user.Uid && (string)o.Workout["name"] == (string)workout["name"]
                        && o.Workout["segments"].ToJsonString() == workout["segments"].ToJsonString() && Categories(o.Workout).Contains(category));
                    isNew = same == null;
                    if (same != null)
                    {
                        return (JsonObject)same.Workout.DeepClone();
                    }
                    workout["id"] = Catalog(state).Concat(own.Select(o => o.Workout)).Max(Id) + 1;
                    workout["authorid"] = user.UserId;
                    workout["authorname"] = (string)user.Profile["username"];
                    workout["categories"] = new JsonArray(category);
                    own.Add(new OwnWorkout { Uid = user.Uid, Workout = workout });
                    state.Store.Save("workouts", own);
                    return (JsonObject)workout.DeepClone();
                }
            }

            app.MapGet("/interval/categories", () => Results.Json(state.Data.Json("workout-categories.json")));

            app.MapGet("/interval/list", async (HttpContext context) =>
            {
                var p = await Api.Params(context.Request);
                var list = Visible(state.Users.Caller(context));
                if (p.TryGetValue("category", out var category))
                {
                    list = list.Where(w => Categories(w).Contains(int.Parse(category))).ToList();
                }
                if (p.TryGetValue("name", out var name))
                {
                    list = list.Where(w => ((string)w["name"]).Contains(name, StringComparison.OrdinalIgnoreCase)).ToList();
                }
                if (p.TryGetValue("intervaltypeid", out var types))
                {
                    var allowed = JsonNode.Parse(types).AsArray().Select(t => (int)t).ToList();
                    list = list.Where(w => allowed.Contains((int)w["intervaltypeid"])).ToList();
                }
                return Results.Json(new JsonArray(list.Take(p.TryGetValue("limit", out var limit) ? int.Parse(limit) : list.Count).ToArray<JsonNode>()));
            });

            app.MapGet("/interval/detail", async (HttpContext context) =>
            {
                var id = int.Parse((await Api.Params(context.Request))["intervalid"]);
                var workout = Visible(state.Users.Caller(context)).FirstOrDefault(w => Id(w) == id);
                return workout == null ? Api.Error(NotFound, "No workout has this id.", 404) : Results.Json(workout);
            });

            app.MapGet("/interval/enum", async (HttpContext context) =>
            {
                var ids = JsonNode.Parse((await Api.Params(context.Request))["ids"]).AsArray().Select(i => (int)i).Distinct().ToList();
                var list = Visible(state.Users.Caller(context));
                return Results.Json(new JsonArray(ids.Select(id => list.FirstOrDefault(w => Id(w) == id)).Where(w => w != null).ToArray<JsonNode>()));
            });

            app.MapPut("/interval/detail", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var p = await Api.Params(context.Request);
                var change = JsonNode.Parse(p["interval"]);
                lock (own)
                {
                    var mine = own.FirstOrDefault(o => o.Uid == user.Uid && Id(o.Workout) == int.Parse(p["intervalid"]));
                    if (mine == null)
                    {
                        return Api.Error(NotFound, "The user has no workout with this id.", 404);
                    }
                    mine.Workout["name"] = (string)change["name"] ?? (string)mine.Workout["name"];
                    mine.Workout["description"] = (string)change["description"] ?? (string)mine.Workout["description"];
                    state.Store.Save("workouts", own);
                }
                return Results.Ok();
            });

            app.MapDelete("/interval/detail", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var id = int.Parse((await Api.Params(context.Request))["intervalid"]);
                lock (own)
                {
                    if (own.RemoveAll(o => o.Uid == user.Uid && Id(o.Workout) == id) == 0)
                    {
                        return Api.Error(NotFound, "The user has no workout with this id.", 404);
                    }
                    state.Store.Save("workouts", own);
                }
                return Results.Ok();
            });

            app.MapMethods("/interval/link", new[] { "POST", "DELETE" }, async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var id = int.Parse((await Api.Params(context.Request))["intervalid"]);
                if (Visible(user).All(w => Id(w) != id))
                {
                    return Api.Error(NotFound, "No workout has this id.", 404);
                }
                lock (favourites)
                {
                    if (!favourites.TryGetValue(user.Uid, out var marked))
                    {
                        favourites[user.Uid] = marked = new List<int>();
                    }
                    marked.Remove(id);
                    if (HttpMethods.IsPost(context.Request.Method))
                    {
                        marked.Add(id);
                    }
                    state.Store.Save("workout-favourites", favourites);
                }
                return Results.Ok();
            });

            app.MapGet("/interval/passes", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var p = await Api.Params(context.Request);
                var nickname = p.GetValueOrDefault("nickname");
                var rider = state.Users.All().FirstOrDefault(u => !string.IsNullOrEmpty(nickname) && (string)u.Profile["username"] == nickname) ?? user;
                var id = int.Parse(p["intervalid"]);
                var passes = state.Activities.Of(rider.Uid).Select((a, i) => (Activity: a, Number: i + 1))
                    .Where(x => (int?)x.Activity.Data["workoutId"] == id)
                    .Select(x => (x.Number, Start: Start(x.Activity), x.Activity.Data));
                passes = p.GetValueOrDefault("orderdir") == "asc" ? passes.OrderBy(x => x.Start) : passes.OrderByDescending(x => x.Start);
                return Results.Json(new JsonArray(passes.Take(int.Parse(p.GetValueOrDefault("limit", "5"))).Select(x =>
                {
                    var (tss, intensity) = Effort(x.Data);
                    return (JsonNode)new JsonObject
                    {
                        ["id"] = x.Number,
                        ["date"] = Api.Date(x.Start),
                        ["duration"] = (int)Number(x.Data["elapsedTimeSec"]),
                        ["tss"] = tss,
                        ["if"] = intensity,
                    };
                }).ToArray()));
            });

            app.MapPost("/interval/import", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var p = await Api.Params(context.Request);
                using var gzip = Api.Gunzip(p["file"]);
                var workout = Parse(p["filename"], new StreamReader(gzip, Encoding.UTF8).ReadToEnd());
                if (workout == null)
                {
                    return Api.Error(NotReadable, "The file holds no workout this server can read.");
                }
                var kept = Keep(user, workout, CreatedCategory, out var isNew);
                return Results.Json(new JsonObject { ["isnew"] = isNew, ["interval"] = kept });
            });

            app.MapGet("/user/interval/tpwodlist", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                List<PlannedWorkout> planned;
                lock (trainingLog)
                {
                    planned = trainingLog.GetValueOrDefault(user.Uid)?.ToList();
                }
                if (planned == null)
                {
                    return Api.Error(ServiceNotLinked, "The user has not linked the training-log service.", 403);
                }
                var today = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                var ridden = state.Activities.Of(user.Uid).Where(a => Start(a).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) == today)
                    .Select(a => (int?)a.Data["workoutId"]).ToList();
                return Results.Json(new JsonArray(planned.Where(w => w.Day == today).Select(w => (JsonNode)new JsonObject
                {
                    ["id"] = w.Id,
                    ["completed"] = ridden.Contains(w.WorkoutId),
                    ["interval"] = Catalog(state).FirstOrDefault(c => Id(c) == w.WorkoutId),
                }).ToArray()));
            });

            app.MapGet("/user/interval/tpwodimport", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var wodId = ulong.Parse((await Api.Params(context.Request))["wodid"]);
                PlannedWorkout plannedWorkout;
                lock (trainingLog)
                {
                    if (!trainingLog.TryGetValue(user.Uid, out var planned))
                    {
                        return Api.Error(ServiceNotLinked, "The user has not linked the training-log service.", 403);
                    }
                    plannedWorkout = planned.FirstOrDefault(w => w.Id == wodId);
                }
                var workout = Catalog(state).FirstOrDefault(c => Id(c) == plannedWorkout?.WorkoutId);
                if (workout == null)
                {
                    return Api.Error(NotFound, "The training log plans no workout with this id.", 404);
                }
                return Results.Json(new JsonObject { ["interval"] = Keep(user, workout, TrainingLogCategory, out _) });
            });
        }

        /// <summary>The workouts of Data/workouts.json, completed as the program reads them.</summary>
        public static List<JsonObject> Catalog(ServerState state)
        {
            return state.Data.Json("workouts.json").AsArray().Select(w => Complete((JsonObject)w.DeepClone(), 0)).ToList();
        }

        /// <summary>
        /// Numbers the segments and instructions and adds the duration and, where the targets can
        /// be read as shares of FTP (percent of FTP, or watts and a known ftp), the intensity factor
        /// (root mean square of the shares) and TSS (hours times IF squared times 100).
        /// </summary>
        private static JsonObject Complete(JsonObject workout, double ftp)
        {
            var segments = workout["segments"]?.AsArray() ?? new JsonArray();
            var type = (int)workout["intervaltypeid"];
            double total = 0, load = 0;
            for (var i = 0; i < segments.Count; i++)
            {
                var segment = segments[i].AsObject();
                segment["id"] = i + 1;
                segment["order"] = i + 1;
                var duration = Number(segment["duration"]);
                var share = (Number(segment["value"]) + Number(segment["value2"] ?? segment["value"])) / 2 / (type == 2 ? 100 : ftp);
                total += duration;
                load += duration * share * share;
            }
            var instructions = workout["instructions"]?.AsArray() ?? new JsonArray();
            for (var i = 0; i < instructions.Count; i++)
            {
                instructions[i]["id"] = i + 1;
            }
            var readable = total > 0 && (type == 2 || (type == 0 && ftp > 0));
            var intensity = readable ? Math.Sqrt(load / total) : 0;
            workout["duration"] = total;
            workout["if"] = Math.Round(intensity, 2);
            workout["tss"] = Math.Round(total / 36 * intensity * intensity);
            return workout;
        }

        /// <summary>
        /// The workout of an .erg (watts) or .mrc (percent of FTP) file: each two points of its
        /// course data (minutes, target) make a segment, the lines of its course text (seconds,
        /// text, seconds shown) the instructions. Null when it holds no segment.
        /// </summary>
        private static JsonObject Parse(string fileName, string text)
        {
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            if (extension != ".erg" && extension != ".mrc")
            {
                return null;
            }
            var header = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var type = extension == ".mrc" ? 2 : 0;
            var points = new List<(double Minutes, double Value)>();
            var instructions = new JsonArray();
            string section = null;
            foreach (var line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var numbers = words.Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : double.NaN).ToList();
                if (line.StartsWith("["))
                {
                    section = line.ToUpperInvariant();
                }
                else if (section == "[COURSE HEADER]" && line.Contains('='))
                {
                    header[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
                else if (section == "[COURSE HEADER]" && words[0].Equals("MINUTES", StringComparison.OrdinalIgnoreCase))
                {
                    type = line.Contains("PERCENT", StringComparison.OrdinalIgnoreCase) ? 2 : 0;
                }
                else if (section == "[COURSE DATA]" && numbers.Count >= 2 && !double.IsNaN(numbers[0]) && !double.IsNaN(numbers[1]))
                {
                    points.Add((numbers[0], numbers[1]));
                }
                else if (section == "[COURSE TEXT]" && line.Split('\t').Length >= 2 && !double.IsNaN(numbers[0]))
                {
                    var parts = line.Split('\t');
                    var shown = parts.Length > 2 && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var s) ? s : 10;
                    instructions.Add(new JsonObject { ["timefromstart"] = numbers[0], ["showtime"] = shown, ["text"] = parts[1].Trim() });
                }
            }
            var segments = new JsonArray();
            for (var i = 1; i < points.Count; i++)
            {
                if (points[i].Minutes > points[i - 1].Minutes)
                {
                    segments.Add(new JsonObject { ["duration"] = (points[i].Minutes - points[i - 1].Minutes) * 60, ["value"] = points[i - 1].Value, ["value2"] = points[i].Value });
                }
            }
            return segments.Count == 0 ? null : new JsonObject
            {
                ["name"] = header.GetValueOrDefault("FILE NAME") ?? Path.GetFileNameWithoutExtension(fileName),
                ["description"] = header.GetValueOrDefault("DESCRIPTION") ?? "",
                ["intervaltypeid"] = type,
                ["certification"] = 0,
                ["segments"] = segments,
                ["instructions"] = instructions,
            };
        }

        /// <summary>
        /// TSS and IF of an activity: IF is its mean power (timeseries "3") over the rider's FTP.
        /// </summary>
        private static (double Tss, double If) Effort(JsonObject activity)
        {
            var power = ActivityStore.Series(activity, 3).Where(v => !double.IsNaN(v)).ToList();
            var ftp = Number(activity["user"]?["FTP"]);
            if (power.Count == 0 || ftp <= 0)
            {
                return (0, 0);
            }
            var intensity = power.Average() / ftp;
            return (Math.Round(Number(activity["elapsedTimeSec"]) / 36 * intensity * intensity), Math.Round(intensity, 2));
        }

        /// <summary>When an activity started (its startUTC), else when it came.</summary>
        public static DateTime Start(StoredActivity activity)
        {
            return DateTime.TryParse((string)activity.Data["startUTC"], CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var start) ? start : activity.Received;
        }

        private static int Id(JsonObject workout)
        {
            return (int)workout["id"];
        }

        private static List<int> Categories(JsonObject workout)
        {
            return workout["categories"]?.AsArray().Select(c => (int)c).ToList() ?? new List<int>();
        }

        /// <summary>A JSON number or numeric string, 0 when absent.</summary>
        public static double Number(JsonNode node)
        {
            return double.TryParse(node?.ToJsonString().Trim('"'), NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0;
        }
    }
}
