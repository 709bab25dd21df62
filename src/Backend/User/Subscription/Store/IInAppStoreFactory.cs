/*
 * Creates an in-app store of one type from product definitions, and reports whether the current
 * platform is supported.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription.Store
{
    public interface IInAppStoreFactory
    {
        InAppStoreType StoreType { get; }
    
        bool IsCurrentPlatformSupported { get; }
    
        Task<IInAppStore> CreateStoreAsync(ICollection<ProductDefinition> products);
    }
}
