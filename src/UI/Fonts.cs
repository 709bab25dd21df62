/*
 * Loads TextMeshPro font assets from Resources on first request and caches them by key, so
 * repeated property reads return the cached asset. GetFont(int, FontTypeFace) picks a face from a
 * size and a typeface. The nested Temp and Workouts classes expose their own assets through the
 * same private cache method, using keys that include a subfolder. InitFallbackFonts replaces TMP's
 * global fallback list with three fonts from a fallback folder. Apart from LargeSize, which sets
 * the threshold in GetFont, the size constants are plain integers that no loading code here reads.
 */
using System.Collections.Generic;
using NLog;
using Sydenor.Utils;
using PeldaRia.Logging;
using TMPro;
using UnityEngine;

namespace Sydenor.UI
{
    public static class Fonts
    {
        /// <summary>
        /// The key is inserted into this format, so WorkSans-Bold loads from Fonts/WorkSans-Bold
        /// and a nested key like Workouts/Roboto-Bold loads from Fonts/Workouts/Roboto-Bold.
        /// </summary>
        private const string FontResourcesPathFormat = "Fonts/{0}";
        private const string WorkSansBlackKey = "WorkSans-Black";
        private const string WorkSansBoldKey = "WorkSans-Bold";
        private const string DriveMonoExtraBoldKey = "DriveMono-Extrabold";
        
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Shared by every loader in this class and its nested classes; keyed by the font key, not
        /// the full path, and a null from a failed load is stored too.
        /// </summary>
        private static readonly Dictionary<string, TMP_FontAsset> fontCache = new Dictionary<string, TMP_FontAsset>();

        public const int SuperTinySize = 9;
        public const int ExtraTinySize = 10;
        public const int TinySize = 12;
        public const int SmallSize = 14;
        public const int RegularSize = 16;
        public const int LargeSize = 19;
        public const int XLargeSize = 25;
        public const int XXLargeSize = 36;
        public const int HugeSize = 54;

        public const int ScreenTitleSize = 36;
        public const int ViewTitleSize = 25;
        public const int SplitDistanceSize = 28;
        public const int SplitRiderNameSize = 28;
        public const int CurrentPowerSize = 40;
        public const int CurrentValueSize = 18;
        public const int UserViewTitleSize = 28;
        public const int StatisticsMainValueSize = 34;
        public const int StatisticsTitleSize = 24;
        public const int AutoConnectDeviceSize = 24;

        /// <summary>
        /// Each read goes through the cache, so only the first read of each font touches Resources.
        /// </summary>
        public static TMP_FontAsset WorkSansBold => GetFont(WorkSansBoldKey);
        public static TMP_FontAsset WorkSansBlack => GetFont(WorkSansBlackKey);
        public static TMP_FontAsset DriveMonoExtraBold => GetFont(DriveMonoExtraBoldKey);

        private const string FallbackFontsPath = "Fonts/Fallback";

        private const string NotoSansJPMedium = "NotoSansJP-Medium SDF";
        private const string NotoSansKRMedium = "NotoSansKR-Medium SDF";
        private const string NotoSansSCMedium = "NotoSansSC-Medium SDF";

        /// <summary>
        /// Clears TMP_Settings.fallbackFontAssets before adding, so calling it again replaces the
        /// list rather than duplicating entries; TMP consults fallbacks in list order, here JP,
        /// then KR, then SC.
        /// </summary>
        public static void InitFallbackFonts()
        {
            var fallbackFontList = TMP_Settings.fallbackFontAssets;

            // Local function capturing fallbackFontList; a missing asset is logged as a warning
            // and skipped, so the list may end up with fewer than three fonts.
            void AddFallbackFont(string fontAssetName)
            {
                var gffFont = Resources.Load<TMP_FontAsset>($"{FallbackFontsPath}/{fontAssetName}");
                if (gffFont != null)
                {
                    fallbackFontList.Add(gffFont);
                }
                else
                {
                    Log.Warn($"Fallback font asset {fontAssetName} failed to load.");
                }
            }

            // When TMP settings provide no list, nothing is cleared or loaded and no warning is
            // logged.
            if (fallbackFontList == null)
            {
                return;
            }

            fallbackFontList.Clear();

            AddFallbackFont(NotoSansJPMedium);
            AddFallbackFont(NotoSansKRMedium);
            AddFallbackFont(NotoSansSCMedium);
        }

