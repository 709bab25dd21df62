// Stand-in for the app's servers: challenges, signing up to them, and the personal challenge of a
// user in trial.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// The calls on challenges. A challenge of Data/challenges.json runs between days counted from
    /// the server's start; a signed-up user has finished a segment by an activity in that time that
    /// rode the whole segment's route, and completed the challenge with all its segments.
    /// </summary>
    public static class Challenges
    {
        private const string Signed = "challenge-signups";

        /// <summary>
        /// Whether a user is in trial, which the subscription calls decide; no user is in trial
        /// until they say so.
        /// </summary>
        public static Func<User, bool> HasTrial = user => false;

        /// <summary>When the service started, from which the challenges' days are counted.</summary>
        private static DateTime started = DateTime.UtcNow;

        /// <summary>The challenges running now.</summary>
        public static IEnumerable<JsonObject> Running(ServerState state)
        {
            var now = DateTime.UtcNow;
            return state.Data.Json("challenges.json").AsArray().Select(n => n.AsObject())
                .Where(c => started.AddDays((double)c["startdays"]) <= now && now <= started.AddDays((double)c["enddays"]));
        }

        public static void Map(WebApplication app, ServerState state)
        {
            started = DateTime.UtcNow;
            var signed = state.Store.Load<Dictionary<int, List<string>>>(Signed);

            app.MapGet("/challenges/list", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var now = DateTime.UtcNow;
                var activities = state.Activities.Of(user.Uid);
                var list = new JsonArray();
                foreach (var challenge in state.Data.Json("challenges.json").AsArray().Select(n => n.AsObject()))
                {
                    var id = (int)challenge["id"];
                    var from = started.AddDays((double)challenge["startdays"]);
                    var to = started.AddDays((double)challenge["enddays"]);
                    List<string> users;
                    lock (signed)
                    {
                        users = signed.TryGetValue(id, out var signedUsers) ? signedUsers.ToList() : new List<string>();
                    }
                    var segments = new JsonObject();
                    foreach (var segment in challenge["segments"].AsArray())
                    {
                        var routeId = (int)segment["routeid"];
                        var finished = activities.Any(a => a.Received >= from && a.Received <= to
                            && (int?)a.Data["routeId"] == routeId && ((double?)a.Data["routeCompletionPercentage"] ?? 0) >= 1);
                        segments[(segments.Count + 1).ToString()] = new JsonObject { ["segmenttypeid"] = (int)segment["segmenttypeid"], ["routeid"] = routeId, ["finished"] = finished };
                    }
                    var isSigned = users.Contains(user.Uid);
                    list.Add(new JsonObject
                    {
                        ["id"] = id,
                        ["title"] = (string)challenge["title"],
                        ["descshort"] = (string)challenge["descshort"],
                        ["logo"] = state.Url("/challenges/files/" + challenge["logo"]),
                        ["datefrom"] = Api.Date(from),
                        ["dateto"] = Api.Date(to),
                        ["status"] = now < from ? "planned" : now <= to ? "actual" : "finished",
                        ["issigned"] = isSigned,
                        ["iscompleted"] = isSigned && segments.All(s => (bool)s.Value["finished"]),
                        ["racerscount"] = users.Count,
                        ["experience_for_completion"] = (int)challenge["experience_for_completion"],
                        ["segments"] = segments,
                    });
                }
                return Results.Json(list);
            });

            app.MapPost("/challenges/register", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var p = await Api.Params(context.Request);
                if (!int.TryParse(p.GetValueOrDefault("challengeid"), out var id) || state.Data.Json("challenges.json").AsArray().All(c => (int)c["id"] != id))
                {
                    return Api.Error(4040, "Challenge not found.", 404);
                }
                lock (signed)
                {
                    var users = signed.TryGetValue(id, out var list) ? list : signed[id] = new List<string>();
                    if (!users.Contains(user.Uid))
                    {
                        users.Add(user.Uid);
                        state.Store.Save(Signed, signed);
                    }
                }
                return Results.Ok();
            });

            app.MapGet("/challenges/files/{name}", (string name) => Results.File(state.Data.PathOf(Path.Combine("challenges", name)), "image/png"));

            // The personal challenge of a user in trial; for any other user no content, which the
            // program reads as no challenge.
            app.MapGet("/personal-challenges/tasks", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                return HasTrial(user) ? Results.Json(state.Data.Json("personal-challenges.json")) : Results.NoContent();
            });

            // A task of the personal challenge done by a user in trial.
            app.MapPost("/personal-challenges/tasks/{taskId}/complete", (HttpContext context, string taskId) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                return HasTrial(user) && state.Data.Json("personal-challenges.json")["tasks"].AsArray().Any(t => (string)t["id"] == taskId) ? Results.Ok() : Results.NotFound();
            });
        }
    }
}
