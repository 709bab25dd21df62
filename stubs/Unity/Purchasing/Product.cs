// Stand-in for Unity IAP (UnityEngine.Purchasing): products, their definitions and store metadata, and the result enums.
namespace UnityEngine.Purchasing
{
    /// <summary>How a product is sold.</summary>
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    /// <summary>Why the store could not start.</summary>
    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    /// <summary>Why a purchase did not complete.</summary>
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    /// <summary>What the app tells the store after it handled a purchase.</summary>
    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    /// <summary>A product the app asks the store for: its own id, the store's id and its type.</summary>
    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; }

        public string storeSpecificId { get; }

        public ProductType type { get; }

        public override string ToString()
        {
            return $"{id} ({storeSpecificId}, {type})";
        }
    }

    /// <summary>The store's localized description and price of a product.</summary>
    public class ProductMetadata
    {
        public ProductMetadata(decimal localizedPrice, string localizedPriceString, string localizedTitle, string localizedDescription, string isoCurrencyCode)
        {
            this.localizedPrice = localizedPrice;
            this.localizedPriceString = localizedPriceString;
            this.localizedTitle = localizedTitle;
            this.localizedDescription = localizedDescription;
            this.isoCurrencyCode = isoCurrencyCode;
        }

        public decimal localizedPrice { get; }

        public string localizedPriceString { get; }

        public string localizedTitle { get; }

        public string localizedDescription { get; }

        public string isoCurrencyCode { get; }
    }

    /// <summary>A product as the store knows it; receipt is null while the user does not own it.</summary>
    public class Product
    {
        public Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }

        public ProductMetadata metadata { get; }

        public string receipt { get; }

        public override string ToString()
        {
            return definition.ToString();
        }
    }

    /// <summary>The products the store was initialised with.</summary>
    public class ProductCollection
    {
        public ProductCollection(Product[] all)
        {
            this.all = all;
        }

        public Product[] all { get; }
    }

    /// <summary>A purchase the store reports as paid.</summary>
    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }
}
