/*
 * Declares the user-facing avatar operations: listing owned and purchasable parts per category,
 * genders, presets and the parts of the current setup. It also changes the setup through a
 * UserAvatarSetupBuilder. Most members are async, but GetPartFromAvatarSetup and
 * GetCurrentUserAvatarSetup are synchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using PeldaRia.AR;

namespace Sydenor.Backend.Avatar
{
    public interface IUserAvatarManager
    {
        Task<List<AvatarPartItem>> GetUserCategoryPartsAsync(string category);

        Task<List<AvatarPartItem>> GetUserCategoryPurchasableParts(string category);

        Task<List<AvatarGenderItem>> GetAllGendersAsync();

        Task<AvatarGenderItem> GetUserAvatarGenderAsync();

        Task<UserAvatarPartItem> GetCurrentSetupPartAsync(string category);

        /// <summary>
        /// This works on a setup the caller supplies instead of the current one.
        /// </summary>
        UserAvatarPartItem GetPartFromAvatarSetup(string category, UserAvatarSetup setup);

        /// <summary>
        /// The caller passes an action that edits the builder, and the method returns a
        /// UserAvatarSetup.
        /// </summary>
        Task<UserAvatarSetup> SaveAndGetCurrentAvatarSetupAsync(
            System.Action<UserAvatarSetupBuilder> changeValuesFunc);

        Task<UserAvatarSetupBuilder> GetAvatarSetupBuilderAsync();

        UserAvatarSetup GetCurrentUserAvatarSetup();

        Task<UserAvatarSetup> GetCurrentUserAvatarSetupAsync();

        Task<List<AvatarPresetData>> GetUserAvatarPresets();

        Task<AvatarPresetData> GetDefaultPresetForGender(string gender);
        Task<List<UserAvatarPartItem>> GetCurrentUserAvatarSetupPartsAsync();
        Task<List<string>> GetColorableCategoriesInCurrentUserSetup();
    }
}
