using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.User.Subscription.Model;

namespace Sydenor.Backend.User.Subscription.Api
{
    /// <summary>
    /// Lists the subscription products sold through one store channel.
    /// </summary>
    public class GetStoreProductsApiGatewayOperation : BaseAuthApiGatewayOperation<StoreProductSettingsData[]>
    {
        public GetStoreProductsApiGatewayOperation(SubscriptionAuthorityType authority)
            : base(HttpMethod.Get, "/subscription/products/" + AuthorityValue(authority), CancellationToken.None)
        {
        }

        /// <summary>
        /// The channel's name as the API spells it (the enum's EnumMember value).
        /// </summary>
        internal static string AuthorityValue(SubscriptionAuthorityType authority)
        {
            var member = typeof(SubscriptionAuthorityType).GetField(authority.ToString());
            var attribute = (EnumMemberAttribute)System.Attribute.GetCustomAttribute(member, typeof(EnumMemberAttribute));
            return attribute?.Value ?? authority.ToString();
        }
    }

    /// <summary>
    /// Binds a store receipt to the member's account, which grants the subscription.
    /// </summary>
    public class BindReceiptApiGatewayOperation : BaseAuthApiGatewayOperation<object>
    {
        public BindReceiptApiGatewayOperation(StoreTransactionData transaction)
            : base(HttpMethod.Post, "/subscription/receipts", CancellationToken.None)
        {
            SetStringBody(fastJSON.JSON.ToJSON(transaction), "application/json");
        }
    }

    /// <summary>
    /// Reads the member's subscription for this device.
    /// </summary>
    public class GetUserSubscriptionApiGatewayOperation : BaseAuthApiGatewayOperation<UserSubscriptionData>
    {
        public GetUserSubscriptionApiGatewayOperation(string deviceId)
            : base(HttpMethod.Get, "/subscription/me?deviceId=" + System.Uri.EscapeDataString(deviceId ?? string.Empty), CancellationToken.None)
        {
        }
    }
}
