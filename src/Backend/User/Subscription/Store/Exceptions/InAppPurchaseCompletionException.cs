/*
 * Signals that the store reported the purchase as paid but the app's own completion step threw.
 * That step's exception becomes the inner exception, and the message names the product's
 * store-specific id.
 */
using System;
using Sydenor.Backend.User.Subscription.Store;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class InAppPurchaseCompletionException : InAppStoreException
    {
        public InAppPurchaseCompletionException(Product product, Exception innerException)
            : base("Purchase of product was successful in native store," +
                   "but the completions action that should unlock purchase in app content failed." +
                   $"Product id :{product.definition.storeSpecificId}. Product info : {product.definition}", innerException)
        {
        }
    }
}
