using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Settings;

namespace Tests
{
    /// <summary>
    /// The server stand-in started in-process on a free port of this machine, with its own data folder.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly WebApplication app;

        public TestServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            DataDir = Path.Combine(Path.GetTempPath(), "appserver-test-" + Guid.NewGuid().ToString("N"));
            app = AppServer.Server.Create(Url, DataDir);
            app.StartAsync().Wait();
        }

        public string Url { get; }

        public string DataDir { get; }

        /// <summary>
        /// Loads the program's settings with the app's servers pointed at this server, as the
        /// local sydenor.ini points them at 127.0.0.1:5080.
        /// </summary>
        public void PointSettings()
        {
            typeof(AppConfig).GetMethod("LoadForTests", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[]
            {
                $"ApiUrl = {Url}\nApiGatewayUrl = {Url}\nCdnUrl = {Url}/cdn\nAppControlCompAppHubUrl = {Url}/ar\nGaUrl = {Url}/mp/collect\nSnowplowEndpoint = {Url}\nNtpServer = 127.0.0.1:{new Uri(Url).Port}\n"
            });
        }

        /// <summary>
        /// An ID token as the sign-in service gives it: header, claims with user_id and email, and a
        /// signature that nobody checks.
        /// </summary>
        public static string Token(string uid, string email)
        {
            static string Part(string text) => JwtHelper.Base64UrlEncode(Encoding.UTF8.GetBytes(text));
            return Part("{\"alg\":\"none\"}") + "." + Part($"{{\"user_id\":\"{uid}\",\"email\":\"{email}\"}}") + ".c2ln";
        }

        public void Dispose()
        {
            // Stopped off the calling thread, which may be the engine's main thread waiting here.
            Task.Run(() => app.StopAsync()).Wait();
        }
    }
}
