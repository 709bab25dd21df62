/*
 * A debug panel that shows figures from the asset instance manager and lets the user change how it
 * unloads assets. Initialize builds eight stacked rows: four stat labels, a toggle, a button, a
 * strategy dropdown and a memory label. It then lays the rows out and resolves the manager from
 * the IoC container. Update rewrites the stat labels every frame. Once more than 500 ms have
 * passed, it also refreshes the memory figures and re-resolves both the manager and the avatar
 * initializer, so services registered after the panel opened are picked up. The toggle, button and
 * dropdown write straight into whichever manager is current, and do nothing while it is null.
 */
using System;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.Profiling;

namespace Sydenor.DebugBar.Garage {
    public class GarageManagementView : UIView {
        public static readonly Vector2 InitialPosition = new Vector2(0, 100);
        /// <summary>
        /// The height fits the eight 20-unit rows that LayoutChildren stacks from inset 10 (10 + 8
        /// × 20 = 170).
        /// </summary>
        public static readonly Vector2 InitialSize = new Vector2(540, 180);
    
        AssetInstanceManager assetInstanceManager;
        IUserAvatarInitializer userAvatarInitializer;
        UILabel dataLabel;
        UILabel prefabLabel;
        UILabel depLabel;
        UILabel assetUrlLabel;
        UIToggle protectDefaultToggle;
        UIButton forceClearButton;
        UIDropdown strategy;
        UILabel memoryLabel;
        TimeSpan memoryUpdateInterval = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// MinValue makes the first Update pass the interval check at once, so memory figures and
        /// service lookups run on the very first frame.
        /// </summary>
        DateTime lastMemoryUpdate = DateTime.MinValue;

        protected override void Update() {
            base.Update();
            // Without a manager, all four stat labels get fixed placeholder text, whatever the
            // state of the avatar initializer.
            if (assetInstanceManager == null) {
                dataLabel.Text = "AssetInstanceManager unavailable";
                prefabLabel.Text = "No prefabs";
                depLabel.Text = "No dependencies";
                assetUrlLabel.Text = "IUserAvatarInitializer unavailable";
            }
            else {
                var debugByCategory = assetInstanceManager.GetPartDataCountByCategoryDebug();
                var prefabCount = assetInstanceManager.GetPrefabCountDebug();
                var usedPrefabCount = assetInstanceManager.GetUsedPrefabCountDebug();
                var activeInstancesCount = assetInstanceManager.GetActiveInstancesCountDebug();
                var depDebug = assetInstanceManager.GetDependencyCountByTypeDebug();
                // Counts are summed over all categories: {A: 3, B: 2} gives "Data about 5 parts in
                // 2 categories".
                dataLabel.Text = $"Data about {debugByCategory.Sum(x => x.Value)} parts in {debugByCategory.Count} categories";
                prefabLabel.Text = $"Loaded {prefabCount} prefabs, {usedPrefabCount} used in {activeInstancesCount} instances";
                // The " (...)" suffix marks a parts load still running, so the counts may still
                // grow.
                if (assetInstanceManager.LoadingPartsInProgress) {
                    prefabLabel.Text += " (...)";
                }
                // For counts {Texture: 3, Mesh: 1} this reads "Using 4 dependencies (3 Texture, 1
                // Mesh)".
                depLabel.Text =
                    $"Using {depDebug.Sum(x => x.Value)} dependencies ({string.Join(", ", depDebug.Select(x => $"{x.Value} {x.Key}"))})";
                // The initializer is only resolved in the throttled block below, after this line.
                // On the first frame, or whenever it is unresolved, the label shows just the
                // prefix.
                assetUrlLabel.Text = "Asset URL: " + userAvatarInitializer?.AssetBundleUrl;
            }

            // Throttles memory queries and IoC lookups to at most one run per 500 ms instead of
            // one per frame.
            if (DateTime.Now - lastMemoryUpdate > memoryUpdateInterval) {
                lastMemoryUpdate = DateTime.Now;
                // A missing manager counts as 0 bytes. Dividing by 1024² turns bytes into MB, so
                // 52,428,800 bytes gives 50.
                var assetsMemoryMB = (assetInstanceManager?.GetDependencyMemoryUsageDebug() ?? 0) / (1024f * 1024f);
                var totalMemoryMB = Profiler.GetTotalAllocatedMemoryLong() / (1024f * 1024f);
                // systemMemorySize is already in MB, so it needs no conversion, unlike the two
                // byte counts above.
                int totalSystemMemoryMB = SystemInfo.systemMemorySize;
                memoryLabel.Text = $"Using {assetsMemoryMB:f0} MB ({totalMemoryMB:f0} MB total) out of {totalSystemMemoryMB} MB";
                // Re-resolving also copies the manager's strategy and default-protection flag back
                // into the dropdown and toggle every cycle.
                UpdateAssetInstanceManagerInstance();
                UpdateUserAvatarInitializerInstance();
            }
        }

