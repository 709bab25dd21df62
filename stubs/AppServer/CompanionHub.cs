// Stand-in for the app's servers: the companion-app hub, which relays between the program and the
// companion app of one user.
using System;
using System.Security.Claims;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;

namespace AppServer
{
    /// <summary>
    /// Maps the companion hub at /ar, whose requests need a user: the caller's uid becomes the
    /// connection's user identifier.
    /// </summary>
    public static class CompanionHub
    {
        public static void Map(WebApplication app, ServerState state)
        {
            app.Use(async (context, next) =>
            {
                if (context.Request.Path.StartsWithSegments("/ar"))
                {
                    var user = state.Users.Caller(context);
                    if (user == null)
                    {
                        await Api.NoUser().ExecuteAsync(context);
                        return;
                    }
                    context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user.Uid) }, "token"));
                }
                await next();
            });
            app.MapHub<CompanionRelay>("/ar");
        }
    }

    /// <summary>
    /// The connections of one user form a group; what one connection sends reaches the user's
    /// other connections. A handshake tells them ConnectionState Connected (1) with the sender's
    /// device info, the end of a connection that made one tells them Disconnected (2).
    /// </summary>
    public sealed class CompanionRelay : Hub
    {
        private const string DeviceKey = "device";

        public override Task OnConnectedAsync()
        {
            return Groups.AddToGroupAsync(Context.ConnectionId, Context.UserIdentifier);
        }

        public override async Task OnDisconnectedAsync(Exception exception)
        {
            if (Context.Items.TryGetValue(DeviceKey, out var device))
            {
                await Others.SendAsync("ConnectionState", State(2, (JsonObject)device));
            }
        }

        /// <summary>The sender's device: {version, protocol, deviceName}.</summary>
        public Task Handshake(string json)
        {
            var device = JsonNode.Parse(json) as JsonObject ?? new JsonObject();
            Context.Items[DeviceKey] = device;
            return Others.SendAsync("ConnectionState", State(1, device));
        }

        public Task StateUpdate(string json) => Others.SendAsync("StateUpdate", json);

        public Task RideData(string json) => Others.SendAsync("RideData", json);

        public Task SendAction(int type, string json) => Others.SendAsync("SendAction", type, json);

        /// <summary>An action of the companion app for the program (startWorkout, pause, ...).</summary>
        public Task CompAppAction(string action, string data) => Others.SendAsync("CompAppAction", action, data);

        public Task CompAppStateUpdate(string json) => Others.SendAsync("CompAppStateUpdate", json);

        public void KeepAlive()
        {
        }

        private IClientProxy Others => Clients.OthersInGroup(Context.UserIdentifier);

        private static JsonObject State(int status, JsonObject device)
        {
            return new JsonObject { ["status"] = status, ["deviceInfo"] = device.DeepClone() };
        }
    }
}
