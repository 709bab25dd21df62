/*
 * Builds the user-facing view of avatar customization by joining two sources. avatarInfoManager
 * supplies the user's own setup, owned category parts and presets, while avatarPartsManager
 * supplies the full part catalog and the gender list. Catalog entries are matched to user entries
 * by Id, and in some places by category as well, then filtered and converted into AvatarPartItem
 * or UserAvatarPartItem view objects. Edits go through a builder made from the stored setup, are
 * changed by a caller-supplied action, and are saved back. Besides the two managers, no state is
 * kept between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training.Physics;
using PeldaRia.Logging;
using NLog;
using ILogger = NLog.ILogger;

namespace Sydenor.Backend.Avatar
{
    public class UserAvatarManager : EventAggregatorSubscriber, IUserAvatarManager
    {
        private readonly IAvatarInfoManager avatarInfoManager;
        private readonly IAvatarPartsManager avatarPartsManager;

        public UserAvatarManager(IAvatarInfoManager avatarInfoManager, IAvatarPartsManager avatarPartsManager, IEventAggregator messenger) : base(messenger, true)
        {
            this.avatarInfoManager = avatarInfoManager;
            this.avatarPartsManager = avatarPartsManager;
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Returns the user's parts in a category that exist in the catalog and fit the rest of the
        /// current setup. User part ids are looked up among the catalog entries for that category;
        /// ids with no match are dropped and the user's order is kept. An empty result is logged
        /// and returned as an empty list.
        /// </summary>
        public async Task<List<AvatarPartItem>> GetUserCategoryPartsAsync(string category)
        {
            AvatarUserCategoryPartsData parts = await avatarInfoManager.GetUserAvatarCategoryPartsAsync(category);
           
            var categoryParts = parts.Parts;

            var allParts = (await avatarPartsManager.GetAllAvailablePartsAsync()).Parts;
            var allCategoryParts = allParts.Where(acp => acp.Category == category).ToArray();
            // results is a lazy query, so each Count() below runs the lookup again.
            var results = categoryParts.Select(x => allCategoryParts.FirstOrDefault(p => x == p.Id)).Where(x => x != null);

            if (results.Count() == 0)
            {
                Log.Error("No parts to list in the category " + category +"!");
                return new List<AvatarPartItem>();
            }

            int resultCount = results.Count();
            // Holds the catalog entries for every part of the current setup outside this category;
            // First throws if a setup part is missing from the catalog.
            var currentSetup = (await avatarInfoManager.GetCurrentUserAvatarSetupAsync()).Parts.Where(x => x.Category != category).Select(x => allParts.First(p => p.Category == x.Category && p.Id == x.Id)).ToArray();

            // A candidate survives only if, for each parent category in CompatibleParentParts, the
            // current part in that category is among the listed ids. For example, a candidate with
            // {frame: [f1, f2]} is kept when the setup's frame is f2 and dropped when it is f3. An
            // empty map keeps the candidate, and First throws if the setup has no part in a listed
            // category.
            results = results.Where(x =>
            {
                foreach (var compatiblesInCategory in x.CompatibleParentParts)
                {
                    var currentPart =
                        currentSetup.First(p => p.Category == compatiblesInCategory.Key);
                    if (compatiblesInCategory.Value.All(p => p != currentPart.Id)) return false;
                }
                return true;
            });

            if (results.Count() == 0)
            {
                Log.Error($"No parts to list in the category {category} due to the compatibility filtering! ({resultCount} before the filtering)");
                return new List<AvatarPartItem>();
            }

            return await ConvertFromPartDetailDataList(results);
        }

        /// <summary>
        /// Offers catalog parts in the category that match the user's gender code, carry a non-null
        /// Price and are absent from the user's compatibility-filtered category parts, so only
        /// those listed parts are removed from the offer.
        /// </summary>
        public async Task<List<AvatarPartItem>> GetUserCategoryPurchasableParts(string category)
        {
            var allParts = (await avatarPartsManager.GetAllAvailablePartsAsync()).Parts;
            var allCategoryParts = allParts.Where(acp => acp.Category == category).ToArray();

            var userCategoryParts=await GetUserCategoryPartsAsync(category);
            var userGender = await GetUserAvatarGenderAsync();

            var partsOffering = allCategoryParts.Where(p => p.Gender == userGender.Code).Where(p => p.Price != null).Where(p => !userCategoryParts.Any(ucp => ucp.Id == p.Id));

            return await ConvertFromPartDetailDataList(partsOffering);
        }

        /// <summary>
        /// Converts one part at a time, awaiting each ownership check before the next, so the
        /// output order matches the input.
        /// </summary>
        private async Task<List<AvatarPartItem>> ConvertFromPartDetailDataList(IEnumerable<PartDetailData> parts)
        {
            var result = new List<AvatarPartItem>();
            foreach (var item in parts)
            {
                var apItem = await ConvertPart(item, avatarInfoManager);
                result.Add(apItem);
            }

            return result;
        }

        public async Task<List<AvatarPresetData>> GetUserAvatarPresets()
        {
            return await avatarInfoManager.GetAvatarPresetsAsync(true);
        }

        public async Task<AvatarPresetData> GetDefaultPresetForGender(string gender)
        {
            var presets = await GetUserAvatarPresets();
            // Single throws unless exactly one preset is the default for the gender, so zero
            // defaults or two defaults both fail the call.
            return presets.Single(preset => preset.DefaultForGender && preset.Gender == gender);
        }

        public async Task<List<AvatarGenderItem>> GetAllGendersAsync()
        {
            var genders = (await avatarPartsManager.GetAllGendersAsync()).Genders;
            // The slug becomes both Code and, through ConvertGender, the Gender value.
            return genders.Select(g => new AvatarGenderItem
            {
                Id = g.Id,
                Title = g.Title,
                IconUrl = g.IconUrl,
                Gender = g.Slug.ConvertGender(),
                Code = g.Slug
            }).ToList();
        }

        /// <summary>
        /// Derives the gender from the first part of the current setup, relying on all parts
        /// sharing one gender tag. Any failure, such as an empty setup or a part missing from the
        /// catalog, is logged and falls back to the first gender in the list. A matched part whose
        /// gender code has no entry returns null instead.
        /// </summary>
        public async Task<AvatarGenderItem> GetUserAvatarGenderAsync()
        {
            var allGenders = await GetAllGendersAsync();
            try
            {
                var setup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();
                var parts = (await avatarPartsManager.GetAllAvailablePartsAsync()).Parts;
                var up = parts.First(p => p.Id == setup.Parts.First().Id); //All parts has the correct gender tag
                return allGenders.FirstOrDefault(g => g.Code == up.Gender);
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Cannot load user avatar gender");
                return allGenders.First();
            }
        }

        public async Task<UserAvatarPartItem> GetCurrentSetupPartAsync(string category)
        {
            UserAvatarSetup setup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();
            return GetPartFromAvatarSetup(category, setup);
        }

        /// <summary>
        /// Returns null when the setup has no part in the category; only Id, Color and Category are
        /// copied, so Title and Locked are left unset here.
        /// </summary>
        public UserAvatarPartItem GetPartFromAvatarSetup(string category, UserAvatarSetup setup)
        {
            var part = setup.Parts.FirstOrDefault(p => p.Category == category);
            if (part == null)
            {
                return null;
            }

            return new UserAvatarPartItem()
            {
                Id = part.Id,
                Color = part.Color,
                Category = part.Category
            };
        }


        /// <summary>
        /// Loads the current setup into a builder, lets the caller change it, then saves the built
        /// setup and returns the result of SetCurrentAvatarSetupAsync. If nothing is stored, the
        /// builder starts from an empty UserAvatarSetup.
        /// </summary>
        public async Task<UserAvatarSetup> SaveAndGetCurrentAvatarSetupAsync(System.Action<UserAvatarSetupBuilder> changeValuesFunc)
        {
            var userAvatarInfo = await GetAvatarSetupBuilderAsync();
            changeValuesFunc.Invoke(userAvatarInfo);
            return await avatarInfoManager.SetCurrentAvatarSetupAsync(userAvatarInfo.Build());
        }

        public Task<UserAvatarSetup> GetCurrentUserAvatarSetupAsync()
        {
            return avatarInfoManager.GetCurrentUserAvatarSetupAsync();
        }

        /// <summary>
        /// Returns null for the whole call, not a partial list, as soon as any setup part id is
        /// missing from the catalog.
        /// </summary>
        public async Task<List<UserAvatarPartItem>> GetCurrentUserAvatarSetupPartsAsync()
        {
            var currentSetupParts = new List<UserAvatarPartItem>();
            var currentSetup = await GetCurrentUserAvatarSetupAsync();

            var presets = await GetUserAvatarPresets();
            // The preset named by PresetId supplies each category's Locked flag; First throws if
            // that preset, or its entry for a setup category, is missing.
            var currentPresetDefinition = presets.First(p => p.Id == currentSetup.PresetId);

            var allParts = await avatarPartsManager.GetAllAvailablePartsAsync();
            foreach (var setupPart in currentSetup.Parts)
            {
                if (!allParts.Parts.Any(p => p.Id == setupPart.Id))
                {
                    return null;
                }

                currentSetupParts.Add(ConvertUserPart(
                    allParts.Parts.First(p => p.Id == setupPart.Id),
                    setupPart.Color,
                    currentPresetDefinition.Parts.First(p => p.Category == setupPart.Category).Locked));
            }

            return currentSetupParts;
        }

        /// <summary>
        /// Lists the categories of current setup parts whose catalog entry offers more than one
        /// color, matching setup parts to the catalog by id only.
        /// </summary>
        public async Task<List<string>> GetColorableCategoriesInCurrentUserSetup()
        {
            var currentSetup = await GetCurrentUserAvatarSetupAsync();
            var allParts = await avatarPartsManager.GetAllAvailablePartsAsync();
            return allParts.Parts
                .Where(part => currentSetup.Parts.Any(currentSelectedPart =>
                    currentSelectedPart.Id == part.Id && part.AvailableColors.Colors.Count > 1)).Select(part =>
                    part.Category).ToList();
        }

        public async Task<UserAvatarSetupBuilder> GetAvatarSetupBuilderAsync()
        {
            var setupModel = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();
            // A null stored setup is replaced by an empty one, so the builder always has a model.
            return new UserAvatarSetupBuilder(setupModel ?? new UserAvatarSetup());
        }

        public UserAvatarSetup GetCurrentUserAvatarSetup()
        {
            return avatarInfoManager.GetCurrentUserAvatarSetup();
        }

        /// <summary>
        /// Copies the catalog fields and awaits UserOwnsPart for Owned. Weight and aero ranks are
        /// computed through BikePhysicalModelProperties only when physical properties exist;
        /// otherwise HasPhysicalProperties keeps its default.
        /// </summary>
        private static async Task<AvatarPartItem> ConvertPart(PartDetailData item, IAvatarInfoManager avatarInfoManager)
        {
            var result = new AvatarPartItem
            {
                Id = item.Id,
                IconUrl = item.IconUrl,
                Description = item.Description,
                Title = item.Title,
                Gender = item.Gender,
                PartAssetId = item.PartAssetId,
                Category = item.Category,
                AvailableColors = item.AvailableColors,
                Price = item.Price,
                Owned = await item.UserOwnsPart(avatarInfoManager)
            };

            if (item.PhysicalProperties != null)
            {
                var bpm = new BikePhysicalModelProperties(item.PhysicalProperties);
                result.HasPhysicalProperties = true;
                result.WeightRank = bpm.WeightRank;
                result.AeroRank = bpm.AeroRank;
            }

            return result;
        }

        /// <summary>
        /// Title comes from the catalog entry, while the color comes from the user's setup and the
        /// locked flag from the preset.
        /// </summary>
        private static UserAvatarPartItem ConvertUserPart(PartDetailData item, string color, bool locked)
        {
            return new UserAvatarPartItem()
            {
                Id = item.Id,
                Category = item.Category,
                Color = color,
                Title = item.Title,
                Locked = locked
            };
        }
    }
}
