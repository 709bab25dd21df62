/*
 * Asset targets: Android and iOS each appear twice, once per texture compression format.
 */
namespace PeldaRia.Assetbundles
{
    public enum AssetPlatform
    {
        AndroidAstc,
        AndroidEtc2,
        IosAstc,
        IosPvrtc,
        MacOs,
        TvOs,
        Windows
    }
}
