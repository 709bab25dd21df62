/*
 * Wraps a BestHTTP HubConnection behind ISignalRProvider. ConnectAsync tears down any existing
 * connection, builds a new one with the JSON encoder, the authentication provider and the current
 * ReconnectPolicy, and then opens it. DisconnectAsync closes the connection and drops it. The
 * library's connection events are relayed as OnConnectionStateChange, OnError and OnReconnected,
 * and State translates the library state, reporting Initial when no connection exists. Handler
 * registration and sends go straight to the current connection, so ConnectAsync must have created
 * one first.
 */
using System;
using System.Threading.Tasks;
using BestHTTP.PlatformSupport.Memory;
using BestHTTP.SignalRCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Debug = UnityEngine.Debug;

namespace Sydenor.Backend.Network.SignalR.SignalRProvider
{
    public class SignalRBestHttp : ISignalRProvider
    {
        private HubConnection signalRConnection;
        private Uri Uri { get; }

        public SignalRStateType State
        {
            get
            {
                if (signalRConnection == null)
                {
                    return SignalRStateType.Initial;
                }
                
                switch (signalRConnection.State)
                {
                    case ConnectionStates.Authenticating:
                        return SignalRStateType.Authenticating;
                    case ConnectionStates.Closed:
                        return SignalRStateType.Closed;
                    case ConnectionStates.Connected:
                        return SignalRStateType.Connected;
                    case ConnectionStates.Initial:
                        return SignalRStateType.Initial;
                    case ConnectionStates.Negotiating:
                        return SignalRStateType.Negotiating;
                    case ConnectionStates.Reconnecting:
                        return SignalRStateType.Reconnecting;
                    case ConnectionStates.Redirected:
                        return SignalRStateType.Redirected;
                    case ConnectionStates.CloseInitiated:
                        return SignalRStateType.CloseInitiated;
                    // Any library state not listed here also maps to Initial.
                    default:
                        return SignalRStateType.Initial;
                }
            }
        }

        public event Action OnConnectionStateChange;
        public event Action<string> OnError;
        public event Action OnReconnected;
        public IAuthenticationProvider AuthenticationProvider { get; }

        /// <summary>
        /// The policy is copied into the connection when it is built, so a change only takes effect
        /// on the next ConnectAsync.
        /// </summary>
        public IRetryPolicy ReconnectPolicy { get; set; }

        public SignalRBestHttp(Uri uri, IAuthenticationProvider authenticationProvider)
        {
            Uri = uri;
            AuthenticationProvider = authenticationProvider;
        }

        public async Task ConnectAsync()
        {
            try
            {
                // An existing connection is closed first, so only one HubConnection with one set
                // of event subscriptions exists at a time.
                if (signalRConnection != null)
                {
                    await DisconnectAsync();
                }

                InitConnection();

                await signalRConnection.ConnectAsync();
            }
            catch
            {
                // On any failure the connection is unsubscribed and dropped so the next
                // ConnectAsync starts fresh, and the exception is rethrown to the caller.
                CleanSignalRConnection();
                throw;
            }
        }

        public async Task DisconnectAsync()
        {
            if (signalRConnection is null)
            {
                return;
            }

            // A close already in progress is left to finish, and the connection reference is not
            // cleared in that case.
            if (signalRConnection.State == ConnectionStates.CloseInitiated)
            {
                return;
            }

            try
            {
                await signalRConnection.CloseAsync();
                // The connection is cleared once CloseAsync completes, and also on failure before
                // rethrowing, so State reads Initial afterwards.
                CleanSignalRConnection();
            }
            catch
            {
                CleanSignalRConnection();
                throw;
            }
        }

        /// <summary>
        /// Handlers are registered on the current connection only. ConnectAsync builds a new
        /// HubConnection each time, so handlers must be registered again after every ConnectAsync,
        /// and calling this before one throws.
        /// </summary>
        public void On(string methodName, Action callback)
        {
            signalRConnection.On(methodName, callback);
        }

        public void On<T1>(string methodName, Action<T1> callback)
        {
            signalRConnection.On(methodName, callback);
        }

        public void On<T1, T2>(string methodName, Action<T1, T2> callback)
        {
            signalRConnection.On(methodName, callback);
        }
        
        public void On<T1, T2, T3>(string methodName, Action<T1, T2, T3> callback)
        {
            signalRConnection.On(methodName, callback);
        }
        
        /// <summary>
        /// Sends go to the current connection; there is none before ConnectAsync or after
        /// DisconnectAsync.
        /// </summary>
        public async Task<object> SendAsync(string target, params object[] args)
        {
            return await signalRConnection.SendAsync(target, args);
        }

        public async Task<object> SendAsync(string target, System.Threading.CancellationToken cancellationToken = default, params object[] args)
        {
            return await signalRConnection.SendAsync(target, cancellationToken, args);
        }
        
        private void InitConnection()
        {
            // Hub messages are encoded by SignalRBestHttpJsonEncoder through the JSON hub
            // protocol.
            signalRConnection = new HubConnection(Uri, new JsonProtocol(new SignalRBestHttpJsonEncoder()))
            {
                AuthenticationProvider = AuthenticationProvider,
                ReconnectPolicy = ReconnectPolicy
            };
            
            // Every subscription here is undone in CleanSignalRConnection, so the two lists must
            // stay in step.
            signalRConnection.OnConnected += SignalRConnectionOnConnected;
            signalRConnection.OnError += SignalRConnectionOnError;
            signalRConnection.OnClosed += SignalRConnectionOnClosed;
            signalRConnection.OnReconnecting += SignalRConnectionOnReconnecting;
            signalRConnection.OnReconnected += SignalRConnectionOnReconnected;
        }

        private void SignalRConnectionOnClosed(HubConnection connection)
        {
            OnConnectionStateChange?.Invoke();
        }

        private void SignalRConnectionOnConnected(HubConnection connection)
        {
            OnConnectionStateChange?.Invoke();
        }

        private void SignalRConnectionOnError(HubConnection connection, string error)
        {
            OnError?.Invoke(error);
        }

        private void SignalRConnectionOnReconnecting(HubConnection connection, string reason)
        {
            OnConnectionStateChange?.Invoke();
        }

        private void SignalRConnectionOnReconnected(HubConnection connection)
        {
            // OnReconnected listeners run before the general state-change listeners.
            OnReconnected?.Invoke();
            OnConnectionStateChange?.Invoke();
        }
        
        /// <summary>
        /// Needs a non-null connection. It unsubscribes all five handlers and releases the
        /// reference, but does not close the connection itself.
        /// </summary>
        private void CleanSignalRConnection()
        {
            signalRConnection.OnConnected -= SignalRConnectionOnConnected;
            signalRConnection.OnError -= SignalRConnectionOnError;
            signalRConnection.OnClosed -= SignalRConnectionOnClosed;
            signalRConnection.OnReconnecting -= SignalRConnectionOnReconnecting;
            signalRConnection.OnReconnected -= SignalRConnectionOnReconnected;
            signalRConnection = null;
        }
    }
}
