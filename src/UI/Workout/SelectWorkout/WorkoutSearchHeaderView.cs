/*
 * Header of the workout list, with a title, a close button, a rounded search box and a results
 * count label. Typing and Enter presses are passed on through SearchTextChanged and
 * SearchEnterPressed, which WorkoutListView connects to its controller. The list returns this view
 * as its section header, with a fixed header height of 520.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Workout.SelectWorkout {

    public class WorkoutSearchHeaderView : UIView {

        private const float SideInset = 160;
        private const string CloseButtonIconPath = "Images/Workouts/Icons/icon-close";

        private UILabel titleLabel;
        private UIView searchInputBackground;
        private UILabel resultsLabel;

        public UIIconButton CloseButton { get; private set; }
        public UIInputField SearchInput { get; private set; }
        public System.Action<string> SearchTextChanged { get; set; }
        public System.Action<bool> SearchEnterPressed { get; set; }

        protected override void Initialize() {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = "titleLabel";
            titleLabel.Text = I18n.Workout.Get("searchWorkout").ToUpper();
            titleLabel.Color = Colors.Workouts.White;
            
            var closeButtonIcon = Resources.Load<Sprite>(CloseButtonIconPath);
            CloseButton = ButtonFactory.CreateIconButton(this.transform, closeButtonIcon);
            CloseButton.name = "CloseButton";

            searchInputBackground = UIRect.Create<UIView>(this.transform);
            searchInputBackground.name = "searchInputBackground";
            searchInputBackground.BackgroundColor = Colors.Workouts.Surface;
            searchInputBackground.SetCornerRadius(16);

            SearchInput = InputFieldFactory.Workouts.Create(searchInputBackground.transform);
            SearchInput.name = "SearchInput";
            SearchInput.PlaceholderText = I18n.Workout.Get("workoutNamePlaceholder");
            SearchInput.SetCornerRadius(8);
            SearchInput.OnValueChanged.AddListener(s => SearchTextChanged?.Invoke(s));
            SearchInput.OnEnterPressed.AddListener(b => SearchEnterPressed?.Invoke(b));

            resultsLabel = LabelFactory.Create(transform, 56, Fonts.Workouts.BarlowCondensed500);
            resultsLabel.name = "resultsLabel";
            resultsLabel.Color = Colors.Workouts.White;
            SetResultsLabel(0);
        }

        /// <summary>
        /// The localized format receives the count as its first argument, and the label is
        /// re-trimmed so its size fits the new text.
        /// </summary>
        public void SetResultsLabel(int results) {
            resultsLabel.Text = string.Format(I18n.Workout.Get("searchResultsFormat"), results).ToUpper();
            resultsLabel.TrimSize();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            this.titleLabel.TrimSize();
            this.titleLabel.Layout(0, 0, 0, 0, SideInset, 80, 0, 0);
            // The close button is centred at x 80 in the left margin, level with the title.
            this.CloseButton.CenterX = 80;
            this.CloseButton.CenterY = this.titleLabel.CenterY;

            // Example with Width 1920: the search box is 1600 × 120 and starts at the title's left
            // edge, 48 below it. The input inside is inset 32 on every side, giving 1536 × 56.
            this.searchInputBackground.Size = new Vector2(this.Width - 2 * SideInset, 120);
            this.searchInputBackground.Position = new Vector2(this.titleLabel.Left, this.titleLabel.Bottom + 48);

            this.SearchInput.Size = new Vector2(this.searchInputBackground.Width - 2 * 32, this.searchInputBackground.Height - 2 * 32);
            this.SearchInput.Position = new Vector2(32, 32);

            this.resultsLabel.Left = SideInset;
            // The results label sits 80 below the search box, at the same SideInset from the left.
            this.resultsLabel.Top = this.searchInputBackground.Bottom + 80;
        }
    }
}
