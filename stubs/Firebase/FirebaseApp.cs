// Stand-in for the Firebase core SDK (namespace Firebase): the app object made from its options,
// the dependency check, and the SDK's exception types.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    /// <summary>
    /// The settings an app is created with.
    /// </summary>
    public sealed class AppOptions
    {
        public string ApiKey { get; set; }
        public string AppId { get; set; }
        public string ProjectId { get; set; }
        public string StorageBucket { get; set; }
    }

    /// <summary>
    /// Whether the SDK's platform dependencies are present.
    /// </summary>
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    /// <summary>
    /// One configured Firebase app; the services are got for an app.
    /// </summary>
    public sealed class FirebaseApp
    {
        private FirebaseApp()
        {
        }

        public static FirebaseApp Create(AppOptions options)
        {
            return new FirebaseApp();
        }

        /// <summary>
        /// Nothing native is needed here, so the dependencies are always available.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }

    /// <summary>
    /// An error from a Firebase service, with the service's error code.
    /// </summary>
    public class FirebaseException : Exception
    {
        public FirebaseException(int errorCode) : this(errorCode, $"Firebase error {errorCode}")
        {
        }

        public FirebaseException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    /// <summary>
    /// Thrown when an app cannot be created.
    /// </summary>
    public class InitializationException : Exception
    {
        public InitializationException(string message) : base(message)
        {
        }
    }
}
