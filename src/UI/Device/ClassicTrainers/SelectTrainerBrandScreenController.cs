/*
 * Loads the trainer catalogue when the screen starts, keeps only classic trainers, and drives both
 * lists. The ClassicTrainerHelper given to SetTrainer is edited in place. Picking a brand clears
 * Name and ResistanceLevel. Picking a model sets Name, clears ResistanceLevel if the name changed,
 * and hands the helper to OkAction. Brand and Name values already in the helper preselect rows
 * once data arrives. SetTrainer must therefore run before loading finishes, because preselection
 * and selection dereference the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.Backend.Device.Trainers;
using PeldaRia.UI.ListView;
using PeldaRia.UI.FlashMessage;
using Sydenor.UI.Factories;
using Sydenor.Backend.Device.Trainers.Extensions;
using Sydenor.Backend.Device.ClassicTrainers;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class SelectTrainerBrandScreenController : AppScreenController
    {
        private bool Debug => log.IsDebugEnabled;

        private TrainerManager trainerManager;
        /// <summary>
        /// Holds only classic trainers, and stays null until a load returns data.
        /// </summary>
        private List<TrainerData> trainers;

        private ClassicTrainerHelper trainerHelper;

        private SelectTrainerBrandScreen screen;
        
        public Action<ClassicTrainerHelper> OkAction;
        public Action CancelAction;
        
        protected override void Awake()
        {
            base.Awake();

            trainerManager = IoC.Get<TrainerManager>();
            screen = GetComponent<SelectTrainerBrandScreen>();
        }

        protected override void Start()
        {
            base.Start();
            LoadTrainers();
        }

        /// <summary>
        /// Tries a fresh catalogue first and falls back to the cached one. The spinner is hidden on
        /// both success and failure.
        /// </summary>
        async void LoadTrainers()
        {
            screen.SetProgress(true);
            
            var loaded = await trainerManager.GetFreshTrainersAsync();
            
            // The screen may have been destroyed during the await, so the method stops before
            // touching any UI.
            if (IsDestroyed)
            {
                return;
            }
            
            loaded ??= trainerManager.GetTrainers();

            // When both the fresh and the cached load return null, an error message is shown. Its
            // button reruns this method, which shows the spinner again.
            if (loaded == null)
            {
                if (Debug)
                {
                    log.Debug("Trainers load failed");
                }

                var message = FlashMessageFactory.CreateError(I18n.Settings.Get("classicTrainersSynchronizationFailed"), FlashMessageLocation.Bottom, 0);
                message.HideButton.Text = I18n.General.Get("tryAgainButton");
                message.HideButton.OnClick.AddListener(LoadTrainers);
                message.Show();
            }
            else
            {
                // Copies the loaded list before filtering, then keeps only entries whose
                // IsClassicTrainer is true.
                trainers = new(loaded);
                trainers = trainers.Where(data => data.IsClassicTrainer()).ToList();

                ShowTrainersBrands();
            }
            
            screen.SetProgress(false);
        }

        /// <summary>
        /// Brands with a featured trainer come first, each group in alphabetical order. GroupBy
        /// keeps the order in which keys first appear. For example, featured B plus non-featured A
        /// and B sort to B, A, B, which gives [B, A].
        /// </summary>
        List<string> GetTrainerBrands()
        {
            if (trainers == null)
            {
                return null;
            }

            return trainers
                   .OrderBy(t => !t.IsFeatured)
                   .ThenBy(t => t.Brand)
                   .GroupBy(t => t.Brand)
                   .Select(tt => tt.First().Brand)
                   .ToList();
        }

        /// <summary>
        /// Returns the distinct model names of one brand, sorted alphabetically. Brand names must
        /// match exactly.
        /// </summary>
        List<string> GetTrainers(string brand)
        {
            if (trainers == null)
            {
                return null;
            }

            return trainers
                   .Where(t => t.Brand == brand)
                   .OrderBy(t => t.Name)
                   .GroupBy(t => t.Name)
                   .Select(t => t.First().Name)
                   .ToList();
        }

        /// <summary>
        /// If the helper's brand is in the new list, that row is selected and the model list
        /// refreshed. Otherwise only the brand list is redrawn.
        /// </summary>
        void ShowTrainersBrands()
        {
            var trainerBrands = GetTrainerBrands();

            (screen.BrandsListView.DataSource as BrandsListViewDataSource).Data = trainerBrands;

            var preselected = GetPreselectedBrand(trainerBrands);

            if (preselected >= 0)
            {
                screen.BrandsListView.SelectItem(new ListViewPath(0, preselected));

                BrandSelectionChanged();
            }
            else
            {
                screen.BrandsListView.ReloadData();
            }
        }

        /// <summary>
        /// Name and ResistanceLevel belonged to the previous brand, so they are cleared before the
        /// model list refreshes.
        /// </summary>
        public void BrandSelectionChanged(int section, int row)
        {
            trainerHelper.Brand = (screen.BrandsListView.DataSource as BrandsListViewDataSource).Data[row];
            trainerHelper.Name = null;
            trainerHelper.ResistanceLevel = null;

            BrandSelectionChanged();
        }

        /// <summary>
        /// Fills the model list for the current brand and reselects the helper's Name if that brand
        /// offers it. Otherwise no model is selected. The background turns from White10 to White25
        /// once a brand is shown.
        /// </summary>
        void BrandSelectionChanged()
        {
            screen.BrandsListView.ReloadData();
            screen.SetSelectedTrainerBrand(trainerHelper.Brand);

            var trainerNames = GetTrainers(trainerHelper.Brand);
            (screen.TrainersListView.DataSource as TrainersListViewDataSource).Data = trainerNames;
            var preselected = GetPreselectedTrainer(trainerNames);

            if (preselected >= 0)
            {
                screen.TrainersListView.SelectItem(new ListViewPath(0, preselected));
            }
            else
            {
                screen.TrainersListView.DeselectAllItems();
            }

            screen.TrainersListView.ReloadData();
            screen.TrainersListView.BackgroundColor = Colors.White25;
        }

        /// <summary>
        /// OkAction runs on every pick. Re-picking the current model keeps its ResistanceLevel,
        /// while a different model clears it.
        /// </summary>
        public void TrainerSelectionChanged(int section, int row)
        {
            var trainerName = (screen.TrainersListView.DataSource as TrainersListViewDataSource).Data[row];

            if ( trainerName != trainerHelper.Name )
            {
                screen.TrainersListView.ReloadData();
                
                trainerHelper.Name        = trainerName;
                trainerHelper.ResistanceLevel = null;
            }

            OkAction?.Invoke( trainerHelper );
        }

        public void SetTrainer(ClassicTrainerHelper trainerHelper)
        {
            this.trainerHelper = trainerHelper;
        }

        /// <summary>
        /// Returns -1 when the helper has no brand or the brand is missing from the list, so
        /// nothing is preselected.
        /// </summary>
        int GetPreselectedBrand(List<string> trainerBrands)
        {
            if (trainerHelper.Brand == null)
                return -1;

            return trainerBrands.IndexOf(trainerHelper.Brand);
        }

        /// <summary>
        /// Same rule as for brands: -1 when Name is null or the brand does not offer that model.
        /// </summary>
        int GetPreselectedTrainer(List<string> trainerNames)
        {
            if (trainerHelper.Name == null)
                return -1;

            return trainerNames.IndexOf(trainerHelper.Name);
        }
    }
}
