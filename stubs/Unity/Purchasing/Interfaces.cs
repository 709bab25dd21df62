// Stand-in for Unity IAP (UnityEngine.Purchasing): the listener, controller, extension and configuration interfaces.
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>Receives the store's answers: initialisation and purchase results.</summary>
    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);

        void OnInitializeFailed(InitializationFailureReason error, string message);

        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);

        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    /// <summary>Starts purchases and confirms handled ones.</summary>
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(string productId);

        void ConfirmPendingPurchase(Product product);
    }

    /// <summary>Gives the store-specific extensions.</summary>
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    /// <summary>Marks a store-specific extension.</summary>
    public interface IStoreExtension
    {
    }

    /// <summary>App Store extension.</summary>
    public interface IAppleExtensions : IStoreExtension
    {
        /// <summary>Called when a purchase waits for approval (Ask to Buy); null removes it.</summary>
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    /// <summary>Google Play extension.</summary>
    public interface IGooglePlayStoreExtensions : IStoreExtension
    {
    }

    /// <summary>Marks a store-specific configuration.</summary>
    public interface IStoreConfiguration
    {
    }

    /// <summary>App Store configuration.</summary>
    public interface IAppleConfiguration : IStoreConfiguration
    {
        /// <summary>Whether the device allows in-app payments.</summary>
        bool canMakePayments { get; }
    }

    /// <summary>Google Play configuration.</summary>
    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetDeferredPurchaseListener(Action<Product> action);

        void SetServiceDisconnectAtInitializeListener(Action action);
    }
}
