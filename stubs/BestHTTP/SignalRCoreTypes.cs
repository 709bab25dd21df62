// Stand-in for BestHTTP.SignalRCore's small types: connection states, the authentication
// provider and retry policy interfaces, and the encoder interface a JSON protocol uses.
using System;
using BestHTTP.PlatformSupport.Memory;

namespace BestHTTP.SignalRCore
{
    /// <summary>
    /// The states a hub connection goes through.
    /// </summary>
    public enum ConnectionStates
    {
        Initial,
        Authenticating,
        Negotiating,
        Redirected,
        Reconnecting,
        Connected,
        CloseInitiated,
        Closed
    }

    public delegate void OnAuthenticationSuccededDelegate(IAuthenticationProvider provider);

    public delegate void OnAuthenticationFailedDelegate(IAuthenticationProvider provider, string reason);

    /// <summary>
    /// Authenticates a hub connection: run once before connecting when IsPreAuthRequired, then
    /// asked to prepare every request and address the connection uses.
    /// </summary>
    public interface IAuthenticationProvider
    {
        bool IsPreAuthRequired { get; }

        event OnAuthenticationSuccededDelegate OnAuthenticationSucceded;

        event OnAuthenticationFailedDelegate OnAuthenticationFailed;

        void StartAuthentication();

        void PrepareRequest(HTTPRequest request);

        Uri PrepareUri(Uri uri);

        void Cancel();
    }

    /// <summary>
    /// What a retry policy is told about the reconnect in progress.
    /// </summary>
    public sealed class RetryContext
    {
        /// <summary>
        /// How many reconnect attempts have failed so far.
        /// </summary>
        public long PreviousRetryCount { get; set; }

        /// <summary>
        /// Time spent reconnecting so far.
        /// </summary>
        public TimeSpan ElapsedTime { get; set; }
    }

    /// <summary>
    /// Decides how long to wait before the next reconnect attempt; null stops reconnecting.
    /// </summary>
    public interface IRetryPolicy
    {
        TimeSpan? GetNextRetryDelay(RetryContext context);
    }

    /// <summary>
    /// Turns messages into bytes and back for the JSON hub protocol.
    /// </summary>
    public interface IEncoder
    {
        BufferSegment Encode<T>(T value);

        T DecodeAs<T>(BufferSegment buffer);

        object ConvertTo(Type toType, object obj);
    }
}
