// Stand-in for the app's servers: the avatar catalog, each user's avatar setup and the avatar asset
// bundles (blank files, as art is).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// The avatar calls. A user owns the free parts and presets and those bought with coins; a
    /// setup holds owned catalog parts, one a category. A user who set none has the default preset
    /// of the profile's gender. A category lists the owned parts of the avatar's gender, the body
    /// category those of each gender.
    /// </summary>
    public static class Avatars
    {
        private const string Bundles = "/cdn/avatars/bundles/";

        public static void Map(WebApplication app, ServerState state)
        {
            app.MapGet("/avatars/parts", () => Results.Json(new JsonObject { ["assetBundlesBucketUrl"] = state.Url(Bundles), ["parts"] = Catalog(state, "parts") }));

            app.MapGet("/avatars/presets", () => Results.Json(new JsonObject { ["presets"] = Catalog(state, "presets") }));

            app.MapGet("/avatars/genders", () => Results.Json(new JsonObject { ["genders"] = Catalog(state, "genders") }));

            app.MapGet("/avatars/parts/categories", () => Results.Json(new JsonObject { ["categories"] = Catalog(state, "categories") }));

            app.MapGet("/avatars/parts/category-types", () => Results.Json(new JsonObject { ["categoryTypes"] = Catalog(state, "categoryTypes") }));

            app.MapGet("/avatars/parts/categories/{categoryId}", (HttpContext context, string categoryId) =>
            {
                var user = state.Users.Caller(context);
                // The body is where the rider picks the avatar's gender: its list holds each gender's bodies.
                return user == null ? Api.NoUser() : Results.Json(new JsonObject
                {
                    ["parts"] = Ids(Catalog(state, "parts").Where(p => p["category"].GetValue<string>() == categoryId
                        && (categoryId == "body" || p["gender"].ToString() == Gender(state, user)) && Owns(user, "part", p))),
                });
            });

            app.MapGet("/avatars/presets/available", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                return user == null ? Api.NoUser() : Results.Json(new JsonObject { ["presets"] = Ids(Catalog(state, "presets").Where(p => Owns(user, "preset", p))) });
            });

            app.MapGet("/avatars/{uid}", (HttpContext context, string uid) =>
            {
                if (state.Users.Caller(context) == null)
                {
                    return Api.NoUser();
                }
                var user = state.Users.ByUid(uid);
                return user == null ? Api.Error(404, "No user has this uid.", 404) : Results.Json(Setup(state, user));
            });

            app.MapPut("/avatars", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var setup = await Service.Body(context.Request) as JsonObject;
                var parts = (setup?["parts"] as JsonArray)?.Select(p => (p as JsonObject, Find(state, "part", p?["id"]?.ToString()))).ToList();
                var preset = setup?["presetId"]?.ToString();
                if (parts == null || parts.Any(p => p.Item2 == null || p.Item2["category"].ToString() != p.Item1["category"]?.ToString())
                    || parts.Select(p => p.Item2["category"].ToString()).Distinct().Count() != parts.Count
                    || (preset != null && Find(state, "preset", preset) == null))
                {
                    return Api.Refused("invalid_setup", "A setup holds catalog parts, one a category, and a catalog preset.");
                }
                if (parts.Any(p => !Owns(user, "part", p.Item2)) || (preset != null && !Owns(user, "preset", Find(state, "preset", preset))))
                {
                    return Api.Refused("not_owned", "The user does not own every part and the preset.");
                }
                var stored = new JsonObject
                {
                    ["presetId"] = preset,
                    ["parts"] = new JsonArray(parts.Select(p => (JsonNode)Part(p.Item2, p.Item1["color"]?.ToString())).ToArray()),
                };
                state.Users.Change(user, u => u.Avatar = stored);
                return Results.Json(Setup(state, user));
            });

            app.MapPut("/avatars/presets/{presetId}", async (HttpContext context, string presetId) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var color = (await Service.Body(context.Request))?["payload"]?.ToString();
                var preset = Find(state, "preset", presetId);
                if (preset == null || !Owns(user, "preset", preset))
                {
                    return Api.Refused("not_owned", "The user does not own this preset.");
                }
                var colorable = preset["colorableCategories"]?.AsArray().Select(c => c.ToString()).ToList() ?? new List<string>();
                var parts = preset["parts"].AsArray().Select(p => (JsonNode)Part(Find(state, "part", p["id"].ToString()),
                    color != null && colorable.Contains(p["category"].ToString()) ? color : p["color"]?.ToString())).ToArray();
                state.Users.Change(user, u => u.Avatar = new JsonObject { ["presetId"] = presetId, ["parts"] = new JsonArray(parts) });
                return Results.Ok();
            });

            app.MapPost("/avatars/parts/{partId}", async (HttpContext context, string partId) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var color = (await Service.Body(context.Request))?["payload"]?.ToString();
                var part = Find(state, "part", partId);
                if (part == null || !Owns(user, "part", part))
                {
                    return Api.Refused("not_owned", "The user does not own this part.");
                }
                var setup = Setup(state, user);
                var parts = setup["parts"].AsArray().Where(p => p["category"].ToString() != part["category"].ToString()).Select(p => p.DeepClone()).Append(Part(part, color));
                state.Users.Change(user, u => u.Avatar = new JsonObject { ["presetId"] = setup["presetId"]?.DeepClone(), ["parts"] = new JsonArray(parts.ToArray()) });
                return Results.Json(Setup(state, user));
            });

            app.MapPut("/avatars/parts/{partId}", async (HttpContext context, string partId) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var color = (await Service.Body(context.Request))?["payload"]?.ToString();
                var setup = Setup(state, user);
                var part = setup["parts"].AsArray().FirstOrDefault(p => p["id"].ToString() == partId);
                if (part == null)
                {
                    return Api.Refused("part_not_in_setup", "The user's setup does not hold this part.");
                }
                part["color"] = color;
                state.Users.Change(user, u => u.Avatar = setup);
                return Results.Ok();
            });

            app.MapGet(Bundles + "{platform}/{name}", (string platform, string name) =>
            {
                var known = Catalog(state, "bundlePlatforms").Any(p => p.ToString() == platform)
                    && (name == platform || Catalog(state, "parts").Any(p => p["slug"]?.ToString() == name));
                return known ? Results.Bytes(new byte[0], "application/octet-stream") : Results.NotFound();
            });
        }

        /// <summary>The part ("part") or preset ("preset") of the catalog with this id, or null.</summary>
        public static JsonObject Find(ServerState state, string type, string id)
        {
            var list = type == "part" ? "parts" : type == "preset" ? "presets" : null;
            return list == null ? null : Catalog(state, list).FirstOrDefault(i => i["id"].ToString() == id) as JsonObject;
        }

        /// <summary>Whether the user owns a part or preset of the catalog: it is free or was bought.</summary>
        public static bool Owns(User user, string type, JsonNode item)
        {
            return (item["price"]?.GetValue<int>() ?? 0) == 0 || user.Bought.Contains(type + ":" + item["id"]);
        }

        /// <summary>The user's setup, each part marked locked when the user no longer owns it.</summary>
        private static JsonObject Setup(ServerState state, User user)
        {
            var setup = (JsonObject)user.Avatar?.DeepClone();
            if (setup == null)
            {
                var gender = user.Profile["sex"]?.ToString() == "female" ? "female" : "male";
                var preset = Catalog(state, "presets").First(p => p["defaultForGender"]?.GetValue<bool>() == true && p["gender"].ToString() == gender);
                setup = new JsonObject { ["presetId"] = preset["id"].DeepClone(), ["parts"] = preset["parts"].DeepClone() };
            }
            foreach (var part in setup["parts"].AsArray())
            {
                var item = Find(state, "part", part["id"].ToString());
                part["locked"] = item == null || !Owns(user, "part", item);
                // A part with no colour of its own is untinted: white, as the program reads every
                // part's colour.
                part["color"] ??= "FFFFFF";
            }
            return setup;
        }

        /// <summary>The gender of the user's avatar: that of its setup's first part, as the program reads it.</summary>
        private static string Gender(ServerState state, User user)
        {
            return Find(state, "part", Setup(state, user)["parts"][0]["id"].ToString())["gender"].ToString();
        }

        private static JsonObject Part(JsonNode item, string color)
        {
            return new JsonObject { ["id"] = item["id"].ToString(), ["category"] = item["category"].ToString(), ["color"] = color };
        }

        private static JsonArray Catalog(ServerState state, string list)
        {
            return Service.Urls(state, state.Data.Json("avatars.json")[list].DeepClone()).AsArray();
        }

        private static JsonArray Ids(IEnumerable<JsonNode> items)
        {
            return new JsonArray(items.Select(i => (JsonNode)i["id"].ToString()).ToArray());
        }
    }
}
