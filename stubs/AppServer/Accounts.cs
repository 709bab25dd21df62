// Stand-in for the app's servers: accounts and profiles, onboarding answers, devices and the tokens of
// remembered sign-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace AppServer
{
    /// <summary>
    /// The calls on accounts and profiles. The profile keeps the program's form fields under the
    /// keys /user/profile answers; each change gives it a new lastupdate.
    /// </summary>
    public static class Accounts
    {
        private static readonly string[] Texts = { "username", "firstname", "lastname", "birthdate", "sex", "countryid", "lang", "units", "skincolor", "jersey_color" };
        private static readonly string[] Numbers = { "height", "ftp", "jersey_id" };
        private static readonly string[] Flags = { "tutorial_completed", "ride_tutorial_completed" };

        /// <summary>What another user's profile shows.</summary>
        private static readonly string[] Public = { "userid", "firebaseUID", "username", "firstname", "lastname", "avatar", "countryid", "sex", "team", "roles", "skincolor", "jersey_id", "jersey_color", "weight", "ftp" };

        /// <summary>
        /// The user's training zones from the rules: each zone's upper bound, a share of the user's
        /// FTP (their own, else the estimate) for power and of 220 less their age for heart rate (the
        /// rules' age while the profile has no birthdate).
        /// </summary>
        private static JsonObject Zones(ServerState state, User user)
        {
            var rules = state.Data.Json("rules.json");
            var ftp = user.Profile["ftp"]?.GetValue<int>() ?? Career.EstimatedFtp(state, user);
            var age = DateTime.TryParse(user.Profile["birthdate"]?.GetValue<string>(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var born)
                ? DateTime.UtcNow.Year - born.Year
                : rules["defaultAge"].GetValue<int>();
            JsonArray Bounds(string name, double of) => new JsonArray(rules[name].AsArray()
                .Select(zone => (JsonNode)new JsonObject { ["color"] = zone["color"].DeepClone(), ["abs"] = (int)Math.Round(zone["share"].GetValue<double>() * of) }).ToArray());
            return new JsonObject { ["power"] = Bounds("powerZones", ftp), ["hr"] = Bounds("hrZones", 220 - age) };
        }

        public static void Map(WebApplication app, ServerState state)
        {
            app.MapGet("/user/profile", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                if (!int.TryParse(context.Request.Query["userid"], out var userId) || userId == user.UserId)
                {
                    var profile = user.Profile.DeepClone();
                    profile["zones"] = Zones(state, user);
                    return Results.Json(profile);
                }
                var other = state.Users.ById(userId);
                return other == null
                    ? Api.Error(404, "No user has this id.", 404)
                    : Results.Json(new JsonObject(Public.Where(k => other.Profile.ContainsKey(k)).Select(k => KeyValuePair.Create(k, other.Profile[k]?.DeepClone()))));
            });

            app.MapPut("/user/profile", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var form = await Api.Params(context.Request);
                var lastUpdate = state.Users.Change(user, u =>
                {
                    foreach (var key in Texts.Where(form.ContainsKey))
                    {
                        u.Profile[key] = form[key];
                    }
                    foreach (var key in Numbers.Where(k => form.ContainsKey(k) && int.TryParse(form[k], out _)))
                    {
                        u.Profile[key] = int.Parse(form[key]);
                    }
                    if (form.TryGetValue("weight", out var weight) && double.TryParse(weight, NumberStyles.Float, CultureInfo.InvariantCulture, out var kg))
                    {
                        u.Profile["weight"] = kg;
                    }
                    foreach (var key in Flags.Where(form.ContainsKey))
                    {
                        u.Profile[key] = form[key] == "true";
                    }
                    long.TryParse(form.GetValueOrDefault("lastupdate"), out var sent);
                    return Touch(u, sent);
                });
                return Results.Json(new JsonObject { ["lastupdate"] = lastUpdate });
            });

            app.MapGet("/user/nickavailable", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                var name = context.Request.Query["username"].ToString().Trim();
                if (name.Length == 0)
                {
                    return Api.Error(400, "A username is needed.");
                }
                return Results.Json(!state.Users.All().Any(u => u != user && string.Equals(u.Profile["username"]?.GetValue<string>(), name, StringComparison.OrdinalIgnoreCase)));
            });

            app.MapPut("/user/socials/activateaccount", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                state.Users.Change(user, u => Touch(u, 0, "accountset"));
                return Results.Json(true);
            });

            app.MapGet("/user/email/check-state", (string email) =>
                Results.Json(new JsonObject { ["isRegistered"] = state.Users.All().Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)) }));

            app.MapPost("/user/segmentation", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var answers = await Service.Body(context.Request) as JsonObject;
                if (answers == null)
                {
                    return Api.Refused("invalid_answers", "The answers must be a JSON object.");
                }
                state.Users.Change(user, u =>
                {
                    u.Segmentation = answers;
                    return Touch(u, 0, "segmentation_done");
                });
                return Results.Ok();
            });

            app.MapGet("/user/estimatedftp", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                return user == null ? Api.NoUser() : Results.Json(new JsonObject { ["ftp"] = Career.EstimatedFtp(state, user) });
            });

            app.MapPost("/users/me/devices", async (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                var device = await Service.Body(context.Request);
                var id = device?["deviceId"]?.GetValue<string>();
                if (user == null)
                {
                    return Api.NoUser();
                }
                if (string.IsNullOrEmpty(id))
                {
                    return Api.Refused("invalid_device", "A device id is needed.");
                }
                state.Users.Change(user, u => u.Devices[id] = new JsonObject { ["deviceName"] = device["deviceName"]?.GetValue<string>(), ["lastSeen"] = Api.Date(DateTime.UtcNow) });
                return Results.NoContent();
            });

            app.MapGet("/user/custom-token", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                return user == null ? Api.NoUser() : Results.Json(new JsonObject { ["customToken"] = CustomToken(user) });
            });

            app.MapPost("/auth/persist", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                state.Users.Change(user, u =>
                {
                    u.PersistenceTokens.Add(token);
                    return token;
                });
                return Results.Json(new JsonObject { ["persistenceToken"] = token });
            });

            app.MapGet("/auth/restore", (string token) =>
            {
                var user = state.Users.All().FirstOrDefault(u => token != null && u.PersistenceTokens.Contains(token));
                return user == null
                    ? Api.Refused("invalid_persistence_token", "No remembered sign-in has this token.")
                    : Results.Json(new JsonObject { ["customToken"] = CustomToken(user) });
            });
        }

        /// <summary>
        /// Sets the given profile flags and a new lastupdate: past the stored one, the one the
        /// program sent and now (in ms); gives the new lastupdate.
        /// </summary>
        private static long Touch(User user, long sent, params string[] flags)
        {
            foreach (var flag in flags)
            {
                user.Profile[flag] = true;
            }
            var stored = user.Profile["lastupdate"]?.GetValue<long>() ?? 0;
            var lastUpdate = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Math.Max(stored, sent) + 1);
            user.Profile["lastupdate"] = lastUpdate;
            return lastUpdate;
        }

        /// <summary>A sign-in service's custom token for the user: its claims name the uid, valid an hour.</summary>
        private static string CustomToken(User user)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new JsonObject { ["uid"] = user.Uid, ["iat"] = now, ["exp"] = now + 3600 };
            // The header names alg none and the third part is a random GUID in place of a
            // signature, whereas a sign-in service's own custom tokens are signed.
            return Part("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Part(claims.ToJsonString()) + "." + Part(Guid.NewGuid().ToString("N"));
        }

        private static string Part(string text)
        {
            return WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(text));
        }
    }
}
