using UnityEngine;

namespace PeldaRia.Assetbundles
{
    /// <summary>
    /// Which build of the asset bundles this device loads, and the folder name of that build.
    /// Mobile builds differ by texture compression: ASTC where the GPU reads it, else ETC2
    /// (Android) or PVRTC (iOS).
    /// </summary>
    public static class AssetPlatformHelper
    {
        public static AssetPlatform GetAssetPlatform()
        {
            var astc = SystemInfo.SupportsTextureFormat(TextureFormat.ASTC_4x4);
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return astc ? AssetPlatform.AndroidAstc : AssetPlatform.AndroidEtc2;
                case RuntimePlatform.IPhonePlayer:
                    return astc ? AssetPlatform.IosAstc : AssetPlatform.IosPvrtc;
                case RuntimePlatform.tvOS:
                    return AssetPlatform.TvOs;
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return AssetPlatform.MacOs;
                default:
                    return AssetPlatform.Windows;
            }
        }

        /// <summary>
        /// The folder of the platform's bundles, e.g. "android_astc" or "windows".
        /// </summary>
        public static string GetString(AssetPlatform platform)
        {
            switch (platform)
            {
                case AssetPlatform.AndroidAstc: return "android_astc";
                case AssetPlatform.AndroidEtc2: return "android_etc2";
                case AssetPlatform.IosAstc: return "ios_astc";
                case AssetPlatform.IosPvrtc: return "ios_pvrtc";
                case AssetPlatform.MacOs: return "macos";
                case AssetPlatform.TvOs: return "tvos";
                default: return "windows";
            }
        }
    }
}
