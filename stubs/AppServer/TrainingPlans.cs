// Stand-in for the app's servers: training plans and each user's session in them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// A user's session in a training plan: 0 active, 1 completed, 2 cancelled (left).
    /// </summary>
    public sealed class PlanSession
    {
        public int Id;
        public string Uid;
        public int PlanId;
        public int State;
        public DateTime Start;
    }

    /// <summary>
    /// The gateway calls on the plans of Data/training-plans.json. A unit is finished by an
    /// activity of its workout that the user started after registering; one activity finishes one
    /// unit, in the plan's order. A session whose units are all finished is completed.
    /// </summary>
    public static class TrainingPlans
    {
        public static void Map(WebApplication app, ServerState state)
        {
            var sessions = state.Store.Load<List<PlanSession>>("training-plan-sessions");

            // The plan with its blocks as the user's last session in it stands, or null.
            JsonObject Detail(int planId, User user)
            {
                var plan = state.Data.Json("training-plans.json").AsArray().FirstOrDefault(p => (int)p["id"] == planId)?.AsObject();
                if (plan == null)
                {
                    return null;
                }
                PlanSession session;
                lock (sessions)
                {
                    session = sessions.LastOrDefault(s => s.Uid == user.Uid && s.PlanId == planId);
                }
                var durations = Workouts.Catalog(state).ToDictionary(w => (int)w["id"], w => (int)Workouts.Number(w["duration"]));
                var ridden = session == null ? new List<StoredActivity>() : state.Activities.Of(user.Uid)
                    .Where(a => Workouts.Start(a) >= session.Start).OrderBy(Workouts.Start).ToList();
                var blocks = plan["blocks"].AsArray().OrderBy(b => (int)b["order"]).Select(b => b.DeepClone().AsObject()).ToList();
                var units = blocks.SelectMany(b => b["trainingUnits"].AsArray().OrderBy(u => (int)u["order"]).Select(u => u.AsObject())).ToList();
                double elapsed = 0;
                foreach (var unit in units)
                {
                    var activity = ridden.FirstOrDefault(a => (int?)a.Data["workoutId"] == (int)unit["unitId"]);
                    ridden.Remove(activity);
                    elapsed += activity == null ? 0 : Workouts.Number(activity.Data["elapsedTimeSec"]);
                    unit["finished"] = activity != null;
                    unit["durationSeconds"] = durations.GetValueOrDefault((int)unit["unitId"]);
                }
                var finished = units.Count(u => (bool)u["finished"]);
                var summary = new JsonObject
                {
                    ["id"] = planId,
                    ["name"] = (string)plan["name"],
                    ["description"] = (string)plan["description"],
                    ["totalDurationSeconds"] = units.Sum(u => (int)u["durationSeconds"]),
                    ["blocksCount"] = blocks.Count,
                    ["expectedDurationDays"] = (int)plan["expectedDurationDays"],
                    ["trainingUnitsCount"] = units.Count,
                    ["tags"] = plan["tags"]?.DeepClone(),
                    ["lastUserSession"] = session == null ? null : new JsonObject
                    {
                        ["id"] = session.Id,
                        ["state"] = session.State == 0 && finished == units.Count ? 1 : session.State,
                        ["startTimeUTC"] = session.Start.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                        ["finishedUnitsCount"] = finished,
                        ["elapsedTimeSeconds"] = (int)elapsed,
                    },
                };
                return new JsonObject { ["trainingPlan"] = summary, ["blocks"] = new JsonArray(blocks.ToArray<JsonNode>()) };
            }

            IResult Answer(HttpContext context, int id, Action<User> change)
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                if (Detail(id, user) == null)
                {
                    return Api.Error(404, "No training plan has this id.", 404);
                }
                lock (sessions)
                {
                    change?.Invoke(user);
                }
                return Results.Json(Detail(id, user));
            }

            app.MapGet("/training-plans", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                return user == null ? Api.NoUser() : Results.Json(new JsonArray(state.Data.Json("training-plans.json").AsArray()
                    .Select(p => Detail((int)p["id"], user)["trainingPlan"].DeepClone()).ToArray()));
            });

            app.MapGet("/training-plans/{id:int}", (HttpContext context, int id) => Answer(context, id, null));

            // Registering starts a session unless one is active; leaving cancels the active one.
            app.MapPost("/training-plans/{id:int}/register", (HttpContext context, int id) => Answer(context, id, user =>
            {
                if (!sessions.Any(s => s.Uid == user.Uid && s.PlanId == id && s.State == 0))
                {
                    sessions.Add(new PlanSession { Id = sessions.Count + 1, Uid = user.Uid, PlanId = id, Start = DateTime.UtcNow });
                    state.Store.Save("training-plan-sessions", sessions);
                }
            }));

            app.MapPost("/training-plans/{id:int}/leave", (HttpContext context, int id) => Answer(context, id, user =>
            {
                foreach (var session in sessions.Where(s => s.Uid == user.Uid && s.PlanId == id && s.State == 0))
                {
                    session.State = 2;
                }
                state.Store.Save("training-plan-sessions", sessions);
            }));
        }
    }
}
