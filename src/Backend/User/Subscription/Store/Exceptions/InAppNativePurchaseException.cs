/*
 * Carries the native store's PurchaseFailureReason for a failed purchase so callers can branch on
 * it; the reason also appears in the message.
 */
using System;
using Sydenor.Backend.User.Subscription.Store;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class InAppNativePurchaseException : InAppStoreException
    {
        public PurchaseFailureReason FailureReason { get; }
        
        public InAppNativePurchaseException(PurchaseFailureReason failReason, Exception innerException = null)
            : base($"Failed tu purchase product. Native store fail reason {failReason}", innerException)
        {
            FailureReason = failReason;
        }
    }
}
