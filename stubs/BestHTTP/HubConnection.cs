// Stand-in for BestHTTP.SignalRCore.HubConnection, handing the connection itself on to the
// served Microsoft.AspNetCore.SignalR.Client: it authenticates through the IAuthenticationProvider
// first, lets it prepare every HTTP and WebSocket request, speaks the given JsonProtocol and
// reconnects as the IRetryPolicy says.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.Extensions.DependencyInjection;
using ClientConnection = Microsoft.AspNetCore.SignalR.Client.HubConnection;

namespace BestHTTP.SignalRCore
{
    /// <summary>
    /// A connection to one SignalR hub. Handlers added with On are kept and bound to the
    /// underlying connection each time one is made.
    /// </summary>
    public sealed class HubConnection
    {
        private readonly Uri uri;
        private readonly JsonProtocol protocol;
        private readonly List<Action<ClientConnection>> handlers = new List<Action<ClientConnection>>();
        private ClientConnection connection;

        public HubConnection(Uri uri, JsonProtocol protocol)
        {
            this.uri = uri;
            this.protocol = protocol;
        }

        public IAuthenticationProvider AuthenticationProvider { get; set; }

        /// <summary>
        /// With no policy a lost connection is closed, not reconnected.
        /// </summary>
        public IRetryPolicy ReconnectPolicy { get; set; }

        public ConnectionStates State { get; private set; } = ConnectionStates.Initial;

        public event Action<HubConnection> OnConnected;
        public event Action<HubConnection, string> OnError;
        public event Action<HubConnection> OnClosed;
        public event Action<HubConnection, string> OnReconnecting;
        public event Action<HubConnection> OnReconnected;

        /// <summary>
        /// Authenticates when the provider asks for it, then negotiates and connects. A failure
        /// closes the connection, raises OnError and faults the task.
        /// </summary>
        public async Task<HubConnection> ConnectAsync()
        {
            try
            {
                if (AuthenticationProvider != null && AuthenticationProvider.IsPreAuthRequired)
                {
                    State = ConnectionStates.Authenticating;
                    await AuthenticateAsync();
                }

                // This stub hands negotiation to the Microsoft client's StartAsync, which follows
                // a negotiate redirect by itself, so the state goes straight from Negotiating to
                // Connected and never becomes Redirected; BestHTTP instead sets Redirected when
                // the negotiate response points to another address.
                State = ConnectionStates.Negotiating;
                connection = Build();
                await connection.StartAsync();
            }
            catch (Exception e)
            {
                if (connection != null)
                {
                    await connection.DisposeAsync();
                    connection = null;
                }

                State = ConnectionStates.Closed;
                OnError?.Invoke(this, e.Message);
                throw;
            }

            State = ConnectionStates.Connected;
            OnConnected?.Invoke(this);
            return this;
        }

        /// <summary>
        /// Closes the connection; OnClosed is raised once it has closed.
        /// </summary>
        public async Task<HubConnection> CloseAsync()
        {
            if (connection == null)
            {
                State = ConnectionStates.Closed;
                return this;
            }

            State = ConnectionStates.CloseInitiated;
            await connection.StopAsync();
            await connection.DisposeAsync();
            connection = null;
            return this;
        }

        public void On(string methodName, Action callback)
        {
            AddHandler(methodName, Type.EmptyTypes, args => callback());
        }

        public void On<T1>(string methodName, Action<T1> callback)
        {
            AddHandler(methodName, new[] { typeof(T1) }, args => callback((T1)args[0]));
        }

        public void On<T1, T2>(string methodName, Action<T1, T2> callback)
        {
            AddHandler(methodName, new[] { typeof(T1), typeof(T2) }, args => callback((T1)args[0], (T2)args[1]));
        }

        public void On<T1, T2, T3>(string methodName, Action<T1, T2, T3> callback)
        {
            AddHandler(methodName, new[] { typeof(T1), typeof(T2), typeof(T3) }, args => callback((T1)args[0], (T2)args[1], (T3)args[2]));
        }

        /// <summary>
        /// Sends a hub method call without waiting for its result; the task ends once it is sent.
        /// </summary>
        public Task<object> SendAsync(string target, params object[] args)
        {
            return SendAsync(target, CancellationToken.None, args);
        }

        public async Task<object> SendAsync(string target, CancellationToken cancellationToken, params object[] args)
        {
            if (connection == null || State != ConnectionStates.Connected)
            {
                throw new InvalidOperationException($"Cannot send '{target}': the hub connection is {State}.");
            }

            await connection.SendCoreAsync(target, args ?? new object[0], cancellationToken);
            return null;
        }

