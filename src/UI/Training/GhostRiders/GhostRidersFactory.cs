/*
 * Builds ghost riders that copy the main rider's FTP and weight and follow the given route.
 * CreateRiders takes a slice of a fixed ten-entry name and gender list. It gives each entry a
 * random cadence, skin color and rider color on its gender's preset avatar. CreateTutorialRiders
 * builds three fixed riders with set colors, cadences and tutorial preset avatars. Every rider's
 * avatar setup comes from GetSetup, and its bike properties are read back from that setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using PeldaRia.Trajectories;
using UnityEngine;

namespace Sydenor.UI.Training.GhostRiders
{
    public static class GhostRidersFactory
    {
        /// <summary>
        /// One shared generator supplies cadences and colors, so consecutive calls keep drawing
        /// from the same sequence.
        /// </summary>
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// Genders alternate through the list, so any consecutive slice of two or more entries
        /// mixes both.
        /// </summary>
        private static readonly List<(string, UserGender)> characters = new List<(string, UserGender)>
        {
            ("Will", UserGender.Male),
            ("Emma", UserGender.Female),
            ("Peter", UserGender.Male),
            ("Lauren", UserGender.Female),
            ("Tom", UserGender.Male),
            ("Mia", UserGender.Female),
            ("Frank", UserGender.Male),
            ("Emily", UserGender.Female),
            ("Henry", UserGender.Male),
            ("Olivia", UserGender.Female)
        };

        /// <summary>
        /// Preset ids by gender for the random riders. A gender missing here makes CreateRider
        /// throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<UserGender, string> Presets = new Dictionary<UserGender, string>
        {
            { UserGender.Male, "11" },
            { UserGender.Female, "12" }
        };

        /// <summary>
        /// Tutorial preset ids by name; any other name gets null, which GetSetup would pass on to
        /// GetPresetData.
        /// </summary>
        private static string TutorialPresetId(string name)
        {
            switch (name)
            {
                case "Lauren":
                    return "6";
                case "Frank":
                    return "27";
                case "David":
                    return "45";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Exposes only the two gender presets, not the tutorial ones.
        /// </summary>
        public static IEnumerable<string> GetAllPresets()
        {
            return Presets.Values;
        }

        /// <summary>
        /// Cadence comes from random.Next(70, 90), so it lies between 70 and 89. ToList runs the
        /// Select at once, so all random draws happen during this call.
        /// </summary>
        public static List<GhostRider> CreateRiders(
            double mainRiderFtp,
            double mainRiderWeight,
            Trajectory route,
            int from,
            int to,
            IAssetInstanceManager assetInstanceManager)
        {
            // from is clamped to a valid index and to - from to a count. With from 2 and to 5, the
            // entries at indices 2, 3 and 4 are used; a to at or below from yields an empty list.
            return characters
                .GetRange(
                    Mathf.Clamp(from, 0, characters.Count - 1),
                    Mathf.Clamp(to - from, 0, characters.Count - 1)
                )
                .Select(rider =>
                    CreateRider(
                        rider.Item1,
                        rider.Item2,
                        mainRiderFtp,
                        mainRiderWeight,
                        random.Next(70, 90),
                        route,
                        assetInstanceManager
                    )
                )
                .ToList();
        }

        public static List<GhostRider> CreateTutorialRiders(
            double mainRiderFtp,
            double mainRiderWeight,
            Trajectory route,
            IAssetInstanceManager assetInstanceManager)
        {
            // Each tutorial rider passes the same colors to its avatar setup and to its settings,
            // so the avatar matches the stored colors. The cadences 83, 80 and 78 are fixed rather
            // than random.
            var laurenSetup = GetSetup(TutorialPresetId("Lauren"), Colors.SkinSand, Colors.Yellow, assetInstanceManager);
            var lauren = new GhostRider(new Backend.Training.Riders.Settings.GhostRiderSettings
            {
                UserName = "Lauren",
                Gender = UserGender.Female,
                SkinColor = Colors.SkinSand,
                UserColor = Colors.Yellow,
                Ftp = mainRiderFtp,
                DefaultCadence = 83,
                Weight = mainRiderWeight,
                Route = route,
                AvatarSetup = laurenSetup,
                BikePhysicalModelProperties = laurenSetup.GetBikePropertiesFromSetup(assetInstanceManager)
            });
            var frankSetup = GetSetup(TutorialPresetId("Frank"), Colors.SkinWarmBeige, Colors.Purple, assetInstanceManager);
            var frank = new GhostRider(new Backend.Training.Riders.Settings.GhostRiderSettings
            {
                UserName = "Frank",
                Gender = UserGender.Male,
                SkinColor = Colors.SkinWarmBeige,
                UserColor = Colors.Purple,
                Ftp = mainRiderFtp,
                DefaultCadence = 80,
                Weight = mainRiderWeight,
                Route = route,
                AvatarSetup = frankSetup,
                BikePhysicalModelProperties = frankSetup.GetBikePropertiesFromSetup(assetInstanceManager)
            });
            var davidSetup = GetSetup(TutorialPresetId("David"), Colors.SkinSand, Colors.Yellow, assetInstanceManager);
            var david = new GhostRider(new Backend.Training.Riders.Settings.GhostRiderSettings
            {
                UserName = "David",
                Gender = UserGender.Male,
                SkinColor = Colors.SkinSand,
                UserColor = Colors.Yellow,
                Ftp = mainRiderFtp,
                DefaultCadence = 78,
                Weight = mainRiderWeight,
                Route = route,
                AvatarSetup = davidSetup,
                BikePhysicalModelProperties = davidSetup.GetBikePropertiesFromSetup(assetInstanceManager)
            });
            return new List<GhostRider> { lauren, frank, david };
        }

        private static GhostRider CreateRider(
            string name,
            UserGender gender,
            double mainRiderFtp,
            double mainRiderWeight,
            int cadence,
            Trajectory route,
            IAssetInstanceManager assetInstanceManager)
        {
            // Colors are drawn uniformly. Next excludes its upper bound, so each palette index is
            // reachable and none runs past the end.
            Color skinColor = Colors.SkinColors[random.Next(0, Colors.SkinColors.Length)];
            Color userColor = Colors.RiderColors[random.Next(0, Colors.RiderColors.Length)];
            // The setup is built with the same colors stored in the settings, and the bike
            // properties are derived from that finished setup.
            var setup = GetSetup(Presets[gender], skinColor, userColor, assetInstanceManager);
            return new GhostRider(new Backend.Training.Riders.Settings.GhostRiderSettings
                {
                    UserName = name,
                    Gender = gender,
                    SkinColor = skinColor,
                    UserColor = userColor,
                    Ftp = mainRiderFtp,
                    DefaultCadence = cadence,
                    Weight = mainRiderWeight,
                    Route = route,
                    AvatarSetup = setup,
                    BikePhysicalModelProperties = setup.GetBikePropertiesFromSetup(assetInstanceManager)
                }
            );
        }

        private static UserAvatarSetup GetSetup(
            string presetId,
            Color skinColor,
            Color clothesColor,
            IAssetInstanceManager manager)
        {
            // Preset data is loaded first and the setup built from it. The colors are overridden
            // afterwards, so the given skin and clothes colors replace the preset's own.
            var data = manager.GetPresetData(presetId);
            var setup = new UserAvatarSetupBuilder().WithPreset(data).Build();
            setup.OverrideColors(skinColor.ToUnityColorString(), clothesColor.ToUnityColorString());
            return setup;
        }
    }
}
