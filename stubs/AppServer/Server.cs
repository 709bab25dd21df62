// Stand-in for the app's servers (API, gateway, CDN, analytics collectors, companion hub, multiplayer
// and time servers): a small working replacement that computes each answer from what the program
// sent and from its own data files in Data/.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace AppServer
{
    /// <summary>
    /// Builds the service: each group of calls maps its own routes on the shared state.
    /// </summary>
    public static class Server
    {
        /// <summary>
        /// The service listening on url (http://host:port), keeping what users create in dataDir.
        /// </summary>
        public static WebApplication Create(string url, string dataDir)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            builder.Services.AddSignalR();
            var app = builder.Build();
            var state = new ServerState(new Store(dataDir), new DataFiles(Path.Combine(AppContext.BaseDirectory, "Data")), new Uri(url));
            app.Use(async (context, next) =>
            {
                var failed = true;
                try
                {
                    await next();
                    failed = false;
                }
                finally
                {
                    // A call that threw has no status of its own yet: the host answers it with 500.
                    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {(failed ? 500 : context.Response.StatusCode)}");
                }
            });

            Service.Map(app, state);
            Accounts.Map(app, state);
            Subscriptions.Map(app, state);
            Career.Map(app, state);
            Avatars.Map(app, state);
            Routes.Map(app, state);
            Activities.Map(app, state);
            Files.Map(app, state);
            Multiplayer.Map(app, state);
            Events.Map(app, state);
            Challenges.Map(app, state);
            Workouts.Map(app, state);
            TrainingPlans.Map(app, state);
            Trainers.Map(app, state);
            TimeServer.Map(app, state);
            CompanionHub.Map(app, state);
            return app;
        }
    }
}
