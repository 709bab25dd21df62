/*
 * Exception type for backend failures, with the standard empty, message-only and
 * message-with-inner-exception constructors.
 */
using System;

namespace Sydenor.Backend
{
    public class BackendException : Exception
    {
        public BackendException()
        {
        }

        public BackendException(String message)
            : base(message)
        {
        }

        public BackendException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
