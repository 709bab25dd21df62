/*
 * The header drawn above the route grid: an upper-case title, a description, a close icon button
 * and a rounded search box. It creates its views in Initialize and places them in LayoutChildren.
 * The title, description and search box share a 160-point left inset, and the search box leaves
 * the same inset on the right. User actions are passed on through the three Action fields, which
 * the owning list view wires to itself and its controller.
 */
using Sydenor.Utils;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.Events;
using Sydenor.UI.Workout.Common;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
    public class RoutesFilterHeader: UIView
    {
        private const float SideInset = 160;
        private const string IconClosePath = "Images/Workouts/Icons/icon-close";

        // MARK: - Views
        private UILabel titleLabel;
        private UILabel descriptionLabel;
        private UIView searchInputBackground;

        /// <summary>
        /// Exposed so the owner can reach the controls directly; the callbacks below carry their
        /// events.
        /// </summary>
        public UIIconButton CloseButton { get; private set; }
        public UIInputField SearchInput { get; private set; }

        // MARK: - Callbacks
        public System.Action CloseButtonClicked;
        /// <summary>
        /// Unlike CloseButtonClicked, these two are invoked without a null check, so they must be
        /// assigned before the input can fire. RoutesListView assigns both in its Initialize.
        /// </summary>
        public System.Action<string> SearchTextChanged;
        public System.Action<bool> SearchEnterPressed;


        // MARK: - Methods
        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = "titleLabel";
            titleLabel.Text = I18n.Workout.Get("selectRouteLabel").ToUpper();
            titleLabel.Color = Colors.Workouts.White;

            descriptionLabel = LabelFactory.Create(transform, I18n.Workout.Get("selectRouteDescription"), 18, Fonts.Workouts.Roboto400);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Alignment = TextAnchor.UpperLeft;
            descriptionLabel.Color = Colors.Workouts.Light;

            CloseButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(IconClosePath));
            CloseButton.name = "CloseButton";
            CloseButton.OnClick.AddListener(() => { CloseButtonClicked?.Invoke(); });

            searchInputBackground = UIRect.Create<UIView>(transform);
            searchInputBackground.name = "searchInputBackground";
            searchInputBackground.BackgroundColor = Colors.Workouts.Surface;
            searchInputBackground.SetCornerRadius(16f);

            SearchInput = InputFieldFactory.Workouts.Create(searchInputBackground.transform);
            SearchInput.name = "SearchInput";
            SearchInput.PlaceholderText = I18n.Workout.Get("searchPlaceholder");
            SearchInput.SetCornerRadius(8f);
            SearchInput.OnValueChanged.AddListener(s => { SearchTextChanged.Invoke(s); });
            SearchInput.OnEnterPressed.AddListener(b => { SearchEnterPressed.Invoke(b); });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.TrimSize();
            titleLabel.Layout(0, 0, 0, 0, SideInset, 80, 0, 0);

            // The description wraps to at most 800 points wide and sits 48 below the title.
            descriptionLabel.TrimSize(800);
            descriptionLabel.Layout(0, 0, 0, 0, SideInset, titleLabel.Bottom + 48, 0, 0);

            // The close button is centred halfway into the left inset and lines up vertically with
            // the title.
            CloseButton.CenterX = 80;
            CloseButton.CenterY = titleLabel.CenterY;

            // The search box spans the width minus both 160 insets and sits 48 below the
            // description. The input inside is inset 32 on every side, so with a height of 120 the
            // field is 56 high.
            searchInputBackground.Size = new Vector2(Width - 320, 120);
            searchInputBackground.Position = new Vector2(descriptionLabel.Left, descriptionLabel.Bottom + 48);

            SearchInput.Size = new Vector2(searchInputBackground.Width - 64, searchInputBackground.Height - 64);
            SearchInput.Position = new Vector2(32, 32);
        }
    }
}
