using System.Runtime.Serialization;

namespace Sydenor.Backend.User.Subscription.Api
{
    /// <summary>
    /// A subscription product the app's store channel offers, by its store product id.
    /// </summary>
    public class StoreProductSettingsData
    {
        [DataMember(Name = "productId")]
        public string Id { get; set; }
    }

    /// <summary>
    /// A store purchase to bind to the member's account: the store's receipt with the local price.
    /// </summary>
    public class StoreTransactionData
    {
        [DataMember(Name = "authority")]
        public SubscriptionAuthorityType Authority { get; set; }

        [DataMember(Name = "receipt")]
        public string Receipt { get; set; }

        [DataMember(Name = "currency")]
        public string Currency { get; set; }

        [DataMember(Name = "price")]
        public decimal Price { get; set; }
    }
}
