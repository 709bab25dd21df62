/*
 * Signals that the store deferred a purchase instead of completing or failing it. The message
 * includes the product's store-specific id and definition, so product must not be null.
 */
using System;
using Sydenor.Backend.User.Subscription.Store;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class InAppDeferredPurchaseException : InAppStoreException
    {
        public InAppDeferredPurchaseException(Product product, Exception innerException = null)
            : base("On demand purchase of product was deferred." +
                   $"Product id {product.definition.storeSpecificId}. Product info {product.definition}", innerException)
        {
        }
    }
}
