/*
 * Builds a pace rider for a live segment that replays a stored effort of type Kom, Qom or Pr. The
 * rider wears a preset avatar chosen by effort type and the real rider's gender, recolored with
 * the real rider's skin and the Strava clothes color. Each Create method rejects null inputs,
 * builds settings from the real rider, then attaches the first effort of its type from the segment
 * data. If no such effort exists, it returns null instead of a rider. The three Create methods
 * differ only in the effort type.
 */
using System.Collections.Generic;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Training.LiveSegment
{
    public static class StravaRidersFactory
    {
        /// <summary>
        /// Six preset ids, one per effort type and gender; any other gender has no entry.
        /// </summary>
        private static readonly Dictionary<(EffortType effortType, UserGender gender), string> Presets = new Dictionary<(EffortType, UserGender), string>
        {
            {(EffortType.Kom, UserGender.Male), "49"},
            {(EffortType.Kom, UserGender.Female), "50"},
            {(EffortType.Qom, UserGender.Male), "51"},
            {(EffortType.Qom, UserGender.Female), "52"},
            {(EffortType.Pr, UserGender.Male), "53"},
            {(EffortType.Pr, UserGender.Female), "54"},
        };

        /// <summary>
        /// Returns null for a pair missing from the table, and that null is then passed on to
        /// GetPresetData.
        /// </summary>
        private static string PresetId(EffortType type, UserGender gender)
        {
            if (Presets.TryGetValue((type, gender), out var presetId))
            {
                return presetId;
            }

            return null;
        }

        /// <summary>
        /// Returns the dictionary's value collection of the six ids.
        /// </summary>
        public static IEnumerable<string> GetAllPresets()
        {
            return Presets.Values;
        }

        public static StravaRider CreateKom(
            RouteRider realRider,
            TrainingLiveSegment segment,
            double spawnDistance,
            IAssetInstanceManager assetInstanceManager
        )
        {
            if (realRider == null || segment == null)
            {
                return null;
            }

            // Settings, including the avatar setup, are built before the effort lookup, so that
            // work is done even when null is returned.
            var riderSettings = CreateSettings(realRider, segment, EffortType.Kom, spawnDistance, assetInstanceManager);
            riderSettings.Effort = segment.Data.Efforts.Find(e => e.Type == EffortType.Kom);
            if (riderSettings.Effort == null)
            {
                return null;
            }
            
            return new StravaRider(riderSettings, 3, 0.5);
        }

        public static StravaRider CreateQom(
            RouteRider realRider,
            TrainingLiveSegment segment,
            double spawnDistance,
            IAssetInstanceManager assetInstanceManager
        )
        {
            if (realRider == null || segment == null)
            {
                return null;
            }

            var riderSettings = CreateSettings(realRider, segment, EffortType.Qom, spawnDistance, assetInstanceManager);
            // Same steps as CreateKom, using the first Qom effort.
            riderSettings.Effort = segment.Data.Efforts.Find(e => e.Type == EffortType.Qom);
            if (riderSettings.Effort == null)
            {
                return null;
            }
            
            return new StravaRider(riderSettings, 3, 0.5);
        }

        public static StravaRider CreatePr(
            RouteRider realRider,
            TrainingLiveSegment segment,
            double spawnDistance,
            IAssetInstanceManager assetInstanceManager
        )
        {
            if (realRider == null || segment == null)
            {
                return null;
            }

            var riderSettings = CreateSettings(realRider, segment, EffortType.Pr, spawnDistance, assetInstanceManager);
            // Same steps as CreateKom, using the first Pr effort.
            riderSettings.Effort = segment.Data.Efforts.Find(e => e.Type == EffortType.Pr);
            if (riderSettings.Effort == null)
            {
                return null;
            }
            
            return new StravaRider(riderSettings, 3, 0.5);
        }

        private static StravaRiderSettings CreateSettings(
            RouteRider realRider,
            TrainingLiveSegment segment,
            EffortType type,
            double spawnDistance,
            IAssetInstanceManager assetInstanceManager
        )
        {
            var setup = GetSetup(PresetId(type, realRider.Gender), realRider.SkinColor, Colors.Strava, assetInstanceManager);

            // The spawn point lies spawnDistance behind the real rider's lap distance, and the gap
            // itself is kept separately. For example, a lap distance of 1200 with 50 gives
            // SpawnDistance 1150 and RealRiderDistanceGap 50.
            return new StravaRiderSettings
            {
                Weight = realRider.Weight,
                BikePhysicalModelProperties = setup.GetBikePropertiesFromSetup(assetInstanceManager),
                Route = realRider.Route,
                Segment = segment,
                RealRiderDistanceGap = spawnDistance,
                SpawnDistance = realRider.LapDistance - spawnDistance,
                Gender = realRider.Gender,
                SkinColor = realRider.SkinColor,
                UserColor = Colors.Strava,
                AvatarSetup = setup
            };
        }
        
        private static UserAvatarSetup GetSetup(string presetId, Color skinColor, Color clothesColor, IAssetInstanceManager assetInstanceManager)
        {
            AvatarPresetData preset = assetInstanceManager.GetPresetData(presetId);
            // The preset is turned into a setup first, so the color override afterward replaces
            // the preset's skin and clothes colors.
            UserAvatarSetup setup = new UserAvatarSetupBuilder().WithPreset(preset).Build();
            setup.OverrideColors(skinColor.ToUnityColorString(), clothesColor.ToUnityColorString());
            
            return setup;
        }
    }
}