        /// <summary>
        /// Every control must exist before LayoutChildren positions it, and before
        /// UpdateAssetInstanceManagerInstance writes into the dropdown and toggle.
        /// </summary>
        protected override void Initialize() {
            base.Initialize();

            BackgroundColor = Colors.Black64;
            
            dataLabel = UIRect.Create<UILabel>(transform, "dataLabel");
            dataLabel.Alignment = TextAnchor.UpperLeft;
            dataLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            dataLabel.Color = Color.white;
            dataLabel.FontSize = 12;
            dataLabel.Height = 20;

            prefabLabel = UIRect.Create<UILabel>(transform, "prefabLabel");
            prefabLabel.Alignment = TextAnchor.UpperLeft;
            prefabLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            prefabLabel.Color = Color.white;
            prefabLabel.FontSize = 12;
            prefabLabel.Height = 20;

            depLabel = UIRect.Create<UILabel>(transform, "depLabel");
            depLabel.Alignment = TextAnchor.UpperLeft;
            depLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            depLabel.Color = Color.white;
            depLabel.FontSize = 12;
            depLabel.Height = 20;

            assetUrlLabel = UIRect.Create<UILabel>(transform, "assetUrlLabel");
            assetUrlLabel.Alignment = TextAnchor.UpperLeft;
            assetUrlLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            assetUrlLabel.Color = Color.white;
            assetUrlLabel.FontSize = 12;
            assetUrlLabel.Height = 20;
            
            protectDefaultToggle = ToggleFactory.Create(transform, "Protect Default Parts");
            protectDefaultToggle.name = nameof(protectDefaultToggle);
            protectDefaultToggle.Size = new Vector2(200, 20);
            protectDefaultToggle.Label.Color = Color.white;
            protectDefaultToggle.Label.FontSize = 12;
            // On by default until a manager is found; UpdateAssetInstanceManagerInstance then
            // overwrites it with the manager's flag.
            protectDefaultToggle.IsOn = true;
            protectDefaultToggle.Background.Size = new Vector2(15, 15);
            protectDefaultToggle.Checkmark.Size = new Vector2(12, 12);
            protectDefaultToggle.TrimSize();
            protectDefaultToggle.OnValueChanged.AddListener(ProtectDefaultsChanged);
            
            forceClearButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Plain);
            forceClearButton.name = nameof(forceClearButton);
            forceClearButton.CornerRadius = Vector4.zero;
            forceClearButton.Size = new Vector2(100, 20);
            forceClearButton.BackgroundColor = Colors.White25;
            forceClearButton.Label.Color = Color.white;
            forceClearButton.Label.FontSize = 12;
            forceClearButton.Text = "Clear Unused";
            forceClearButton.OnClick.AddListener(ForceClear);

            strategy = DropdownFactory.Create(transform, "strategy", ButtonSize.Plain);
            strategy.Height = 20f;
            strategy.MaxHeight = 200f;
            strategy.ItemHeight = 15f;
            strategy.Width = 200f;
            strategy.CornerRadius = Vector4.zero;
            strategy.Label.FontSize = 12;

