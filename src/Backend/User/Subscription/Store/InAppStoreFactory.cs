/*
 * Creates initialized InAppStore instances for the current platform and keeps only the newest one
 * alive. CreateStoreAsync first tries to initialize Unity Services, then validates its input and
 * the platform, and builds a purchasing configuration with the given products. It then awaits the
 * store's initialization callback through a TaskCompletionSource. On success, the previously
 * created store is disposed and replaced.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using Unity.Services.Core;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace Sydenor.Backend.User.Subscription.Store
{
    [UsedImplicitly]
    public class InAppStoreFactory : IInAppStoreFactory
    {
        private InAppStore lastCreatedInAppStore;
        private readonly IBuildConfig buildConfig;

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Unsupported platforms give None. In simulation mode on a platform that GetStoreType does
        /// not map, this is also None, and InAppStore accepts it.
        /// </summary>
        public InAppStoreType StoreType => IsCurrentPlatformSupported ? GetStoreType(buildConfig) : InAppStoreType.None;

        public InAppStoreFactory(IBuildConfig config)
        {
            buildConfig = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Simulation mode counts as supported on any platform. Otherwise iOS and tvOS qualify, and
        /// Android qualifies only when the other Android app flag on the build config is off.
        /// </summary>
        public bool IsCurrentPlatformSupported =>
            AppConfig.SimulateInAppStore || 
            (buildConfig.IsIOs || buildConfig.IsTvOs || (buildConfig.IsAndroid && !buildConfig.IsLorvavoApp));

        public async Task<IInAppStore> CreateStoreAsync(ICollection<ProductDefinition> products)
        {
            if (UnityServices.State != ServicesInitializationState.Initialized)
            {
                try
                {
                    await UnityServices.InitializeAsync();
                }
                catch (Exception e)
                {
                    // A failure here is logged and store creation continues.
                    Log.Warn(e, "Error during UnityServices initialization. IAP Store can run in limited mode without analytics");
                }
            }

            if (products == null) throw new ArgumentNullException(nameof(products));
            if (products.Count < 0) throw new ArgumentException("Product collection can not be empty", nameof(products));
            if (!IsCurrentPlatformSupported) throw new ArgumentException("platform not supported");

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance(), Array.Empty<IPurchasingModule>());
            builder.AddProducts(products);

            // Turns the callback-based initialization into an awaitable task. A failed result
            // faults it with an InAppStoreException that carries the fail reason.
            var promise = new TaskCompletionSource<InAppStore>();
            Log.Info("InAppStore initializing");
            // The new store is reachable only through the callback, so this method's await lasts
            // until initialization reports.
            new InAppStore(StoreType, builder, result =>
            {
                if (result.Successful)
                {
                    promise.SetResult(result.Store);
                }
                else
                {
                    promise.SetException(new InAppStoreException($"Failed to initialize InAppStore = Reason {result.FailReason}"));
                }
            });

            var result = await promise.Task;
            // The old store is disposed only after the new one succeeds. If initialization fails,
            // the await throws and the previous store stays current.
            lastCreatedInAppStore?.Dispose();
            lastCreatedInAppStore = result;
            return lastCreatedInAppStore;
        }

        internal static InAppStoreType GetStoreType(IBuildConfig buildConfig) => GetStoreType(buildConfig.Platform);

        internal static InAppStoreType GetStoreType(RuntimePlatform platform)
        {
            // Example: RuntimePlatform.tvOS gives AppStore, and any platform not listed gives
            // None.
            return platform switch
            {
                RuntimePlatform.Android => InAppStoreType.GooglePlay,
                RuntimePlatform.IPhonePlayer => InAppStoreType.AppStore,
                RuntimePlatform.tvOS => InAppStoreType.AppStore,
                _ => InAppStoreType.None
            };
        }
    }
}
