// Stand-in for the app's servers: the upload of finished rides (activities), its check, and the
// media kept with an activity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// Activities come as a multipart field "file" holding base64 of gzipped ActivityData JSON;
    /// the decoded activity is kept in the shared activity store, which career, records, passes,
    /// challenges and route results read.
    /// </summary>
    public static class Activities
    {
        private const string MediaName = "activity-media";

        public static void Map(WebApplication app, ServerState state)
        {
            var media = state.Store.Load<Dictionary<string, List<string>>>(MediaName);

            app.MapPost("/activities", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var data = context.Request.HasFormContentType ? await Field(context.Request, "file") : null;
                JsonObject activity;
                try
                {
                    using var gzip = Api.Gunzip(data ?? "");
                    activity = JsonNode.Parse(gzip) as JsonObject;
                }
                catch (Exception)
                {
                    activity = null;
                }
                if (activity == null)
                {
                    return Api.Refused("invalid_activity", "The file is not a gzipped activity in base64.");
                }
                return Results.Json(new JsonObject { ["activityId"] = state.Activities.Add(user, activity).Id });
            });

            app.MapGet("/activities/app/{id}", (HttpContext context, string id) =>
            {
                var activity = Own(state, context, id);
                return activity == null
                    ? Api.Error(4040, "No such activity of this user.", 404)
                    : Results.Json(new JsonObject
                    {
                        ["activityId"] = activity.Id,
                        ["localId"] = activity.Data["localId"]?.DeepClone(),
                        ["received"] = activity.Received.ToString("o"),
                    });
            });

            app.MapPost("/activities/{id}/media-finalize", (HttpContext context, string id) =>
            {
                var activity = Own(state, context, id);
                if (activity == null)
                {
                    return Api.Error(4040, "No such activity of this user.", 404);
                }
                var kept = context.Request.Query["mediaToKeep"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
                lock (media)
                {
                    media[id] = kept;
                    state.Store.Save(MediaName, media);
                }
                return Results.Json(new JsonObject { ["activityId"] = id, ["sessionId"] = context.Request.Query["sessionId"].ToString(), ["media"] = new JsonArray(kept.Select(m => (JsonNode)m).ToArray()) });
            });
        }

        /// <summary>The caller's activity of that id, or null.</summary>
        private static StoredActivity Own(ServerState state, HttpContext context, string id)
        {
            var activity = state.Activities.Find(id);
            return activity != null && activity.Uid == state.Users.Caller(context)?.Uid ? activity : null;
        }

        /// <summary>A form field's text, whether sent as a plain field or as a file part.</summary>
        private static async Task<string> Field(HttpRequest request, string name)
        {
            var form = await request.ReadFormAsync();
            if (form.TryGetValue(name, out var value))
            {
                return value.ToString();
            }
            var file = form.Files.GetFile(name);
            if (file == null)
            {
                return null;
            }
            using var reader = new StreamReader(file.OpenReadStream());
            return await reader.ReadToEndAsync();
        }
    }
}
