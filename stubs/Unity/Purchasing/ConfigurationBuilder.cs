// Stand-in for Unity IAP (UnityEngine.Purchasing): the configuration builder and the standard module.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    /// <summary>A store module that a configuration is built from.</summary>
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    /// <summary>The module for the platform's own store.</summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }

        public string Version => "stand-in";
    }

    /// <summary>
    /// Collects the products to ask the store for and holds the store configuration that the
    /// Configure calls give out.
    /// </summary>
    public class ConfigurationBuilder
    {
        private readonly StoreConfiguration configuration = new StoreConfiguration();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        internal List<ProductDefinition> Products { get; } = new List<ProductDefinition>();

        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products)
        {
            Products.AddRange(products);
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            return configuration is T config ? config : default;
        }
    }

    /// <summary>
    /// The configuration of the Apple and Google stores: payments allowed; no purchase is deferred and the
    /// service never disconnects, so the listeners are not called.
    /// </summary>
    internal class StoreConfiguration : IAppleConfiguration, IGooglePlayConfiguration
    {
        public bool canMakePayments => true;

        public void SetDeferredPurchaseListener(Action<Product> action)
        {
        }

        public void SetServiceDisconnectAtInitializeListener(Action action)
        {
        }
    }
}
