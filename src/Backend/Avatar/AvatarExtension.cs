/*
 * Extension helpers that convert avatar setups between the backend model and the message model,
 * normalise gender values, and apply preset clothing or override colours. Other helpers check part
 * and preset ownership through the avatar info manager and read bike properties from the frame
 * part's data. The conversions copy each part into a new object, whereas ApplyForcedPreset reuses
 * the part objects themselves and OverrideColors changes them in place.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MPCommon.Messages;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Avatar
{
    public static class AvatarExtension
    {
        /// <summary>
        /// Categories that OverrideColors recolours with the skin colour.
        /// </summary>
        private static readonly string[] SkinCategories = new string[] { "body", "head" };

        /// <summary>
        /// Categories that ApplyForcedPreset replaces and OverrideColors recolours with the clothes
        /// colour.
        /// </summary>
        public static readonly string[] ClothesCategories = new string[] { "jersey", "bibs", "socks", "gloves", "helmet" };

        /// <summary>
        /// Returns null whenever there are no parts, even if a PresetId is set; otherwise each part
        /// is copied into a new AvatarPart.
        /// </summary>
        public static UserAvatarSetup ToAvatarSetup(this RiderAvatarInfo value)
        {
            if (value?.Parts == null || value.Parts.Count == 0)
            {
                return null;
            }
            return new UserAvatarSetup
            {
                PresetId = value.PresetId,
                Parts = (from p in value.Parts
                    select new AvatarPart
                    {
                        Category = p.Category,
                        Color = p.Color,
                        Id = p.Id
                    }).ToList()
            };
        }

        /// <summary>
        /// Unlike ToAvatarSetup, this never returns null: a missing or empty part list yields a new
        /// RiderAvatarInfo with no preset and no parts.
        /// </summary>
        public static RiderAvatarInfo ToAvatarInfo(this UserAvatarSetup avatarSetup)
        {
            RiderAvatarInfo riderAvatarInfo = new RiderAvatarInfo();
            if (avatarSetup?.Parts == null || avatarSetup.Parts.Count == 0)
            {
                return riderAvatarInfo;
            }
            riderAvatarInfo.PresetId = avatarSetup.PresetId;
            riderAvatarInfo.Parts = (from p in avatarSetup.Parts
                select new RiderAvatarPartInfo
                {
                    Category = p.Category,
                    Color = p.Color,
                    Id = p.Id
                }).ToList();
            return riderAvatarInfo;
        }

        /// <summary>
        /// A setup counts as empty only if it has no PresetId and no part with a non-empty Id.
        /// Example: no preset and parts with Ids "" and null gives true; one part with Id "x" gives
        /// false; any non-empty PresetId gives false.
        /// </summary>
        public static bool IsNullOrEmpty(this UserAvatarSetup setup)
        {
            if (setup == null)
            {
                return true;
            }
            if (string.IsNullOrEmpty(setup.PresetId))
            {
                if (setup.Parts != null)
                {
                    return !setup.Parts.Any((AvatarPart x) => !string.IsNullOrEmpty(x.Id));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matching is exact and case-sensitive: only "female" maps to Female, while null, "Female"
        /// and any other value map to Male.
        /// </summary>
        public static UserGender ConvertGender(this string genderId)
        {
            UserGender result;
            switch (genderId)
            {
                case "female":
                    result = UserGender.Female;
                    break;
                case "male":
                default:
                    result = UserGender.Male;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Any value other than Female, including values outside the enum, maps to "male".
        /// </summary>
        public static string ConvertGender(this UserGender genderId)
        {
            string result;
            switch (genderId)
            {
                case UserGender.Male:
                    result = "male";
                    break;
                case UserGender.Female:
                    result = "female";
                    break;
                default:
                    result = "male";
                    break;
            }
            return result;
        }

        /// <summary>
        /// For each clothes category found in the preset, the preset's first part of that category
        /// replaces all of the setup's parts in that category. Example: jersey A plus helmet B,
        /// with a preset holding only jersey C, gives helmet B then jersey C. The result is a new
        /// setup that keeps the original PresetId, and the input list is left unchanged.
        /// </summary>
        public static UserAvatarSetup ApplyForcedPreset(this UserAvatarSetup avatarSetup, AvatarPresetData preset)
        {
            if (preset == null)
            {
                return avatarSetup;
            }
            List<AvatarPart> parts = avatarSetup?.Parts?.ToList() ?? new List<AvatarPart>();
            foreach (string category in ClothesCategories)
            {
                AvatarPart avatarPart = preset.Parts.FirstOrDefault((AvatarPart x) => x.Category == category);
                if (avatarPart != null)
                {
                    parts.RemoveAll((AvatarPart x) => x.Category == category);
                    parts.Add(avatarPart);
                }
            }
            return new UserAvatarSetup
            {
                PresetId = avatarSetup?.PresetId,
                Parts = parts
            };
        }

        /// <summary>
        /// Changes the matching part objects in place and returns nothing; avatarSetup and its
        /// Parts must be non-null. A null or empty colour leaves that group of parts unchanged.
        /// </summary>
        public static void OverrideColors(this UserAvatarSetup avatarSetup, string skinColor, string clothesColor)
        {
            _ = avatarSetup.Parts.ToList();
            if (!string.IsNullOrEmpty(skinColor))
            {
                IEnumerable<AvatarPart> skinParts = from x in avatarSetup.Parts
                    where SkinCategories.Contains(x.Category)
                    select x;
                foreach (AvatarPart part in skinParts)
                {
                    part.Color = skinColor;
                }
            }
            // Returning here skips only the clothes; any skin colour has already been applied.
            if (string.IsNullOrEmpty(clothesColor))
            {
                return;
            }
            foreach (AvatarPart part in from x in avatarSetup.Parts
                     where ClothesCategories.Contains(x.Category)
                     select x)
            {
                part.Color = clothesColor;
            }
        }

        /// <summary>
        /// Fetches the ids of the parts the user owns in this part's category and looks for this
        /// part's Id; it cannot be cancelled.
        /// </summary>
        public static async Task<bool> UserOwnsPart(this PartDetailData part, IAvatarInfoManager avatarInfoManager)
        {
            return (await avatarInfoManager.GetUserAvatarCategoryPartsAsync(part.Category, default(CancellationToken))).Parts.Any((string p) => p == part.Id);
        }

        /// <summary>
        /// Ownership is decided only by a matching Id in the preset list the manager returns.
        /// </summary>
        public static async Task<bool> UserOwnsPreset(this AvatarPresetData preset, IAvatarInfoManager avatarInfoManager)
        {
            return (await avatarInfoManager.GetAvatarPresetsAsync(true, default(CancellationToken))).Any((AvatarPresetData p) => p.Id == preset.Id);
        }

        /// <summary>
        /// Only the first frame part is used. Road defaults are returned when there is no frame
        /// part, the asset manager has no data for it, or that data has no physical properties.
        /// </summary>
        public static BikePhysicalModelProperties GetBikePropertiesFromSetup(this UserAvatarSetup avatarSetup, IAssetInstanceManager assetInstanceManager)
        {
            if (avatarSetup == null)
            {
                throw new System.ArgumentNullException("avatarSetup");
            }
            if (assetInstanceManager == null)
            {
                throw new System.ArgumentNullException("assetInstanceManager");
            }
            AvatarPart avatarPart = avatarSetup.Parts?.FirstOrDefault((AvatarPart p) => p.Category == "frame");
            if (avatarPart == null)
            {
                return BikePhysicalModelProperties.DefaultRoad;
            }
            PartDetailData partData = assetInstanceManager.GetPartData("frame", avatarPart.Id);
            if (partData == null)
            {
                return BikePhysicalModelProperties.DefaultRoad;
            }
            return GetBikePropertiesFromFramePartData(partData);
        }

        private static BikePhysicalModelProperties GetBikePropertiesFromFramePartData(PartDetailData framePart)
        {
            if (framePart.PhysicalProperties == null)
            {
                return BikePhysicalModelProperties.DefaultRoad;
            }
            return new BikePhysicalModelProperties(framePart.PhysicalProperties);
        }

        /// <summary>
        /// Unlike GetBikePropertiesFromSetup, this has no fallback: the current setup must contain
        /// a frame part and its part data must exist, or it throws.
        /// </summary>
        public static string BikeType(this IUserAvatarManager userAvatarManager, IAssetInstanceManager assetInstanceManager)
        {
            string id = userAvatarManager.GetCurrentUserAvatarSetup().Parts.First((AvatarPart part) => part.Category == "frame").Id;
            return assetInstanceManager.GetPartData("frame", id).Subcategory;
        }

        /// <summary>
        /// A null setup is replaced by ApplyForcedRoadBike on the current setup. Any exception from
        /// saving the setup is swallowed, so the caller cannot tell whether the switch succeeded.
        /// </summary>
        public static async Task SwitchAvatarSetup(this IUserAvatarManager userAvatarManager, IAvatarInfoManager avatarInfoManager, IAssetInstanceManager assetInstanceManager, UserAvatarSetup avatarSetup)
        {
            UserAvatarSetup currentAvatarSetup = userAvatarManager.GetCurrentUserAvatarSetup();
            if (avatarSetup == null)
            {
                avatarSetup = assetInstanceManager.ApplyForcedRoadBike(currentAvatarSetup);
            }
            try
            {
                await avatarInfoManager.SetCurrentAvatarSetupAsync(avatarSetup, default(CancellationToken));
            }
            catch
            {
            }
        }
    }
}
