/*
 * Common base for the in-app store exceptions; deriving from BackendException lets them be caught
 * together with other backend errors.
 */
using System;
using Sydenor.Backend.Http.RequestManager.ValidationHandler;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class InAppStoreException : BackendException
    {
        public InAppStoreException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