            strategy.ItemsView.BackgroundColor = Colors.White;
            // The listener is registered before the AddItem loop, so every strategy item gets the
            // small black-on-white item style.
            strategy.OnItemAdded.AddListener(i => {
                i.Label.FontSize = 12;
                i.CornerRadius = Vector4.zero;
                i.Label.Color = Colors.Black;
            });
            // The dropdown index is cast straight to and from this enum, so this relies on its
            // values running 0, 1, 2… in the order GetValues returns them.
            foreach (var strategyType in Enum.GetValues(typeof(AssetInstanceManagerUnloadHeuristics.UnloadingStrategyType))) {
                strategy.AddItem($"Strategy: {(AssetInstanceManagerUnloadHeuristics.UnloadingStrategyType)strategyType:G}");
            }
            // Registered after the items are added, so filling the list does not push a strategy
            // into the manager.
            strategy.OnValueChanged.AddListener(StrategySwitched);
            
            memoryLabel = UIRect.Create<UILabel>(transform, "memoryLabel");
            memoryLabel.Alignment = TextAnchor.UpperLeft;
            memoryLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            memoryLabel.Color = Color.white;
            memoryLabel.FontSize = 12;
            memoryLabel.Height = 20;

            LayoutChildren();
            
            UpdateAssetInstanceManagerInstance();
        }

        protected void UpdateAssetInstanceManagerInstance() {
            // The explicit cast to the concrete class throws InvalidCastException if a different
            // IAssetInstanceManager implementation is registered. A null result passes through.
            assetInstanceManager = (AssetInstanceManager)Caliburn.Micro.IoC.Get<IAssetInstanceManager>();
            if (assetInstanceManager != null) {
                // Syncs the controls to the manager's actual state, so the panel reflects settings
                // changed elsewhere.
                strategy.SelectedIndex = (int) assetInstanceManager.Heuristics.UnloadingStrategy;
                protectDefaultToggle.IsOn = assetInstanceManager.DontUnloadDefaults;
            }            
        }

        private void UpdateUserAvatarInitializerInstance() {
            // No controls depend on the initializer; it only feeds the asset URL label.
            userAvatarInitializer = Caliburn.Micro.IoC.Get<IUserAvatarInitializer>();
        }

        protected void ProtectDefaultsChanged(bool check) {
            if (assetInstanceManager != null) {
                // Applies at once to the current manager only. A manager resolved later keeps its
                // own flag, and the next sync shows that flag.
                assetInstanceManager.DontUnloadDefaults = check;
            }
        }

        protected void ForceClear() {
            // Only unloads when a manager is present; otherwise the click has no effect.
            assetInstanceManager?.UnloadUnusedResources();
        }

        protected void StrategySwitched(int index) {
            if (assetInstanceManager != null) {
                // The index is cast directly, so item order must match the enum's values.
                assetInstanceManager.Heuristics.UnloadingStrategy =
                    (AssetInstanceManagerUnloadHeuristics.UnloadingStrategyType)index;
            }
        }

        protected override void LayoutChildren()
        {
            float startInset = 10f;
            // Returns the current inset, then advances it by 20, giving rows at 10, 30, 50, … up
            // to 150 for the eighth row.
            float NextInset() => (startInset += 20f) - 20f;
            // The base layout runs first, so the rows are positioned against the view's updated
            // bounds.
            base.LayoutChildren();
            dataLabel.Layout(0, 0, 0, 0, 10, NextInset(), 0, 0);
            prefabLabel.Layout(0, 0, 0, 0, 10, NextInset(), 0, 0);
            depLabel.Layout(0, 0, 0, 0, 10, NextInset(), 0, 0);
            assetUrlLabel.Layout(0, 0, 0, 0, 10, NextInset(), 0, 0);
            protectDefaultToggle.Layout(0, 0, 0, 0, 10, NextInset(), 0, 0);
            forceClearButton.Layout(0, 0, 0, 0, 10, NextInset(), 0, 0);
            strategy.Layout(0, 0, 0, 0, 10, NextInset(), 0, 0);
            memoryLabel.Layout(0, 0, 0, 0, 10, NextInset(), 0, 0);
        }
    }
}
