/*
 * Wraps Unity IAP initialization and purchasing behind an API that allows one purchase at a time.
 * The constructor starts UnityPurchasing.Initialize with this object as listener, and the
 * initialization callbacks report the result through the supplied action. PurchaseProduct stores a
 * single ProductPurchaseRequest and returns its task; the purchase success, failure and deferral
 * callbacks complete that task and clear the request so the next purchase can start. Purchases
 * with no matching request go to UnsolicitedProductPurchaseAction. A product is confirmed to the
 * store only after its completion action succeeds. Once disposed, the IStoreListener callbacks and
 * the deferral handler return early.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using PeldaRia.Logging;
using PeldaRia.Utils;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription.Store
{
    public sealed class InAppStore : IInAppStore, IStoreListener, IDisposable
    {
        /// <summary>
        /// Kept after initialization because CanMakePayments reads the Apple configuration from it;
        /// cleared on dispose.
        /// </summary>
        private ConfigurationBuilder config;

        private IStoreController storeController;

        private IAppleExtensions appleExtensions;
        private IGooglePlayStoreExtensions playExtensions;

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// The one outstanding purchase. Non-null means a purchase is in progress, and each
        /// purchase outcome handler sets it back to null.
        /// </summary>
        private ProductPurchaseRequest purchaseRequest;
        /// <summary>
        /// Set to null after OnInitialized or OnInitializeFailed reports, so those callbacks invoke
        /// it at most once.
        /// </summary>
        private Action<InAppStoreInitializationResult> initializationCompletedAction;

        public InAppStoreState State { get; private set; }

        public bool CanMakePayments
        {
            get
            {
                // In any state other than ReadyToUse, payments are reported as unavailable.
                if (State != InAppStoreState.ReadyToUse) return false;

                if (StoreType == InAppStoreType.AppStore)
                {
                    // On the App Store the Apple configuration's canMakePayments decides, and a
                    // missing configuration counts as false. Other store types can always pay once
                    // ready.
                    return config.Configure<IAppleConfiguration>()?.canMakePayments ?? false;
                }

                return true;
            }
        }

        public InAppStoreType StoreType { get; }

        public Func<Product, Task> UnsolicitedProductPurchaseAction { get; set; }

        /// <summary>
        /// Empty until initialization supplies a controller, and empty again after dispose.
        /// </summary>
        public IEnumerable<Product> Products => storeController?.products.all ?? Array.Empty<Product>();

        public bool PurchaseInProgress => purchaseRequest != null;

        public InAppStore(InAppStoreType storeType, ConfigurationBuilder config, Action<InAppStoreInitializationResult> initializationCompleted)
        {
            // Rejects values outside the enum. None is a defined value, so it passes and only
            // skips the store-specific setup.
            if (!EnumUtils<InAppStoreType>.IsDefined(storeType)) throw new ArgumentException("Unsupported store type", nameof(storeType));

            this.config = config ?? throw new ArgumentNullException(nameof(config));
            initializationCompletedAction = initializationCompleted ?? throw new ArgumentNullException(nameof(initializationCompleted));

            StoreType = storeType;

            if (StoreType == InAppStoreType.GooglePlay)
            {
                // Google Play's deferral and disconnect listeners must be set on the configuration
                // before Initialize runs. Apple's deferral listener is registered later, in
                // OnInitialized, from the extensions.
                config.Configure<IGooglePlayConfiguration>().SetDeferredPurchaseListener(OnPurchaseDeferred);
                config.Configure<IGooglePlayConfiguration>().SetServiceDisconnectAtInitializeListener(() =>
                {
                    // A disconnect during initialization is reported as a failed initialization
                    // with ServiceDisconnected.
                    State = InAppStoreState.InitializationFailed;
                    initializationCompletedAction?.Invoke(new InAppStoreInitializationResult(this, InAppStoreInitFailReason.ServiceDisconnected));
                });
            }

            // Initialization is asynchronous; its outcome arrives through OnInitialized or
            // OnInitializeFailed on this instance.
            UnityPurchasing.Initialize(this, config);
        }

        public Task<Product> PurchaseProduct(string productId, Func<Product, Task> completionAction)
        {
            // Both rejections come back as faulted tasks rather than thrown exceptions, so callers
            // see them when awaiting.
            if (State != InAppStoreState.ReadyToUse)
            {
                return Task.FromException<Product>(new InAppStoreWrongStateException(State));
            }

            if (PurchaseInProgress)
            {
                return Task.FromException<Product>(new InAppPurchaseInProgressException());
            }

            Log.Info("InAppStore requesting product purchase");
            // The request is stored before InitiatePurchase so that a callback for this product
            // finds it.
            purchaseRequest = new ProductPurchaseRequest(productId, completionAction);
            storeController.InitiatePurchase(productId);
            // The task completes when ProcessPurchase, OnPurchaseFailed, OnPurchaseDeferred or
            // Dispose resolves the request.
            return purchaseRequest.CompletionSource.Task;
        }

        public void Dispose()
        {
            if (State == InAppStoreState.Disposed)
            {
                return;
            }

            Log.Info("InAppStore disposed.");

            // A caller still awaiting a purchase is failed with ObjectDisposedException.
            purchaseRequest?.CompletionSource.SetException(
                new ObjectDisposedException("InAppStore is disposed during purchase"));

            // From here on, the listener callbacks and the deferral handler see Disposed and
            // return early.
            State = InAppStoreState.Disposed;

            // Unregisters the Apple deferral listener so it no longer calls into this instance.
            appleExtensions?.RegisterPurchaseDeferredListener(null);
            appleExtensions = null;
            config = null;
            storeController = null;
        }

        // IStoreListener
        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            ((IStoreListener) this).OnInitializeFailed(error, null);
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error, string message)
        {
            if (State == InAppStoreState.Disposed) return;

            Log.Info($"InAppStore Initialization failed. Fail reason {error}");
            State = InAppStoreState.InitializationFailed;
            // State is set before the action runs because InAppStoreInitializationResult reads
            // State to fill Successful. This result therefore reports not successful, whatever the
            // mapped reason.
            initializationCompletedAction?.Invoke(new InAppStoreInitializationResult(this, error switch
            {
                InitializationFailureReason.AppNotKnown => InAppStoreInitFailReason.AppNotSupported,
                InitializationFailureReason.PurchasingUnavailable => InAppStoreInitFailReason.PurchasingDisabled,
                InitializationFailureReason.NoProductsAvailable => InAppStoreInitFailReason.ProductsMisconfiguration,
                _ => InAppStoreInitFailReason.Unknown
            }));
            initializationCompletedAction = null;
        }

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            if (State == InAppStoreState.Disposed) return;

            Log.Info($"InAppStore initialized, version: {StandardPurchasingModule.Instance().Version}");

            // The controller is stored before State becomes ReadyToUse, so PurchaseProduct never
            // sees a ready store without a controller.
            storeController = controller;

            switch (StoreType)
            {
                case InAppStoreType.AppStore:
                    appleExtensions = extensions.GetExtension<IAppleExtensions>();
                    Log.Info($"Store: AppleAppStore, extension type: {appleExtensions?.GetType().Name}");
                    // App Store deferrals go through the same handler that Google Play uses.
                    appleExtensions?.RegisterPurchaseDeferredListener(OnPurchaseDeferred);
                    break;
                case InAppStoreType.GooglePlay:
                    playExtensions = extensions.GetExtension<IGooglePlayStoreExtensions>();
                    Log.Info($"Store: GooglePlay, extension type: {playExtensions?.GetType().Name}");
                    break;
                default:
                    break;
            }

            // ReadyToUse must be set before the action runs, since the result's Successful flag
            // reads it. The factory resolves its task only when Successful is true.
            State = InAppStoreState.ReadyToUse;

            initializationCompletedAction?.Invoke(new InAppStoreInitializationResult(this, InAppStoreInitFailReason.None));
            initializationCompletedAction = null;
        }

        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs purchaseEvent)
        {
            // After dispose the purchase is returned as Pending, so the store keeps it unfinished.
            if (State == InAppStoreState.Disposed) return PurchaseProcessingResult.Pending;
            
            Log.Info($"InAppStore product purchased on store. Product {purchaseEvent.purchasedProduct}");
            // A purchase matches only when a request exists and its product id equals the
            // purchased product's store-specific id.
            if (purchaseRequest?.MatchProduct(purchaseEvent.purchasedProduct) ?? false)
            {
                Log.Info("InAppStore product purchased match purchase in progress.");
                // With no completion action, the caller's task completes at once and Complete
                // tells the store to finish the transaction.
                if (purchaseRequest.CompletionAction == null)
                {
                    Log.Info("InAppStore no completionAction for pending purchase mark purchase as completed.");
                    purchaseRequest.CompletionSource.SetResult(purchaseEvent.purchasedProduct);
                    purchaseRequest = null;
                    return PurchaseProcessingResult.Complete;
                }

                // With a completion action, the purchase is left Pending for now. The continuation
                // runs on the synchronization context current when ProcessPurchase runs. If the
                // action succeeds, ConfirmPendingPurchase finishes the purchase; if it throws, the
                // caller gets InAppPurchaseCompletionException and the purchase stays pending in
                // the store.
                purchaseRequest.CompletionAction(purchaseEvent.purchasedProduct).ContinueWith(task =>
                {
                    if (task.Exception != null)
                    {
                        Log.Info("InAppStore completionAction fails - keep purchase product as pending.");
                        purchaseRequest.CompletionSource.SetException(
                            new InAppPurchaseCompletionException(purchaseEvent.purchasedProduct, task.Exception));
                        purchaseRequest = null;
                    }
                    else
                    {
                        Log.Info("InAppStore completionAction completed - confirm product purchase");
                        storeController.ConfirmPendingPurchase(purchaseEvent.purchasedProduct);
                        purchaseRequest.CompletionSource.SetResult(purchaseEvent.purchasedProduct);
                        purchaseRequest = null;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());

                return PurchaseProcessingResult.Pending;
            }

            // Purchases without a matching request are passed to UnsolicitedProductPurchaseAction
            // and are confirmed only if its task has no exception. When no handler is set, nothing
            // runs and the purchase stays pending.
            UnsolicitedProductPurchaseAction?.Invoke(purchaseEvent.purchasedProduct).ContinueWith(task =>
            {
                Log.Info("Handling unsolicited purchase - product passed to completion function");
                if (task.Exception != null)
                {
                    Log.Info("Unsolicited purchase - completion action failed - product stay in pending state");
                }
                else
                {
                    Log.Info("Unsolicited purchase - completion action completed - product purchase confirmed");
                    storeController.ConfirmPendingPurchase(purchaseEvent.purchasedProduct);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

            return PurchaseProcessingResult.Pending;
        }

        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            if (State == InAppStoreState.Disposed) return;

            // Only the requested product's failure reaches the caller; failures for other products
            // are only logged.
            if (purchaseRequest?.MatchProduct(product) ?? false)
            {
                Log.Info($"InAppStore product purchase failed. Product {product}. Reason {failureReason}");
                // Clearing the request lets the next PurchaseProduct call proceed.
                purchaseRequest.CompletionSource.SetException(new InAppNativePurchaseException(failureReason));
                purchaseRequest = null;
            }
            else
            {
                Log.Warn("Purchase failed. Missing matching purchaseRequest can not propagate result to caller");
            }
        }

        /// <summary>
        /// Called from the Google Play configuration listener and the Apple extensions. A deferral
        /// ends the caller's wait with InAppDeferredPurchaseException and clears the request. If
        /// the store later delivers the product through ProcessPurchase, it is handled as
        /// unsolicited.
        /// </summary>
        private void OnPurchaseDeferred(Product product)
        {
            if (State == InAppStoreState.Disposed) return;

            if (purchaseRequest?.MatchProduct(product) ?? false)
            {
                Log.Info($"InAppStore product purchase was deferred. Product {product}.");
                purchaseRequest.CompletionSource.SetException(new InAppDeferredPurchaseException(product));

                purchaseRequest = null;
            }
            else
            {
                Log.Warn("Purchase deferred. Missing matching purchaseRequest can not propagate result to caller");
            }
        }

        /// <summary>
        /// Ties the product id passed to PurchaseProduct to the caller's task and to an optional
        /// completion action.
        /// </summary>
        private class ProductPurchaseRequest
        {
            public ProductPurchaseRequest(string productId, Func<Product, Task> completionAction)
            {
                ProductId = productId;
                CompletionAction = completionAction;
                CompletionSource = new TaskCompletionSource<Product>();
            }

            public string ProductId { get; }

            public Func<Product, Task> CompletionAction { get; }

            public TaskCompletionSource<Product> CompletionSource { get; }

            public bool MatchProduct(Product product)
            {
                // Matches against the store-specific id using ordinal, case-sensitive string
                // equality.
                return ProductId.Equals(product.definition.storeSpecificId);
            }
        }

        /// <summary>
        /// Successful is taken from the store's State when the result is created, not from
        /// FailReason.
        /// </summary>
        public class InAppStoreInitializationResult
        {
            public InAppStoreInitializationResult(InAppStore store, InAppStoreInitFailReason failReason)
            {
                Store = store ?? throw new ArgumentNullException(nameof(store));
                FailReason = failReason;
                Successful = store.State == InAppStoreState.ReadyToUse;
            }

            public bool Successful { get; }

            public InAppStore Store { get; }

            public InAppStoreInitFailReason FailReason { get; }
        }
    }

    /// <summary>
    /// None accompanies a successful initialization; the other values name the cause of a failed
    /// one.
    /// </summary>
    public enum InAppStoreInitFailReason
    {
        None,
        PurchasingDisabled,
        AppNotSupported,
        ProductsMisconfiguration,
        ServiceDisconnected,
        Unknown
    }
}
