/*
 * Loads the avatar system's required data and readies its asset caches. Init unloads any loaded
 * asset bundles, then fetches all parts grouped by category along with their bucket URL, all
 * presets, and one default preset per gender. It resolves the bundle URL, clears the asset cache
 * when that URL differs from the last saved one, and passes parts and presets to the asset
 * instance manager. It finishes by starting background prefab and preset loads for the current
 * user. Any exception is logged and returned as false instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Training.GhostRiders;
using Sydenor.UI.Training.LiveSegment;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.Avatar
{
    public class BasicUserAvatarInitializer : IUserAvatarInitializer, IUserMandatoryDataLoader
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IAvatarPartsManager avatarPartsManager;
        private readonly IAvatarInfoManager avatarInfoManager;
        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly IAvatarAssetManager avatarAssetManager;
        private readonly AppSettingsManager appSettingsManager;
        private readonly ICancellationTokenProvider cancellationTokenProvider;

        public string AssetBundleUrl { get; private set; }
        /// <summary>
        /// Only MandatoryDataInit sets this flag, so calling Init directly leaves it untouched.
        /// </summary>
        public bool MandatoryDataReady { get; private set; }

        public BasicUserAvatarInitializer(IAvatarPartsManager avatarPartsManager,
            IAssetInstanceManager assetInstanceManager, IAvatarInfoManager avatarInfoManager, 
            IAvatarAssetManager avatarAssetManager, AppSettingsManager appSettingsManager, ICancellationTokenProvider cancellationTokenProvider)
        {
            this.avatarPartsManager = avatarPartsManager;
            this.assetInstanceManager = assetInstanceManager;
            this.avatarInfoManager = avatarInfoManager;
            this.avatarAssetManager = avatarAssetManager;
            this.appSettingsManager = appSettingsManager;
            this.cancellationTokenProvider = cancellationTokenProvider;
        }

        /// <summary>
        /// Once a load succeeds, later calls return true at once. A failed load leaves the flag
        /// false, so the next call runs the full Init again.
        /// </summary>
        public async Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            if (MandatoryDataReady) return true;
            MandatoryDataReady = await Init(ct);
            return MandatoryDataReady;
        }

        public async Task<bool> Init(CancellationToken ct)
        {
            Log.Debug("Avatar: Loading mandatory data - started");
            try
            {
                // Passing true to UnloadAllAssetBundles also destroys objects loaded from those
                // bundles, so nothing from an earlier load survives the reload.
                TryUnloadAllAssetBundles();
                var (allParts, assetUrl) = await InitAllParts(ct);
               var allPresets = await InitAllPresets(ct);
               var (defaultParts, defaultPresets) = await InitDefaultParts(ct);
                // The URL is set only after every fetch succeeds, so a failed fetch leaves
                // AssetBundleUrl at its earlier value.
                SetAssetBundleUrl(assetUrl);

                avatarAssetManager.Init(AssetBundleUrl);
                // This must run after SetAssetBundleUrl, because the comparison and the saved
                // value both read AssetBundleUrl.
                await TryClearCacheForNewUrlAsync();

                await assetInstanceManager.InitAsync(allParts, defaultParts, allPresets,
	                defaultPresets, ct);

                var userSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync(ct);
                // The loads started here are not awaited, so Init returns before they finish. They
                // run under the user-operation token, not ct.
                LoadBasicAssets(userSetup);

                Log.Debug("Avatar: Loading mandatory data - finished");
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Avatar: Loading mandatory data - error: " + e.Message);
                return false;
            }
        }

        private void TryUnloadAllAssetBundles()
		{
			if (AssetBundle.GetAllLoadedAssetBundles().Any())
			{
                Log.Warn("Unloading all asset bundles");
				AssetBundle.UnloadAllAssetBundles(true);
			}
		}

        private void SetAssetBundleUrl(string assetUrl)
        {
            // A forced URL takes precedence and skips the rewrite below.
            if (!string.IsNullOrEmpty(AppConfig.ForcedAssetBundlesUrl))
            {
                Log.Warn("Using forced AppConfig URL: {Url}", AppConfig.ForcedAssetBundlesUrl);
                AssetBundleUrl = AppConfig.ForcedAssetBundlesUrl;
            }
            else
            {
	            // Replace changes every occurrence, so "bucket/ExportedAssetbundles/x" becomes
	            // "bucket/ExportedAssetbundles2021/x". A null assetUrl throws here, and Init
	            // catches it.
	            AssetBundleUrl = assetUrl.Replace("ExportedAssetbundles", "ExportedAssetbundles2021");
            }
        }

        private async Task TryClearCacheForNewUrlAsync()
        {
            var lastAssetBundleUrl = appSettingsManager.Load().LastAssetBundleUrl;
            // On the first run the saved value is typically null, which never equals a non-null
            // URL, so the cache is cleared.
            if (string.Equals(lastAssetBundleUrl, AssetBundleUrl))
                return;

            Log.Info("Asset URL changed, clearing the cache");
            await avatarAssetManager.ClearAsync();

            // The URL is saved only after ClearAsync completes. If clearing throws, the old URL
            // stays recorded and the next Init clears again.
            appSettingsManager.Save( s => s.LastAssetBundleUrl = AssetBundleUrl);
        }

        private void LoadBasicAssets(UserAvatarSetup userSetup)
        {
            var token = cancellationTokenProvider.GetUserOperationToken();

            assetInstanceManager.LoadPrefabsAsync(userSetup, token).AsyncCall();
            assetInstanceManager.LoadDefaultPrefabsAsync(token).AsyncCall();
            assetInstanceManager.LoadPresetsAsync(GetSpecialPresetsForPreload(), token).AsyncCall();
        }

        private async Task<(Dictionary<string, List<PartDetailData>> parts, string assetUrl)> InitAllParts(
            CancellationToken ct)
        {
            var res = await avatarPartsManager.GetAllAvailablePartsAsync(ct);
            // Parts are grouped by Category, so two parts with category "hair" end up in one list
            // under the key "hair", keeping their original order.
            var parts = res.Parts
                .GroupBy(p => p.Category)
                .ToDictionary(g => g.Key, g => g.ToList());
            var assetUrl = res.BucketUrl;
            return (parts, assetUrl);
        }

        private async Task<(Dictionary<string, List<AvatarPart>> parts, Dictionary<string, AvatarPresetData> presets)>
            InitDefaultParts(CancellationToken ct)
        {
            var allGenders = await avatarPartsManager.GetAllGendersAsync(ct);
            var allPresets = await avatarInfoManager.GetAvatarPresetsAsync(false, ct);
            
            var parts = new Dictionary<string, List<AvatarPart>>();
            var presets = new Dictionary<string, AvatarPresetData>();
           
            foreach (var genderData in allGenders.Genders)
            {
                var gender = genderData.Slug;
                // The first preset flagged DefaultForGender whose Gender matches the slug is used.
                // If two genders share a slug, the later one overwrites the earlier one in both
                // dictionaries.
                var preset = allPresets.FirstOrDefault(preset => preset.DefaultForGender && preset.Gender == gender);
                
                if (preset == null)
                {
	                // A single missing default makes the whole Init return false.
	                throw new Exception("Missing default preset for gender " + genderData.Title);
                }

                parts[gender] = preset.Parts;
                presets[gender] = preset;
            }

            return (parts, presets);
        }

        private async Task<List<AvatarPresetData>> InitAllPresets(CancellationToken ct)
        {
            return await avatarInfoManager.GetAvatarPresetsAsync(false, ct);
        }

        private List<string> GetSpecialPresetsForPreload()
        {
            // Union removes duplicate preset names across the three sources and keeps them in
            // first-seen order.
            return StravaRidersFactory.GetAllPresets()
                .Union(GhostRidersFactory.GetAllPresets())
                .Union(VirtualRider.GetAllPresets())
                .ToList();
        }
    }
}
