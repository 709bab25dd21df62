/*
 * Raised when a purchase is requested while another one is still waiting for its store result.
 */
using System;
using Sydenor.Backend.User.Subscription.Store;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class InAppPurchaseInProgressException : InAppStoreException
    {
        public InAppPurchaseInProgressException(Exception innerException = null)
            : base("Another in app store purchase is currently in progress", innerException)
        {
        }
    }
}
