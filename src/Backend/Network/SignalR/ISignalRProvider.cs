/*
 * Wraps a BestHTTP SignalR hub connection. It connects and disconnects, sends to a hub target with
 * or without a cancellation token, and registers handlers by method name with up to three typed
 * arguments. State changes, errors and reconnections are reported through events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.SignalRCore;

namespace Sydenor.Backend.Network.SignalR
{
    public interface ISignalRProvider
    {
        event Action OnConnectionStateChange;
        event Action<string> OnError;
        event Action OnReconnected;
        SignalRStateType State { get; }

        Task ConnectAsync();
        Task DisconnectAsync();
        Task<object> SendAsync(string target, params object[] args);
        Task<object> SendAsync(string target, CancellationToken cancellationToken = default, params object[] args);

        IAuthenticationProvider AuthenticationProvider { get; }
        IRetryPolicy ReconnectPolicy { get; set; }

        void On(string methodName, Action callback);
        void On<T1>(string methodName, Action<T1> callback);
        void On<T1, T2>(string methodName, Action<T1, T2> callback);
        void On<T1, T2, T3>(string methodName, Action<T1, T2, T3> callback);
    }
}
