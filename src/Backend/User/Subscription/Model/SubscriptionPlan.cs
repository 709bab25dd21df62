/*
 * Copies the store-specific id and the localized price, price text, title, description and
 * currency code from a Unity IAP Product into read-only properties. It also keeps a reference to
 * the Product itself.
 */
using System;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription.Model
{
    public class SubscriptionPlan
    {
        public SubscriptionPlan(Product product)
        {
            if (product == null) throw new ArgumentNullException(nameof(product));
            // Metadata is checked up front because every property except Id reads from it;
            // definition is read without a check.
            if (product.metadata == null) throw new ArgumentNullException(nameof(product.metadata));

            // Id is the store-specific id, not definition.id.
            Id = product.definition.storeSpecificId;
            Price = product.metadata.localizedPrice;
            PriceString = product.metadata.localizedPriceString;
            Title = product.metadata.localizedTitle;
            Description = product.metadata.localizedDescription;
            CurrencyCode = product.metadata.isoCurrencyCode;
            InAppStoreProduct = product;
        }

        public string Id { get; }

        public decimal Price { get; }

        public string PriceString { get; }

        public string Title { get; }

        public string Description { get; }

        public string CurrencyCode { get; }

        public Product InAppStoreProduct { get; }
    }
}
