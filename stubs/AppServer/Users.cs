// Stand-in for the app's servers: the accounts, known by the ID token the sign-in stand-in gives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace AppServer
{
    /// <summary>
    /// One account: the sign-in uid and email, the numeric user id the program reads, and the
    /// profile the program reads under the lowercase keys of /user/profile.
    /// </summary>
    public sealed class User
    {
        public string Uid;
        public string Email;
        public int UserId;
        public JsonObject Profile = new JsonObject();

        /// <summary>What else the user made: segmentation answers, devices, the avatar setup (null
        /// until set), the parts and presets bought ("part:id", "preset:id"), coins spent and the
        /// persistence tokens of remembered sign-ins.</summary>
        public JsonObject Segmentation;
        public JsonObject Devices = new JsonObject();
        public JsonObject Avatar;
        public List<string> Bought = new List<string>();
        public int CoinsSpent;
        public List<string> PersistenceTokens = new List<string>();

        /// <summary>A paid plan and its end: set only by a test's own call, never saved.</summary>
        [JsonIgnore]
        public string PlanId;
        [JsonIgnore]
        public DateTime PaidUntil;
    }

    /// <summary>
    /// The accounts. A caller is known by the user_id and email claims of its Bearer token (the
    /// signature is not checked); the first call of a uid it doesn't know creates that user, with
    /// the profile of a new user.
    /// </summary>
    public sealed class Users
    {
        private const string Name = "users";

        private readonly Store store;
        private readonly DataFiles data;
        private readonly Dictionary<string, User> users;

        public Users(Store store, DataFiles data)
        {
            this.store = store;
            this.data = data;
            users = store.Load<Dictionary<string, User>>(Name);
        }

        /// <summary>The user of the request's Bearer token (created on its first call), or null without one.</summary>
        public User Caller(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : context.Request.Query["access_token"].ToString();
            var claims = Claims(token);
            var uid = claims?["user_id"]?.GetValue<string>();
            if (string.IsNullOrEmpty(uid))
            {
                return null;
            }
            lock (users)
            {
                if (!users.TryGetValue(uid, out var user))
                {
                    user = new User { Uid = uid, Email = claims["email"]?.GetValue<string>(), UserId = users.Count + 1 };
                    user.Profile = NewProfile(user, data.Json("staff.json")[user.Email ?? ""]?.DeepClone() ?? new JsonArray());
                    users[uid] = user;
                    store.Save(Name, users);
                }
                return user;
            }
        }

        public User ByUid(string uid)
        {
            lock (users)
            {
                return uid != null && users.TryGetValue(uid, out var user) ? user : null;
            }
        }

        public User ById(int userId)
        {
            lock (users)
            {
                return users.Values.FirstOrDefault(u => u.UserId == userId);
            }
        }

        public List<User> All()
        {
            lock (users)
            {
                return users.Values.ToList();
            }
        }

        /// <summary>Saves the accounts after a change of a user's profile.</summary>
        public void Save()
        {
            lock (users)
            {
                store.Save(Name, users);
            }
        }

        /// <summary>Changes a user under the accounts' lock and saves them; gives what change gives.</summary>
        public T Change<T>(User user, Func<User, T> change)
        {
            lock (users)
            {
                var result = change(user);
                store.Save(Name, users);
                return result;
            }
        }

        /// <summary>The claims of a compact token (header.claims.signature), or null when it isn't one.</summary>
        public static JsonObject Claims(string token)
        {
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3)
            {
                return null;
            }
            try
            {
                return JsonNode.Parse(Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(parts[1]))) as JsonObject;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A new user's profile: account not set, segmentation and tutorials not done; roles as the
        /// staff list gives them for the email (none for others).
        /// </summary>
        private static JsonObject NewProfile(User user, JsonNode roles)
        {
            return new JsonObject
            {
                ["userid"] = user.UserId,
                ["firebaseUID"] = user.Uid,
                ["email"] = user.Email,
                ["username"] = "",
                ["roles"] = roles,
                ["created"] = Api.Date(DateTime.UtcNow),
                ["accountset"] = false,
                ["segmentation_done"] = false,
                ["tutorial_completed"] = false,
                ["ride_tutorial_completed"] = false,
                ["active"] = 1,
            };
        }
    }
}
