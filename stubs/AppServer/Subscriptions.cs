// Stand-in for the app's servers: the billing service (subscription, trial, purchases), which answers
// as for an unpaid user.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// The subscription calls and the store products of Data/subscription-plans.json. No store
    /// receipt, voucher or bonus is taken, so a user has no plan, no trial and no time left unless a
    /// test's own call gave one (Grant).
    /// </summary>
    public static class Subscriptions
    {
        public static void Map(WebApplication app, ServerState state)
        {
            app.MapGet("/subscription/me", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                if (user == null)
                {
                    return Api.NoUser();
                }
                var left = user.PlanId == null ? 0 : Math.Max(0, (long)(user.PaidUntil - DateTime.UtcNow).TotalSeconds);
                return Results.Json(new JsonObject
                {
                    ["isTrial"] = false,
                    ["expiresInSeconds"] = left,
                    ["planId"] = user.PlanId,
                    ["pendingSubscription"] = false,
                    ["deviceAllowed"] = true,
                    ["cancelledAt"] = 0,
                    ["returningUserBonusActivated"] = false,
                });
            });

            app.MapGet("/subscription/products/{store}", (string store) =>
                Results.Json(new JsonArray(state.Data.Json("subscription-plans.json").AsArray()
                    .Where(p => p["products"]?[store] != null)
                    .Select(p => (JsonNode)new JsonObject { ["productId"] = p["products"][store].ToString() }).ToArray())));

            app.MapPost("/subscription/receipts", (HttpContext context) =>
                state.Users.Caller(context) == null ? Api.NoUser() : Api.Refused("receipt_not_verified", "No store verifies receipts here."));

            app.MapPost("/subscription/campaigns/{campaignId}/voucher-apply", (HttpContext context, string campaignId) =>
                state.Users.Caller(context) == null ? Api.NoUser() : Api.Refused("subscription_not_in_trial", "The subscription is not in a trial."));

            app.MapPost("/subscription/users/subscriptions/create-reactivation-subscription", (HttpContext context) =>
                state.Users.Caller(context) == null ? Api.NoUser() : Api.Refused("user_not_in_campaign", "No reactivation campaign holds the user."));
        }

        /// <summary>Gives the user a paid plan until the given time; for a test's own call only.</summary>
        public static void Grant(User user, string planId, DateTime paidUntil)
        {
            user.PlanId = planId;
            user.PaidUntil = paidUntil;
        }
    }
}
