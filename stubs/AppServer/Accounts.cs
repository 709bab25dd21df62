// Stand-in for the app's servers: accounts and profiles.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// The calls on accounts and profiles.
    /// </summary>
    public static class Accounts
    {
        public static void Map(WebApplication app, ServerState state)
        {
            app.MapGet("/user/profile", (HttpContext context) =>
            {
                var user = state.Users.Caller(context);
                return user == null ? Api.NoUser() : Results.Json(user.Profile);
            });
        }
    }
}