        /// <summary>
        /// For Proportional, sizes below LargeSize (19) use WorkSansBold and all others
        /// WorkSansBlack, e.g. RegularSize 16 gives Bold and XLargeSize 25 gives Black; Monospaced
        /// ignores the size, and any other typeface value returns null.
        /// </summary>
        public static TMP_FontAsset GetFont(int fontSize, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            switch (typeFace)
            {
                case FontTypeFace.Proportional:
                    return fontSize < LargeSize ? WorkSansBold : WorkSansBlack;
                case FontTypeFace.Monospaced:
                    return DriveMonoExtraBold;
                default:
                    return null;
            }
        }

        /// <summary>
        /// On a miss, loads once and caches the result even when Resources.Load returns null, so a
        /// missing asset is not retried and later calls return null straight from the cache.
        /// </summary>
        private static TMP_FontAsset GetFont(string fontName)
        {
            if (fontCache.ContainsKey(fontName))
            {
                return fontCache[fontName];
            }

            var font = Resources.Load<TMP_FontAsset>(string.Format(FontResourcesPathFormat, fontName));
            fontCache.Add(fontName, font);
            return font;
        }

        /// <summary>
        /// Nested classes can call the outer private GetFont(string), so these fonts share the same
        /// cache; their keys carry a Routes/ subfolder.
        /// </summary>
        public static class Temp
        {
            public const int Size16 = 16;
            public const int Size18 = 18;
            public const int Size20 = 20;
            public const int Size22 = 22;
            public const int Size24 = 24;
            public const int Size26 = 26;
            public const int Size28 = 28;
            public const int Size32 = 32;
            public const int Size40 = 40;
            public const int Size60 = 60;
            public const int Size96 = 96;

            private const string HeadingProDoubleBold600Key = "Routes/Heading-Pro-Double-Bold";
            private const string HeadingProExtraBoldItalic800Key = "Routes/Heading-Pro-Extrabold-Italic";
            private const string HeadingProDoubleRegular500Key = "Routes/Heading-Pro-Double-Regular";
            private const string HeadingProDoubleExtraBold700Key = "Routes/Heading-Pro-Double-ExtraBold";

            public static TMP_FontAsset HeadingProDoubleBold600 => GetFont(HeadingProDoubleBold600Key);
            public static TMP_FontAsset HeadingProExtraBoldItalic800 => GetFont(HeadingProExtraBoldItalic800Key);
            public static TMP_FontAsset HeadingProDoubleRegular500 => GetFont(HeadingProDoubleRegular500Key);
            public static TMP_FontAsset HeadingProDoubleExtraBold700 => GetFont(HeadingProDoubleExtraBold700Key);
        }

        public static class Workouts
        {
            public const int Size12 = 12;
            public const int Size14 = 14;
            public const int Size16 = 16;
            public const int Size18 = 18;
            public const int Size20 = 20;
            public const int Size24 = 24;
            public const int Size28 = 28;
            public const int Size32 = 32;
            public const int Size40 = 40;
            public const int Size56 = 56;
            public const int Size64 = 64;
            public const int Size80 = 80;

            private const string BarlowCondensed400Key = "Workouts/BarlowCondensed-Regular";
            private const string BarlowCondensed500Key = "Workouts/BarlowCondensed-Medium";
            private const string BarlowCondensed600Key = "Workouts/BarlowCondensed-SemiBold";
            private const string BarlowCondensed700Key = "Workouts/BarlowCondensed-Bold";

            private const string Roboto400Key = "Workouts/Roboto-Regular";
            private const string Roboto500Key = "Workouts/Roboto-Medium";
            private const string Roboto700Key = "Workouts/Roboto-Bold";
            private const string Roboto900Key = "Workouts/Roboto-Black";

            public static TMP_FontAsset BarlowCondensed400 => GetFont(BarlowCondensed400Key);
            public static TMP_FontAsset BarlowCondensed500 => GetFont(BarlowCondensed500Key);
            public static TMP_FontAsset BarlowCondensed600 => GetFont(BarlowCondensed600Key);
            public static TMP_FontAsset BarlowCondensed700 => GetFont(BarlowCondensed700Key);

            public static TMP_FontAsset Roboto400 => GetFont(Roboto400Key);
            public static TMP_FontAsset Roboto500 => GetFont(Roboto500Key);
            public static TMP_FontAsset Roboto700 => GetFont(Roboto700Key);
            public static TMP_FontAsset Roboto900 => GetFont(Roboto900Key);

            /// <summary>
            /// These load the Roboto keys, so each returns the same cached asset as Roboto400,
            /// Roboto700 and Roboto900 respectively.
            /// </summary>
            public static TMP_FontAsset FiraSansCondensed400 => GetFont(Roboto400Key);
            public static TMP_FontAsset FiraSansCondensed700 => GetFont(Roboto700Key);
            public static TMP_FontAsset FiraSansCondensed800 => GetFont(Roboto900Key);
        }
    }
}
