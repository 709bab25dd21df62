/*
 * Raised when a purchase is attempted while the store is not ready to use; the message includes
 * the current state.
 */
using System;
using Sydenor.Backend.User.Subscription.Store;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class InAppStoreWrongStateException : InAppStoreException
    {
        public InAppStoreWrongStateException(InAppStoreState state, Exception innerException = null)
            : base($"Purchase can not be processed. The in app store is in wrong state {state}", innerException)
        {
        }
    }
}
