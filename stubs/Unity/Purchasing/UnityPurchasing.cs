// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid. It starts with the
// products asked for, the user owns none of them, and every purchase fails as cancelled by the user.
using System;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>Starts the store for a listener.</summary>
    public static class UnityPurchasing
    {
        /// <summary>
        /// Answers at once: OnInitialized with the products asked for (no price, no receipt), or
        /// OnInitializeFailed with NoProductsAvailable when none were asked for.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable, "No products were asked for");
                return;
            }

            var products = builder.Products
                .Select(d => new Product(d, new ProductMetadata(0m, string.Empty, string.Empty, string.Empty, string.Empty)))
                .ToArray();
            listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
        }

        /// <summary>Runs purchases for one listener.</summary>
        private class StoreController : IStoreController
        {
            private readonly IStoreListener listener;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            /// <summary>
            /// Answers on the main thread after the call returns, as the store does once its purchase
            /// sheet closes: OnPurchaseFailed with UserCancelled, or ProductUnavailable for an unknown id.
            /// </summary>
            public void InitiatePurchase(string productId)
            {
                var product = products.all.FirstOrDefault(p => p.definition.id == productId || p.definition.storeSpecificId == productId);
                UnitySynchronizationContext.Main.Post(_ => listener.OnPurchaseFailed(product ?? new Product(new ProductDefinition(productId, productId, ProductType.Subscription), null),
                    product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.UserCancelled), null);
            }

            public void ConfirmPendingPurchase(Product product)
            {
            }
        }

        /// <summary>Gives one object for the Apple and Google extensions; no purchase is deferred, so the listener is not called.</summary>
        private class ExtensionProvider : IExtensionProvider, IAppleExtensions, IGooglePlayStoreExtensions
        {
            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default;
            }

            public void RegisterPurchaseDeferredListener(Action<Product> callback)
            {
            }
        }
    }
}