        private void AddHandler(string methodName, Type[] types, Action<object[]> handler)
        {
            Action<ClientConnection> bind = c => c.On(methodName, types, args =>
            {
                handler(args);
                return Task.CompletedTask;
            });
            handlers.Add(bind);
            if (connection != null)
            {
                bind(connection);
            }
        }

        private Task AuthenticateAsync()
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            OnAuthenticationSuccededDelegate succeeded = provider => done.TrySetResult(true);
            OnAuthenticationFailedDelegate failed = (provider, reason) => done.TrySetException(new InvalidOperationException(reason));
            AuthenticationProvider.OnAuthenticationSucceded += succeeded;
            AuthenticationProvider.OnAuthenticationFailed += failed;
            AuthenticationProvider.StartAuthentication();
            return done.Task.ContinueWith(t =>
            {
                AuthenticationProvider.OnAuthenticationSucceded -= succeeded;
                AuthenticationProvider.OnAuthenticationFailed -= failed;
                return t;
            }, TaskScheduler.Default).Unwrap();
        }

        private ClientConnection Build()
        {
            Uri address = AuthenticationProvider != null ? AuthenticationProvider.PrepareUri(uri) : uri;
            var builder = new HubConnectionBuilder().WithUrl(address, options =>
            {
                options.HttpMessageHandlerFactory = inner => new PreparingHandler(this, inner);
                options.WebSocketConfiguration = socket =>
                {
                    HTTPRequest prepared = Prepare(ToWebSocketUri(address));
                    foreach (KeyValuePair<string, string> header in prepared.Headers)
                    {
                        socket.SetRequestHeader(header.Key, header.Value);
                    }
                };
            });
            builder.Services.AddSingleton<IHubProtocol>(protocol);
            if (ReconnectPolicy != null)
            {
                builder.WithAutomaticReconnect(new RetryPolicy(ReconnectPolicy));
            }

            ClientConnection built = builder.Build();
            built.Closed += e =>
            {
                State = ConnectionStates.Closed;
                if (e != null)
                {
                    OnError?.Invoke(this, e.Message);
                }

                OnClosed?.Invoke(this);
                return Task.CompletedTask;
            };
            built.Reconnecting += e =>
            {
                State = ConnectionStates.Reconnecting;
                OnReconnecting?.Invoke(this, e?.Message);
                return Task.CompletedTask;
            };
            built.Reconnected += id =>
            {
                State = ConnectionStates.Connected;
                OnReconnected?.Invoke(this);
                return Task.CompletedTask;
            };
            foreach (Action<ClientConnection> bind in handlers)
            {
                bind(built);
            }

            return built;
        }

        private HTTPRequest Prepare(Uri address)
        {
            var request = new HTTPRequest(address);
            AuthenticationProvider?.PrepareRequest(request);
            return request;
        }

        private static Uri ToWebSocketUri(Uri address)
        {
            var builder = new UriBuilder(address) { Scheme = address.Scheme == Uri.UriSchemeHttps ? "wss" : "ws" };
            return builder.Uri;
        }

        /// <summary>
        /// Lets the authentication provider set headers and the address of each HTTP request.
        /// </summary>
        private sealed class PreparingHandler : DelegatingHandler
        {
            private readonly HubConnection owner;

            public PreparingHandler(HubConnection owner, HttpMessageHandler inner) : base(inner)
            {
                this.owner = owner;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                HTTPRequest prepared = owner.Prepare(request.RequestUri);
                request.RequestUri = prepared.Uri;
                foreach (KeyValuePair<string, string> header in prepared.Headers)
                {
                    request.Headers.Remove(header.Key);
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                return base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>
        /// Asks the caller's policy for each reconnect delay.
        /// </summary>
        private sealed class RetryPolicy : Microsoft.AspNetCore.SignalR.Client.IRetryPolicy
        {
            private readonly IRetryPolicy policy;

            public RetryPolicy(IRetryPolicy policy)
            {
                this.policy = policy;
            }

            public TimeSpan? NextRetryDelay(Microsoft.AspNetCore.SignalR.Client.RetryContext retryContext)
            {
                return policy.GetNextRetryDelay(new RetryContext
                {
                    PreviousRetryCount = retryContext.PreviousRetryCount,
                    ElapsedTime = retryContext.ElapsedTime
                });
            }
        }
    }
}
