/*
 * Declares how avatar part and preset data become Unity GameObjects for an AR avatar. InitAsync
 * takes part details and default parts keyed by string, a preset list and default presets keyed by
 * string. The lookup, default, gender and forced-preset members then work in terms of categories,
 * part ids, preset ids and genders. The load methods fetch prefabs for a user setup, for the
 * defaults, for a list of presets or for one part. SetupAvatarAsync applies a setup to an
 * ARAvatarSetup, and ForceUnloadAll is the single teardown call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.User;
using PeldaRia.AR;
using UnityEngine;

namespace Sydenor.Backend.AR.Avatar
{
    public interface IAssetInstanceManager
    {
        /// <summary>
        /// Each part entry maps a key to a list, while defaultPresets maps a key to one preset.
        /// </summary>
        public Task InitAsync(
            Dictionary<string, List<PartDetailData>> parts,
            Dictionary<string, List<AvatarPart>> defaultParts,
            List<AvatarPresetData> presets,
            Dictionary<string, AvatarPresetData> defaultPresets,
            CancellationToken ct = default);

        public PartDetailData GetPartData(string category, string partId);
        public AvatarPresetData GetPresetData(string presetId);
        public IReadOnlyDictionary<string, AvatarPresetData> GetAllPresetsData();

        public AvatarPart GetDefaultPart(string gender, string category);
        public AvatarPresetData GetDefaultPreset(string gender);
        public UserGender GetSetupGender(UserAvatarSetup setup);
        /// <summary>
        /// One preset id applies to any setup, while the overload below takes a nullable id for
        /// each of male and female.
        /// </summary>
        public UserAvatarSetup ApplyForcedPreset(UserAvatarSetup setup, int presetId);
        public UserAvatarSetup ApplyForcedPreset(
            UserAvatarSetup setup, int? malePresetId, int? femalePresetId);
        public UserAvatarSetup ApplyForcedRoadBike(UserAvatarSetup setup);

        public Task<bool> LoadPrefabsAsync(
            UserAvatarSetup setup,
            CancellationToken ct = default);
        public Task<bool> LoadDefaultPrefabsAsync(CancellationToken ct = default);

        public Task LoadPresetsAsync(List<string> presetIDs, CancellationToken ct = default);
        public bool IsPrefabLoaded(string category, string partId);

        public Task SetupAvatarAsync(
            ARAvatarSetup avatarSetup,
            UserAvatarSetup setup,
            CancellationToken ct = default);

        /// <summary>
        /// Unlike the other part loaders this one is synchronous, and it returns the object
        /// together with a Color as a tuple.
        /// </summary>
        public (GameObject obj, Color color) LoadDefaultPart(string gender, string category);
        public Task<GameObject> LoadPartAsync(string assetId, CancellationToken ct = default);
        /// <summary>
        /// This overload finds the part by category and part id rather than by a single asset id.
        /// </summary>
        public Task<GameObject> LoadPartAsync(string category, string partId, CancellationToken ct = default);

        public List<PartDetailData> GetCategoryParts(string gender, string category);
        public IEnumerable<string> GetCategories();

        public void ForceUnloadAll();
    }
}
