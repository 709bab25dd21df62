// Stand-in for the Unity engine: QualitySettings and RenderSettings, kept as values (nothing is drawn).
namespace UnityEngine
{
    /// <summary>Graphics quality settings: values callers set and read back; SetQualityLevel only records the level.</summary>
    public static class QualitySettings
    {
        private static int level = 2;

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;

        public static float shadowDistance { get; set; } = 40f;

        public static int shadowCascades { get; set; } = 2;

        public static Vector3 shadowCascade4Split { get; set; } = new Vector3(0.067f, 0.2f, 0.467f);

        public static float lodBias { get; set; } = 1f;

        public static int antiAliasing { get; set; }

        public static int vSyncCount { get; set; } = 1;

        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

        public static int masterTextureLimit { get; set; }

        public static SkinWeights skinWeights { get; set; } = SkinWeights.FourBones;

        public static int GetQualityLevel() => level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = index;
        }
    }

    /// <summary>Scene-wide rendering settings.</summary>
    public static class RenderSettings
    {
        public static Material skybox { get; set; }

        public static float ambientIntensity { get; set; } = 1f;
    }

    /// <summary>Which shadows are drawn.</summary>
    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }

    /// <summary>Shadow map resolutions.</summary>
    public enum ShadowResolution
    {
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3
    }

    /// <summary>Anisotropic texture filtering modes.</summary>
    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2
    }

    /// <summary>Bones per vertex in skinning.</summary>
    public enum SkinWeights
    {
        None = 0,
        OneBone = 1,
        TwoBones = 2,
        FourBones = 4,
        Unlimited = 255
    }
}
