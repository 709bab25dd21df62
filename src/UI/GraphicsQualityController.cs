/*
 * Drives Unity's QualitySettings and screen resolution from one of three modes: a legacy preset
 * path, a newer path chosen by a feature flag read in Awake, and a debug path built from
 * per-setting indices exposed as properties. Awake resolves its services through IoC, picks the
 * mode, resets the debug indices, loads the saved quality level and records logging metadata, then
 * subscribes to GraphicsQualityChangedMessage. That message replaces the level, leaves debug mode
 * and reapplies. ApplyQuality is the single dispatch point. The first debug application snapshots
 * five quality values, and every later legacy or new application puts them back while quality
 * level 2 is active before switching to the chosen level.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.UI.Menu.Settings;
using PeldaRia.Configurations;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

namespace Sydenor.UI
{
    /// <summary>
    /// Handle is implemented explicitly, so it is reachable only through the IHandle interface that
    /// the event aggregator uses, not as a public member of the component.
    /// </summary>
    public class GraphicsQualityController : MonoBehaviourWithLog, IHandle<GraphicsQualityChangedMessage>
    {
        /// <summary>
        /// Selects which Apply method ApplyQuality runs; LegacyQuality and NewQuality come from the
        /// feature flag, while DebugQuality is entered only through SetDebugQuality or
        /// ToggleDebugQuality.
        /// </summary>
        public enum QualityModeEnum
        {
            LegacyQuality,
            NewQuality,
            DebugQuality
        }


        public QualityModeEnum QualityMode => qualityMode;
        public bool NewQualityFeatureFlag => newQualityFeatureFlag;
        public int QualityLevel => qualityLevel;

        /// <summary>
        /// Passed as the full-screen argument of each Screen.SetResolution call, so changing it
        /// reapplies the current mode; assigning the value it already holds does nothing.
        /// </summary>
        public bool FullScreen
        {
            get => fullScreen;
            set
            {
                if (value != fullScreen)
                {
                    fullScreen = value;
                    ApplyQuality();
                }
            }
        }

        /// <summary>
        /// Like the other debug setters, this stores the value in any mode but reapplies only while
        /// debug mode is active; outside it the value waits until debug mode is next entered.
        /// </summary>
        public bool DebugForceLargeResolutionEnabled
        {
            get => debugForceLargeResolutionEnabled;
            set
            {
                if (value != debugForceLargeResolutionEnabled)
                {
                    debugForceLargeResolutionEnabled = value;
                    if (qualityMode == QualityModeEnum.DebugQuality)
                    {
                        ApplyQuality();
                    }
                }
            }
        }

        public string[] DebugResolutionItems => debugResolutionItems;
        /// <summary>
        /// Used as an index into debugResolutionValues when applied, so it is expected to stay
        /// between 0 and 3.
        /// </summary>
        public int DebugResolutionIndex
        {
            get => debugResolutionIndex;
            set
            {
                if (value != debugResolutionIndex)
                {
                    debugResolutionIndex = value;
                    if (qualityMode == QualityModeEnum.DebugQuality)
                    {
                        ApplyQuality();
                    }
                }
            }
        }

        /// <summary>
        /// Written only by ApplyDebugResolution, together with the reason text returned by the
        /// resolution lookup, so both stay unchanged by the legacy and new paths.
        /// </summary>
        public Vector2Int LastResolutionAttempt { get; private set; }
        public string LastResolutionAttemptReason { get; private set; }
        public string[] DebugTextureQualityItems => debugTextureQualityItems;

        /// <summary>
        /// Written straight into QualitySettings.masterTextureLimit, so index 0, 1 and 2 match the
        /// Full, Half and Quarter labels.
        /// </summary>
        public int DebugTextureQualityIndex
        {
            get => debugTextureQualityIndex;
            set
            {
                if (value != debugTextureQualityIndex)
                {
                    debugTextureQualityIndex = value;
                    if (qualityMode == QualityModeEnum.DebugQuality)
                    {
                        ApplyQuality();
                    }
                }
            }
        }

        public string[] DebugShadowsQualityItems => debugShadowsQualityItems;

        /// <summary>
        /// Expected to stay between 0 and 6; any other value makes ApplyDebugShadowsQuality throw
        /// once applied in debug mode.
        /// </summary>
        public int DebugShadowsQualityIndex
        {
            get => debugShadowsQualityIndex;
            set
            {
                if (value != debugShadowsQualityIndex)
                {
                    debugShadowsQualityIndex = value;
                    if (qualityMode == QualityModeEnum.DebugQuality)
                    {
                        ApplyQuality();
                    }
                }
            }
        }

        public string[] DebugLodBiasItems => debugLodBiasItems;

        /// <summary>
        /// Index into debugLodBiasValues, expected to stay between 0 and 8.
        /// </summary>
        public int DebugLodBiasIndex
        {
            get => debugLodBiasIndex;
            set
            {
                if (value != debugLodBiasIndex)
                {
                    debugLodBiasIndex = value;
                    if (qualityMode == QualityModeEnum.DebugQuality)
                    {
                        ApplyQuality();
                    }
                }
            }
        }

        public string[] DebugAntialiasingItems => debugAntialiasingItems;

        /// <summary>
        /// Index into debugAntialiasingValues, so 0 to 3 select 0, 2, 4 or 8 samples.
        /// </summary>
        public int DebugAntialiasingIndex
        {
            get => debugAntialiasingIndex;
            set
            {
                if (value != debugAntialiasingIndex)
                {
                    debugAntialiasingIndex = value;
                    if (qualityMode == QualityModeEnum.DebugQuality)
                    {
                        ApplyQuality();
                    }
                }
            }
        }

        /// <summary>
        /// Applied as a vSyncCount of 1 when true and 0 when false.
        /// </summary>
        public bool DebugIsVsyncEnabled
        {
            get => debugIsVsyncEnabled;
            set
            {
                if (value != debugIsVsyncEnabled)
                {
                    debugIsVsyncEnabled = value;
                    if (qualityMode == QualityModeEnum.DebugQuality)
                    {
                        ApplyQuality();
                    }
                }
            }
        }

        public bool DebugIsAnisotropicEnabled
        {
            get => debugIsAnisotropicEnabled;
            set
            {
                if (value != debugIsAnisotropicEnabled)
                {
                    debugIsAnisotropicEnabled = value;
                    if (qualityMode == QualityModeEnum.DebugQuality)
                    {
                        ApplyQuality();
                    }
                }
            }
        }
        
        /// <summary>
        /// Also passed directly to QualitySettings.SetQualityLevel, so these numbers double as
        /// Unity quality level indices.
        /// </summary>
        private int qualityLevel = GraphicsQuality.NormalLevel; // Low => 0, Normal => 1, High => 2

        /// <summary>
        /// Holds its default, LegacyQuality, until Awake sets it from the feature flag.
        /// </summary>
        private QualityModeEnum qualityMode;
        private bool newQualityFeatureFlag;
        private bool fullScreen;

        private bool debugForceLargeResolutionEnabled = true;
        /// <summary>
        /// Labels and values here and in the LOD bias and antialiasing pairs below are parallel
        /// arrays: a shared index selects the label shown and the value applied, so both must keep
        /// the same length and order.
        /// </summary>
        private readonly string[] debugResolutionItems = new[] { "1024", "1440", "1920", "2560" };
        private readonly int[] debugResolutionValues = new[] { 1024, 1440, 1920, 2560 };
        private int debugResolutionIndex;
        private readonly string[] debugTextureQualityItems = new[] { "Full", "Half", "Quarter" };
        private int debugTextureQualityIndex;
        private readonly string[] debugShadowsQualityItems = new[] { "Tier 0", "Tier 1", "Tier 2", "Tier 3", "Tier 4", "Tier 5", "Tier 6" };
        private int debugShadowsQualityIndex;
        private readonly string[] debugLodBiasItems = new[] { "0.25", "0.375", "0.5", "0.75", "1", "1.5", "2", "3", "4" };
        private readonly float[] debugLodBiasValues = new[] { 0.25f , 0.375f, 0.5f, 0.75f, 1, 1.5f, 2, 3, 4f};
        private int debugLodBiasIndex;
        private readonly string[] debugAntialiasingItems = new[] { "Off", "2x", "4x", "8x" };
        private readonly int[] debugAntialiasingValues = new[] { 0, 2, 4, 8 };
        private int debugAntialiasingIndex;
        private bool debugIsVsyncEnabled;
        private bool debugIsAnisotropicEnabled;

        /// <summary>
        /// Set once by SaveOriginalValues on the first debug application and never cleared, so the
        /// snapshot is taken only once per component.
        /// </summary>
        private bool originalValuesSaved;
        private int originalTextureQualityValue;
        private float originalLodBiasValue;
        private int originalAntialiasingValue;
        private int originalVsyncValue;
        private AnisotropicFiltering originalAnisotropicValue;
        
        /// <summary>
        /// Resolved from IoC in Awake; members that use them assume Awake has already run.
        /// </summary>
        private IBuildConfig buildConfig;
        private IEventAggregator messenger;
        private AppSettingsManager appSettingsManager;
        private ILoggingManager loggingManager;
        private FeatureManager featureManager;
        
        
        /// <summary>
        /// Order matters: the flag must be read before the mode is chosen, and
        /// ResetDebugSettingsToDefault runs while the mode is not debug, so it only sets indices
        /// without applying. Awake itself never calls ApplyQuality.
        /// </summary>
        private void Awake()
        {
            buildConfig = IoC.Get<IBuildConfig>();
            messenger = IoC.Get<IEventAggregator>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
            loggingManager = IoC.Get<ILoggingManager>();
            featureManager = IoC.Get<FeatureManager>();
            
            newQualityFeatureFlag = featureManager.HasFlag(FeatureFlag.ExperimentalQualityLevels);
            qualityMode = newQualityFeatureFlag ? QualityModeEnum.NewQuality : QualityModeEnum.LegacyQuality;
            
            ResetDebugSettingsToDefault();
            InitialQualityLevelCheck();

            // Subscribing last means no message is handled before the level has been loaded from
            // settings.
            messenger.SubscribeBeginOnUIThread(this);
        }

        /// <summary>
        /// Unsubscribing keeps the aggregator from delivering messages to a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            messenger.Unsubscribe(this);
        }
        
        /// <summary>
        /// The D hotkey toggles debug mode only in debug, editor or dev builds; other builds ignore
        /// it.
        /// </summary>
        private void Update()
        {
            if (buildConfig.IsDebug || buildConfig.IsEditor || SystemConfig.IsDev)
            {
                if (Input.GetKeyDown(KeyCode.D))
                {
                    ToggleDebugQuality();
                }
            }
        }
        
        /// <summary>
        /// A quality change from the menu always ends debug mode, because the mode is recomputed
        /// from the flag captured in Awake. The new level is not written to settings here; metadata
        /// is updated before the settings are applied.
        /// </summary>
        void IHandle<GraphicsQualityChangedMessage>.Handle(GraphicsQualityChangedMessage message)
        {
            qualityLevel = message.GraphicsQuality;
            qualityMode = newQualityFeatureFlag ? QualityModeEnum.NewQuality : QualityModeEnum.LegacyQuality;
            
            SaveMetadata();
            
            ApplyQuality();
        }
        
        /// <summary>
        /// A stored value of -1 means no level has been chosen yet: it becomes NormalLevel and is
        /// saved back, so the next load returns 1 and the metadata reads normal. The level is only
        /// loaded here, not applied.
        /// </summary>
        public void InitialQualityLevelCheck()
        {
            qualityLevel = appSettingsManager.Load().GraphicsQuality;
            if (qualityLevel == -1)
            {
                qualityLevel = GraphicsQuality.NormalLevel;
                appSettingsManager.Save(s => s.GraphicsQuality = qualityLevel);
            }

            SaveMetadata();
        }

        /// <summary>
        /// A level outside the three known constants sets no GraphicQuality entry, while
        /// PreferredQuality is still written on every call from a fresh settings load.
        /// </summary>
        private void SaveMetadata()
        {
            switch (qualityLevel)
            {
                case GraphicsQuality.LowLevel:
                    loggingManager.SetUserMetadata("GraphicQuality", "low");
                    break;
                case GraphicsQuality.NormalLevel:
                    loggingManager.SetUserMetadata("GraphicQuality", "normal");
                    break;
                case GraphicsQuality.HighLevel:
                    loggingManager.SetUserMetadata("GraphicQuality", "high");
                    break;
            }
            loggingManager.SetUserMetadata("PreferredQuality", appSettingsManager.Load().VideoQuality.ToString());
        }

        /// <summary>
        /// Applies only when the mode actually changes. Leaving debug mode returns to the mode
        /// chosen by the flag captured in Awake, not to whatever mode was active before debug mode
        /// was entered.
        /// </summary>
        public void SetDebugQuality(bool debugQuality)
        {
            if (debugQuality)
            {
                if (qualityMode != QualityModeEnum.DebugQuality)
                {
                    qualityMode = QualityModeEnum.DebugQuality;
                    ApplyQuality();
                }
            }
            else
            {
                if (qualityMode == QualityModeEnum.DebugQuality)
                {
                    qualityMode = newQualityFeatureFlag ? QualityModeEnum.NewQuality : QualityModeEnum.LegacyQuality;
                    ApplyQuality();
                }
            }
        }

        public void ToggleDebugQuality()
        {
            if (qualityMode == QualityModeEnum.DebugQuality)
            {
                SetDebugQuality(false);
            }
            else
            {
                SetDebugQuality(true);
            }
        }

        /// <summary>
        /// Defaults trace to 1920 width, Full textures, Tier 6 shadows, LOD bias 0.5, 2x
        /// antialiasing, vsync off and anisotropic filtering on. The setters are bypassed, so a
        /// reapply happens only through the check below.
        /// </summary>
        public void ResetDebugSettingsToDefault()
        {
            debugResolutionIndex = 2;
            debugTextureQualityIndex = 0;
            debugShadowsQualityIndex = 6;
            debugLodBiasIndex = 2;
            debugAntialiasingIndex = 1;
            debugIsVsyncEnabled = false;
            debugIsAnisotropicEnabled = true;
            
            if (qualityMode == QualityModeEnum.DebugQuality)
            {
                ApplyQuality();
            }
        }

        public void ApplyQuality()
        {
            log.Debug("Applying quality: " + qualityMode.ToString());

            switch (qualityMode)
            {
                case QualityModeEnum.LegacyQuality:
                    ApplyLegacyQuality();
                    break;
                case QualityModeEnum.NewQuality:
                    ApplyNewQuality();
                    break;
                case QualityModeEnum.DebugQuality:
                    ApplyDebugQuality();
                    break;
            }
        }

        /// <summary>
        /// When debug mode has run, level 2 is made active first so that RestoreOriginalValues
        /// writes the snapshot back onto level 2, the level debug mode changed, before switching to
        /// the stored level. Passing true to SetQualityLevel applies the expensive changes as well.
        /// </summary>
        private void ApplyLegacyQuality()
        {
            if (originalValuesSaved)
            {
                if (QualitySettings.GetQualityLevel() != 2)
                {
                    QualitySettings.SetQualityLevel(2, true);
                }
                
                RestoreOriginalValues();
                
                if (qualityLevel != 2)
                {
                    QualitySettings.SetQualityLevel(qualityLevel, true);
                }
            }
            else
            {
                QualitySettings.SetQualityLevel(qualityLevel, true);
            }

            // Mobile, TV and the other app build flagged here get no shadows; elsewhere shadows
            // are forced on, and only Normal and High override distance, resolution and cascades,
            // so Low keeps its level's values apart from the forced shadows.
            if (buildConfig.IsTvOs || buildConfig.IsIOs || buildConfig.IsAndroid || buildConfig.IsLorvavoApp)
            {
                QualitySettings.shadows = ShadowQuality.Disable;
            }
            else
            {
                QualitySettings.shadows = ShadowQuality.All;
                
                if (qualityLevel == GraphicsQuality.NormalLevel)
                {
                    QualitySettings.shadowDistance = 40;
                    QualitySettings.shadowResolution = ShadowResolution.High;
                    QualitySettings.shadowCascades = 2;
                }
                else if (qualityLevel == GraphicsQuality.HighLevel)
                {
                    QualitySettings.shadowDistance = 60;
                    QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                    QualitySettings.shadowCascades = 4;
                }
            }
            
            // The legacy path takes its resolution from the level alone, with no width target, and
            // applies it on every platform.
            var resolution = GraphicsQuality.GetScreenResolution(qualityLevel);
            Screen.SetResolution(resolution.x, resolution.y, fullScreen);
        }
        
        /// <summary>
        /// Uses the same restore sequence as the legacy path, then applies fixed per-level values
        /// instead of relying on the level's own settings.
        /// </summary>
        private void ApplyNewQuality()
        {
            if (originalValuesSaved)
            {
                if (QualitySettings.GetQualityLevel() != 2)
                {
                    QualitySettings.SetQualityLevel(2, true);
                }
                
                RestoreOriginalValues();
                
                if (qualityLevel != 2)
                {
                    QualitySettings.SetQualityLevel(qualityLevel, true);
                }
            }
            else
            {
                QualitySettings.SetQualityLevel(qualityLevel, true);
            }
            
            // On these builds shadows are disabled and no other quality value is changed, unlike
            // the desktop branch below.
            if (buildConfig.IsTvOs || buildConfig.IsIOs || buildConfig.IsAndroid || buildConfig.IsLorvavoApp)
            {
                QualitySettings.shadows = ShadowQuality.Disable;
                
                // Due to device or weird bugs on specific mobile OS versions with certain devices we are not
                // changing the resolution on Android. Changes in resolution often cause distorted image in VR for example.
                if (!buildConfig.IsAndroid) 
                {
                    var resolution = GraphicsQuality.GetScreenResolution(qualityLevel);
                    Screen.SetResolution(resolution.x, resolution.y, fullScreen);
                }
            }
            else
            {
                // Settings shared by every desktop level: four bone skin weights, anisotropic
                // filtering, vsync every frame and four cascades at fixed absolute splits of 0.1,
                // 0.25 and 0.5.
                QualitySettings.skinWeights = SkinWeights.FourBones;
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
                QualitySettings.vSyncCount = 1;
                QualitySettings.shadowCascades = 4;
                QualitySettings.shadowCascade4Split = new Vector3(0.1f, 0.25f, 0.5f);
                
                Vector2Int resolution;
                
                // Each level picks a target width, 1440, 1920 or 2560, and only High passes true
                // as the second argument of the width lookup; the returned reason text is
                // discarded here.
                switch (qualityLevel)
                {
                    case GraphicsQuality.LowLevel:
                        QualitySettings.shadows = ShadowQuality.Disable;
                        QualitySettings.lodBias = 0.4f;
                        QualitySettings.antiAliasing = 0;
                        resolution = GraphicsQuality.GetScreenResolutionFromWidth(1440, false, out _);
                        break;
                    case GraphicsQuality.NormalLevel:
                        QualitySettings.shadows = ShadowQuality.All;
                        QualitySettings.shadowResolution = ShadowResolution.High;
                        QualitySettings.shadowDistance = 50;
                        QualitySettings.lodBias = 0.7f;
                        QualitySettings.antiAliasing = 2;
                        resolution = GraphicsQuality.GetScreenResolutionFromWidth(1920, false, out _);
                        break;
                    case GraphicsQuality.HighLevel:
                        QualitySettings.shadows = ShadowQuality.All;
                        QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                        QualitySettings.shadowDistance = 90;
                        QualitySettings.lodBias = 1;
                        QualitySettings.antiAliasing = 2;
                        resolution = GraphicsQuality.GetScreenResolutionFromWidth(2560, true, out _);
                        break;
                    default:
                        // Any level other than the three constants throws here, which aborts
                        // ApplyQuality before the resolution is set.
                        throw new ArgumentOutOfRangeException();
                }
            
                Screen.SetResolution(resolution.x, resolution.y, fullScreen);
            }
        }

        /// <summary>
        /// Level 2 is activated before the snapshot, so the first debug entry captures level 2's
        /// values, which the legacy and new paths later restore. Every debug setting is then
        /// written on top, whatever index it holds.
        /// </summary>
        private void ApplyDebugQuality()
        {
            QualitySettings.SetQualityLevel(2, true);

            if (originalValuesSaved == false)
            {
                SaveOriginalValues();
            }
            
            ApplyDebugResolution();
            ApplyDebugTextureQuality();
            ApplyDebugShadowsQuality();
            ApplyDebugLodBias();
            ApplyDebugAntialiasing();
            ApplyDebugVsync();
            ApplyDebugAnisotropic();
        }
        
        private void ApplyDebugResolution()
        {
            // Method returns reason so we can easily debug why resolution does not match with expectations
            //   - we are blocking resolution with greater width than display can handle
            //   - we are applying the largest resolution with same aspect ratio when original is not provided by screen (hardware or desktop size)
            Vector2Int resolution = GraphicsQuality.GetScreenResolutionFromWidth(debugResolutionValues[debugResolutionIndex], debugForceLargeResolutionEnabled, out string reason);
            
            Screen.SetResolution(resolution.x, resolution.y, fullScreen);
            LastResolutionAttempt = resolution;
            LastResolutionAttemptReason = reason;
        }

        /// <summary>
        /// masterTextureLimit drops that many top mip levels, so index 1 halves texture resolution
        /// and index 2 quarters it.
        /// </summary>
        private void ApplyDebugTextureQuality()
        {
            QualitySettings.masterTextureLimit = debugTextureQualityIndex;
        }
        
        /// <summary>
        /// Tiers 1 to 6 all use four cascades, raising resolution and distance from 20 to 120.
        /// Their split arrays hold relative fractions, which GetShadowCascadesFromPercentages turns
        /// into the cumulative values Unity expects.
        /// </summary>
        private void ApplyDebugShadowsQuality()
        {
            switch (debugShadowsQualityIndex)
            {
                case 0: 
                    QualitySettings.shadows = ShadowQuality.Disable;
                    break;
                case 1: // Mobile Default
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.Low;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 20;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new float[] { 0.1f, 0.15f, 0.25f });
                    break;
                case 2:
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.Medium;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 25;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new float[] { 0.1f, 0.15f, 0.25f });
                    break;
                case 3:
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.High;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 50;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new float[] { 0.1f, 0.15f, 0.25f });
                    break;
                case 4:
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.High;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 70;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new float[] { 0.085f, 0.135f, 0.225f });
                    break;
                case 5: // Desktop Default
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 90;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new float[] { 0.1f, 0.15f, 0.25f });
                    break;
                case 6:
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 120;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new float[] { 0.085f, 0.135f, 0.225f });
                    break;
                default: throw new Exception("Invalid shadows quality index.");
            }
        }
        
        /// <summary>
        /// Each entry is the fraction of the distance still left after the previous splits, and the
        /// result accumulates them. For 0.1, 0.15 and 0.25: 0.1 leaves 0.9, 0.15 of 0.9 is 0.135
        /// for 0.235, which leaves 0.765, and 0.25 of that is 0.19125 for 0.42625. Fractions
        /// between 0 and 1 give increasing splits below 1.
        /// </summary>
        private Vector3 GetShadowCascadesFromPercentages(float[] percentages)
        {
            if (percentages.Length != 3)
            {
                throw new Exception("You must provide exactly 3 percentages for the shadow cascade splits.");
            }

            float remainingPercentage = 1.0f;
            Vector3 cascades = Vector3.zero;

            for (int i = 0; i < 3; i++)
            {
                float split = percentages[i] * remainingPercentage;
                remainingPercentage -= split;

                if (i == 0)
                {
                    cascades[i] = split;
                }
                else
                {
                    cascades[i] = cascades[i - 1] + split;
                }
            }

            return cascades;
        }

        /// <summary>
        /// The index selects from the parallel value array, so the default index 2 gives a bias of
        /// 0.5.
        /// </summary>
        private void ApplyDebugLodBias()
        {
            QualitySettings.lodBias = debugLodBiasValues[debugLodBiasIndex];
        }
        
        /// <summary>
        /// The default index 1 gives 2 samples.
        /// </summary>
        private void ApplyDebugAntialiasing()
        {
            QualitySettings.antiAliasing = debugAntialiasingValues[debugAntialiasingIndex];
        }

        private void ApplyDebugVsync()
        {
            QualitySettings.vSyncCount = debugIsVsyncEnabled ? 1 : 0;
        }
        
        private void ApplyDebugAnisotropic()
        {
            QualitySettings.anisotropicFiltering = debugIsAnisotropicEnabled ? AnisotropicFiltering.Enable : AnisotropicFiltering.Disable;
        }

        /// <summary>
        /// Only these five values are captured; shadows and resolution are not, because the legacy
        /// and new paths set those again themselves after restoring.
        /// </summary>
        private void SaveOriginalValues()
        {
            originalTextureQualityValue = QualitySettings.masterTextureLimit;
            originalLodBiasValue = QualitySettings.lodBias;
            originalAntialiasingValue = QualitySettings.antiAliasing;
            originalVsyncValue = QualitySettings.vSyncCount;
            originalAnisotropicValue = QualitySettings.anisotropicFiltering;
            
            originalValuesSaved = true;
        }

        /// <summary>
        /// Writes the snapshot onto whichever level is active, so callers make level 2 active first
        /// to match where it was captured.
        /// </summary>
        private void RestoreOriginalValues()
        {
            QualitySettings.masterTextureLimit = originalTextureQualityValue;
            QualitySettings.lodBias = originalLodBiasValue;
            QualitySettings.antiAliasing = originalAntialiasingValue;
            QualitySettings.vSyncCount = originalVsyncValue;
            QualitySettings.anisotropicFiltering = originalAnisotropicValue;
        }
    }
}
