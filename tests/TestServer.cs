using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using Microsoft.AspNetCore.Builder;
using Sydenor.Backend;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.DateTimeHelper;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The server stand-in started in-process on a free port of this machine, with its own data folder.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly WebApplication app;
        private Func<Type, string, object> previousGetInstance;
        private List<(FieldInfo Field, object Value)> startState;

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
        /// Starts the program's backend as its start does (AppBootstrapper), in a new data folder
        /// named after the test, with the app's servers pointed at this server. The program starts
        /// once a process: Dispose leaves its start and quit state as found, for the test that starts
        /// the program (its quit would dispose this test's devices too, which share the one ANT
        /// interface).
        /// </summary>
        public void StartProgram(string dataFolderName)
        {
            const BindingFlags hidden = BindingFlags.Static | BindingFlags.NonPublic;
            startState = new[] { typeof(Application).GetField("quitting", hidden), typeof(AppBootstrapper).GetField("initialized", hidden), typeof(AppBootstrapper).GetField("initializing", hidden) }
                .Select(field => (field, field.GetValue(null))).ToList();
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), dataFolderName + "-" + Guid.NewGuid().ToString("N")));
            AppBootstrapper.Init();
            // Init reads the local settings (127.0.0.1:5080): the program's container talks to this server.
            PointSettings();
            new AppBootstrapper().Initialize();
        }

        /// <summary>
        /// The API, the request manager and the token service as the backend's container builds
        /// them (IoC gives them until the server is disposed), signed in with a token for a new rider
        /// whose user id is given.
        /// </summary>
        public SimpleContainer SignIn(out int userId)
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-server-test"));
            PointSettings();
            var messenger = new EventAggregator();
            var tokens = new BasicOAuthTokenService(messenger, new RealDateTimeProvider(), new JwtTokenDataProvider());
            var container = new SimpleContainer();
            container.Instance<IEventAggregator>(messenger);
            container.Instance<IOAuthTokenService>(tokens);
            container.Instance<IOAuthTokenProvider>(tokens);
            container.Instance<ICancellationTokenProvider>(new CancellationManager(new CancellationSourceProvider()));
            container.Singleton<IHttpClientFactory, HttpClientFactory>();
            container.Singleton<HttpRequestManager>();
            container.Singleton<ApiManager>();
            previousGetInstance ??= IoC.GetInstance;
            IoC.GetInstance = container.GetInstance;

            tokens.Init(new OAuth2Token { AccessToken = Token(Guid.NewGuid().ToString("N"), "rider@example.com") }, null);
            container.GetInstance<ApiManager>().SetOAuthClient(null);
            userId = TestEngine.Run(new ApiOperationGetUser().SendAsync()).Id;
            return container;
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
            if (previousGetInstance != null)
            {
                IoC.GetInstance = previousGetInstance;
            }

            foreach (var (field, value) in startState ?? new List<(FieldInfo, object)>())
            {
                field.SetValue(null, value);
            }

            // Stopped off the calling thread, which may be the engine's main thread waiting here.
            Task.Run(() => app.StopAsync()).Wait();
        }
    }
}
