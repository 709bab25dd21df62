// Stand-in for Unity Gaming Services core (Unity.Services.Core): initialisation is local and always succeeds.
using System;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    /// <summary>Where the services' initialisation stands.</summary>
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized
    }

    /// <summary>Raised when the services cannot be initialised.</summary>
    public class ServicesInitializationException : Exception
    {
        public ServicesInitializationException(string message) : base(message)
        {
        }
    }

    /// <summary>Raised when a request to the services fails, for example when they are unreachable.</summary>
    public class RequestFailedException : Exception
    {
        public RequestFailedException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    /// <summary>Initialises the services; nothing is sent anywhere.</summary>
    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; } = ServicesInitializationState.Uninitialized;

        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}
