/*
 * Declares reads and writes of user avatar setups, plus catalog queries for presets, categories,
 * category parts and category types. The current user's setup can be read synchronously or
 * asynchronously, and any user's setup can be read by firebaseUid. Every write returns the
 * resulting UserAvatarSetup, so callers can take the saved setup from the result instead of
 * reading it again. ClearAsync is the single reset call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.Backend.Avatar
{
    public interface IAvatarInfoManager
    {
        public Task<UserAvatarSetup> GetCurrentUserAvatarSetupAsync(CancellationToken ct = default);
        public UserAvatarSetup GetCurrentUserAvatarSetup();
        /// <summary>
        /// The user is identified here by firebaseUid, while the current-user methods take no id.
        /// </summary>
        public UserAvatarSetup GetAnyUserAvatarSetup(string firebaseUid);
        public Task<UserAvatarSetup> GetAnyUserAvatarSetupAsync(string firebaseUid, CancellationToken ct = default);

        public Task<UserAvatarSetup> SetCurrentAvatarSetupAsync(UserAvatarSetup setup, CancellationToken ct = default);
        /// <summary>
        /// The colour is passed as a hex string together with the preset id.
        /// </summary>
        public Task<UserAvatarSetup> SetUserAvatarPresetAsync(
            string presetId,
            string colorAsHex,
            CancellationToken ct = default);
        /// <summary>
        /// When onlyAvailableToUser is left at its false default, the request is unfiltered by user
        /// availability.
        /// </summary>
        public Task<List<AvatarPresetData>> GetAvatarPresetsAsync(
            bool onlyAvailableToUser = false,
            CancellationToken ct = default);
        /// <summary>
        /// SetUserAvatarPartAsync and UpdateUserAvatarPartAsync share the same parameters, so they
        /// differ only by method name.
        /// </summary>
        public Task<UserAvatarSetup> SetUserAvatarPartAsync(
            string partId,
            string colorHex,
            CancellationToken ct = default);
        public Task<UserAvatarSetup> UpdateUserAvatarPartAsync(
            string partId,
            string colorHex,
            CancellationToken ct = default);

        public Task<IEnumerable<AvatarCategoryData>> GetAllAvatarCategoryAsync(
            CancellationToken ct = default);
        public Task<AvatarUserCategoryPartsData> GetUserAvatarCategoryPartsAsync(
            string categoryId,
            CancellationToken ct = default);
        public Task<IEnumerable<AvatarCategoryTypeData>> GetAvatarCategoryTypesAsync(
            CancellationToken ct = default);
        public Task ClearAsync();
    }
}
