// Stand-in for the app's servers: the classic trainers and the rides sent to the equipment partner.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// The trainers of Data/trainers.json, and lorvavo/activity, which keeps each ride the
    /// program reports to the equipment partner with the uid of its rider.
    /// </summary>
    public static class Trainers
    {
        public static void Map(WebApplication app, ServerState state)
        {
            var partnerRides = state.Store.Load<List<JsonObject>>("partner-activities");

            app.MapGet("/utility/trainers", () => Results.Json(state.Data.Json("trainers.json")));

            app.MapPost("/lorvavo/activity", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                if (!(await JsonNode.ParseAsync(context.Request.Body) is JsonObject ride))
                {
                    return Api.Refused("invalid_activity", "The body is not an activity.");
                }
                ride["uid"] = user.Uid;
                ride["received"] = DateTime.UtcNow;
                lock (partnerRides)
                {
                    partnerRides.Add(ride);
                    state.Store.Save("partner-activities", partnerRides);
                }
                return Results.Json(new JsonObject { ["status"] = "ok" });
            });
        }
    }
}
