using System.Net.Http;
using System.Threading;
using PeldaRia.Utils;
using Sydenor.Backend.Http;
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
            : base(HttpMethod.Get, "/subscription/products/" + EnumUtils<SubscriptionAuthorityType>.GetDescriptionFromEnumValue(authority),
                CancellationToken.None)
        {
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
            : base(HttpMethod.Get, "/subscription/me?deviceId=" + HttpUtils.UrlEncode(deviceId), CancellationToken.None)
        {
        }
    }
}
