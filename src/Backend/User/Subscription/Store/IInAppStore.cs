/*
 * An in-app store over Unity Purchasing: state, payment ability, products, a purchase call with an
 * async completion callback, and a settable handler for unsolicited purchases.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription.Store
{
    public interface IInAppStore
    {
        InAppStoreState State { get; }
        
        bool PurchaseInProgress { get; }
        bool CanMakePayments { get; }
        
        InAppStoreType StoreType { get; }

        Func<Product, Task> UnsolicitedProductPurchaseAction { get; set; }

        IEnumerable<Product> Products { get; }

        Task<Product> PurchaseProduct(string productId, Func<Product, Task> purchaseCompletion);
    }
}
