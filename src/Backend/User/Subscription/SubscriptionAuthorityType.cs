using System.Runtime.Serialization;

namespace Sydenor.Backend.User.Subscription
{
    /// <summary>
    /// EnumMember values are the serialized strings; GooglePay serializes as "play_store" and
    /// Sydenor as "web".
    /// </summary>
    public enum SubscriptionAuthorityType
    {
        [EnumMember(Value = "None")]
        None,
        
        [EnumMember(Value = "app_store")]
        AppStore,
        
        [EnumMember(Value = "play_store")]
        GooglePay,
        
        [EnumMember(Value = "web")]
        Sydenor
    }
}
