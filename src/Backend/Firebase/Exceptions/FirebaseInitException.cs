/*
 * Carries a Firebase initialisation status with an optional message and inner exception, so
 * handlers can report why setup failed.
 */
using System;

namespace Sydenor.Backend.Firebase.Exceptions
{
    public class FirebaseInitException : Exception
    {
        public FirebaseInitStatus InitStatus { get; }

        public FirebaseInitException(FirebaseInitStatus status, string message = null, Exception innerException = null) : base(message, innerException)
        {
            InitStatus = status;
        }
    }
}
