/*
 * Runs the classic-trainer feature screen. On Start it loads the trainer list, trying a fresh
 * fetch first, then the cached list, then showing a retry message. It keeps only the classic
 * entries matching the helper's brand and name, works out their resistance levels, fills the
 * features list and selects its first row. Picking a value writes it both into the displayed
 * TrainerFeature and into the ClassicTrainerHelper, and the continue button is enabled once every
 * required value is set. SetTrainer must be called before loading finishes, because the filter
 * reads trainerHelper. Continue resolves the matching TrainerData and passes the helper to
 * OkAction, while NavigateBack only invokes CancelAction.
 */
using Caliburn.Micro;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Device.Trainers.Extensions;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.TireSize;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class SelectTrainerFeaturesScreenController : AppScreenController
    {
        private TrainerManager trainerManager;
        private List<TrainerData> trainers;
        private ClassicTrainerHelper trainerHelper;
        private SelectTrainerFeaturesScreen screen;

        public Action<ClassicTrainerHelper> OkAction;
        public Action CancelAction;

        private bool Debug => log.IsDebugEnabled;

        /// <summary>
        /// This starts as an empty list, which ResistanceLevelSupported treats as supported.
        /// SetResistanceLevels replaces it with null when no matching trainer has a level.
        /// </summary>
        private List<string> resistanceLevels = new List<string>();

        /// <summary>
        /// The default is WheelSize. SetFeaturesList switches it to ResistanceLevel when that
        /// feature is listed.
        /// </summary>
        public TrainerFeatureType SelectedFeatureType { get; private set; } = TrainerFeatureType.WheelSize;

        protected override void Awake()
        {
            base.Awake();

            trainerManager = IoC.Get<TrainerManager>();
            
            screen = GetComponent<SelectTrainerFeaturesScreen>();
        }

        protected override void Start()
        {
            base.Start();

            LoadTrainers();
        }

        /// <summary>
        /// This method is also the flash message's retry handler, so each attempt shows the
        /// progress indicator again.
        /// </summary>
        private async void LoadTrainers()
        {
            screen.SetProgress(true);

            var loadedTrainers = await trainerManager.GetFreshTrainersAsync();

            // The component can be destroyed while awaiting, and in that case no UI is touched.
            if (IsDestroyed)
                return;

            // If the fresh fetch yields null, the locally held list is used instead.
            if (loadedTrainers == null)
                loadedTrainers = trainerManager.GetTrainers();

            if (loadedTrainers == null)
            {
                if (Debug)
                    log.Debug("Trainers load failed");

                // 2. display fallback error message
                var flashMessage = FlashMessageFactory.CreateError(
                    I18n.Settings.Get("classicTrainersSynchronizationFailed"),
                    FlashMessageLocation.Bottom,
                    0
                );

                flashMessage.HideButton.Text = I18n.General.Get("tryAgainButton");
                // Pressing the retry button runs the whole load again.
                flashMessage.HideButton.OnClick.AddListener(LoadTrainers);
                flashMessage.Show();
            }
            else
            {
                // Several entries can share a brand and name and differ only in resistance level,
                // so all of them are kept.
                trainers = loadedTrainers
                    .Where(data => data.IsClassicTrainer()
                                   && data.Brand == trainerHelper.Brand 
                                   && data.Name == trainerHelper.Name
                   ).ToList();

                if (trainers.Count == 0)
                {
                    log.Error($"Trainer {trainerHelper.Brand} {trainerHelper.Name} not found");
                    NavigateBack();
                    return;
                }

                // Resistance levels must be set first, because SetFeaturesList checks
                // ResistanceLevelSupported. Row 0 is then the resistance level when it is
                // supported, and the wheel size otherwise.
                SetResistanceLevels();
                SetFeaturesList();
                FeatureSelectionChanged(0, 0);
            }

            screen.SetProgress(false);
        }

        public bool ResistanceLevelSupported => resistanceLevels != null;

        private void CheckAndPerformAllFeaturesSelected()
        {
            // Example: if levels exist but none is chosen, nothing happens. If no levels exist and
            // a tire size is set, continue is enabled.
            if ((!ResistanceLevelSupported || !string.IsNullOrEmpty(trainerHelper.ResistanceLevel)) && trainerHelper.TireSize != null)
            {
                screen.FeaturesSelected();
            }
        }

        private void SetFeaturesList()
        {
            var features = new List<TrainerFeature>();
            
            if (ResistanceLevelSupported)
            {
                // When resistance levels are supported, this feature is added before wheel size,
                // so it becomes row 0 and the initially selected feature.
                features.Add(new TrainerFeature(TrainerFeatureType.ResistanceLevel, I18n.Settings.Get("classicTrainersResistanceLevel"), trainerHelper.ResistanceLevel));
                SelectedFeatureType = TrainerFeatureType.ResistanceLevel;
            }

            features.Add(new TrainerFeature(TrainerFeatureType.WheelSize, I18n.Settings.Get("classicTrainersWheelSize"), trainerHelper.TireSize?.Name));

            ((FeaturesListViewDataSource) screen.FeaturesListView.DataSource).Data = features;
            CheckAndPerformAllFeaturesSelected();
        }

        private void SetLevelsListValues()
        {
            int preselectedIndex;

            if (SelectedFeatureType == TrainerFeatureType.ResistanceLevel)
            {
                ((LevelsListViewDataSource)screen.LevelsListView.DataSource).Data = resistanceLevels;
                // IndexOf returns -1 when the stored level is not in the list, which clears the
                // selection below.
                preselectedIndex = GetPreselectedResistanceLevel(resistanceLevels);
            }
            else
            {
                var tireSizes = TireSizeHelper.TireSizes.Select(ts => ts.Name).ToList();
                ((LevelsListViewDataSource)screen.LevelsListView.DataSource).Data = tireSizes;
                preselectedIndex = GetPreselectedWheelSize(tireSizes);
            }

            if (preselectedIndex >= 0)
            {
                screen.LevelsListView.SelectItem(new ListViewPath(0, preselectedIndex));
            }
            else
            {
                screen.LevelsListView.DeselectAllItems();
            }
            
            // The list is reloaded after the selection is set, so the rows redraw with the new
            // selection state.
            screen.LevelsListView.ReloadData();
        }

        public void NavigateBack()
        {
            CancelAction?.Invoke();
        }

        public void Continue()
        {
            // When levels are unsupported, the first brand/name match is used. Otherwise the entry
            // whose level equals the chosen one is used, or null if none matches.
            trainerHelper.TrainerData = trainers.FirstOrDefault(data => data.Brand == trainerHelper.Brand && data.Name == trainerHelper.Name && (resistanceLevels == null || data.ResistanceLevel == trainerHelper.ResistanceLevel));
            OkAction?.Invoke(trainerHelper);
        }

        private List<string> GetTrainerResistanceLevels()
        {
            // Levels are sorted as strings, so "10" comes before "2". Duplicate levels are kept,
            // and a null trainers list gives null.
            return trainers?.Where(t => t.ResistanceLevel != null).OrderBy(t => t.ResistanceLevel).Select(t => t.ResistanceLevel).ToList();
        }

        public void SetTrainer(ClassicTrainerHelper trainerHelper)
        {
            this.trainerHelper = trainerHelper;

            screen.SetSelectedTrainerName(trainerHelper.Brand + " " + trainerHelper.Name);
        }

        private void SetResistanceLevels()
        {
            var levels = GetTrainerResistanceLevels();
            resistanceLevels = levels.Any() ? levels : null;

            // A level the user already chose is kept. With exactly one available level, it is
            // chosen automatically.
            if (trainerHelper.ResistanceLevel == null)
            {
                if (resistanceLevels?.Count == 1)
                {
                    trainerHelper.ResistanceLevel = resistanceLevels[0];
                }
            }
            
        }
        
        public void FeatureValueSelectionChanged(int section, int row)
        {
            // The row indexes whichever value list is currently shown, and section is not used.
            var value = ((LevelsListViewDataSource) screen.LevelsListView.DataSource).Data[row];
            var features = ((FeaturesListViewDataSource) screen.FeaturesListView.DataSource).Data;

            if (SelectedFeatureType == TrainerFeatureType.ResistanceLevel)
            {
                var feature = features.FirstOrDefault(feature => feature.TrainerFeatureType == TrainerFeatureType.ResistanceLevel);
                if (feature != null)
                    feature.SelectedValue = value;
                trainerHelper.ResistanceLevel = value;
            }
            else
            {
                // With only two feature types, any feature that is not ResistanceLevel is the
                // wheel size feature.
                var feature = features.FirstOrDefault(feature => feature.TrainerFeatureType != TrainerFeatureType.ResistanceLevel);
                if (feature != null)
                    feature.SelectedValue = value;
                // The name comparison ignores case. If no tire size matches, TireSize becomes
                // null, which keeps continue from being enabled.
                trainerHelper.TireSize = TireSizeHelper.TireSizes.FirstOrDefault(size => size.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
            }

            // Both lists are reloaded so that the new value appears in its feature row and in the
            // highlighted value row.
            screen.FeaturesListView.ReloadData();
            screen.LevelsListView.ReloadData();

            CheckAndPerformAllFeaturesSelected();
        }

        public void FeatureSelectionChanged(int section, int row)
        {
            // The row indexes the features list, and section is not used.
            var item = ((FeaturesListViewDataSource) screen.FeaturesListView.DataSource).Data[row];

            SelectedFeatureType = item.TrainerFeatureType;
            screen.SetSelectedFeature(item.FeatureName);

            screen.FeaturesListView.ReloadData();

            SetLevelsListValues();
        }

        private int GetPreselectedResistanceLevel(List<string> levels)
        {
            if (trainerHelper.ResistanceLevel == null) return -1;
            return levels.IndexOf(trainerHelper.ResistanceLevel);
        }

        private int GetPreselectedWheelSize(List<string> tireSizes)
        {
            if (trainerHelper.TireSize == null) return -1;
            return tireSizes.IndexOf(trainerHelper.TireSize.Name);
        }
    }
}
