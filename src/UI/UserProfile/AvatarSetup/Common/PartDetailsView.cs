/*
 * Panel that shows one avatar part's title, description, and weight and aero ratings, plus a help
 * button and, in full-screen mode, either a price button or an owned label. Set loads a part
 * together with its buy callback, and the Fullscreen property switches between the compact and
 * full-screen layouts; both paths run SetBuyOwnedVisibility and request a layout pass.
 * LayoutChildren anchors everything on the weight rating view and stacks the other elements above
 * and below it, so the panel height and the full-screen flag decide where each element ends up.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Vector2 = UnityEngine.Vector2;
using Color = UnityEngine.Color;
using Resources = UnityEngine.Resources;
using Sprite = UnityEngine.Sprite;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common
{
    public class PartDetailsView : UIRect
    {
        private const string HelpButtonIconPath = "Images/Workouts/Icons/icon-help-fill";
        private const string CoinIconPath = "Images/Workouts/sydenor-coin";
        private const string BackgroundImagePath = "Images/Workouts/linear-gradient";
        
        /// <summary>
        /// The icon size is 4 Gap, the same value used for the title font size and the help button
        /// size.
        /// </summary>
        private const int RatingViewIconSize = 2 * Gap * 2;
        private const int RatingViewSpacing = 4;
        
        private UIImage background;

        private UILabel titleLabel;

        private UILabel descriptionLabel;

        private UILabel weightLabel;

        private UILabel aeroLabel;

        private Workout.Common.RatingView weightRatingView;

        private Workout.Common.RatingView aeroRatingView;

        private UILabel ownedLabel;

        private bool itemOwned;

        private bool fullscreen;

        public UIButton HelpButton { get; private set; }

        public UIButton BuyButton { get; private set; }

        /// <summary>
        /// Invoked by the help button's click listener; while it is null, a click does nothing.
        /// </summary>
        public Action HelpButtonAction { get; set; }

        public bool Fullscreen
        {
            get => this.fullscreen;
            set
            {
                // Assigning the current value is ignored, so no visibility update or layout pass
                // is triggered.
                if (value == this.fullscreen)
                    return;

                this.fullscreen = value;

                this.SetBuyOwnedVisibility();
                this.NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.background = this.CreateSubview<UIImage>();
            
            this.background.name = nameof(this.background);
            this.background.Sprite = Resources.Load<Sprite>(BackgroundImagePath);
            // The gradient does not take pointer events.
            this.background.ImageComponent.raycastTarget = false;
            
            this.titleLabel = LabelFactory.Create(transform, 2 * Gap * 2, Fonts.Workouts.Roboto700);
            this.titleLabel.name = nameof(this.titleLabel);
            this.titleLabel.Color = Colors.Workouts.White;
            this.titleLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            
            this.descriptionLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto400);
            this.descriptionLabel.name = nameof(this.descriptionLabel);
            this.descriptionLabel.Color = Colors.Workouts.Light;
            this.descriptionLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            this.descriptionLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;

            this.weightLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto700);
            this.weightLabel.name = nameof(this.weightLabel);
            this.weightLabel.Text = I18n.General.Get("weight");
            this.weightLabel.Color = Colors.Workouts.Light;
            
            this.aeroLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto700);
            this.aeroLabel.name = nameof(this.aeroLabel);
            this.aeroLabel.Text = I18n.General.Get("aero");
            this.aeroLabel.Color = Colors.Workouts.Light;
            
            this.weightRatingView = this.CreateSubview<Workout.Common.RatingView>();
            this.weightRatingView.name = nameof(this.weightRatingView);
            this.weightRatingView.IconSize = new Vector2(RatingViewIconSize, RatingViewIconSize);
            this.weightRatingView.Spacing = RatingViewSpacing;
            this.weightRatingView.FillColor = Colors.Workouts.Jonquil;
            this.weightRatingView.BaseColor = Colors.Workouts.White40;
            
            this.aeroRatingView = this.CreateSubview<Workout.Common.RatingView>();
            this.aeroRatingView.name = nameof(this.aeroRatingView);
            this.aeroRatingView.IconSize = new Vector2(RatingViewIconSize, RatingViewIconSize);
            this.aeroRatingView.Spacing = RatingViewSpacing;
            this.aeroRatingView.FillColor = Colors.Workouts.Jonquil;
            this.aeroRatingView.BaseColor = Colors.Workouts.White40;
            
            // Created with the coin icon on the left and then switched to the right. The text
            // stays empty until Set writes the price.
            this.BuyButton = ButtonFactory.Workouts.CreateMalachite(transform, "", Resources.Load<Sprite>(CoinIconPath), ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
            this.BuyButton.name = nameof(this.BuyButton);
            this.BuyButton.IconPosition = IconPosition.Right;
            this.BuyButton.Image.Size = new Vector2(24, 24);
            this.BuyButton.Image.Color = Colors.White;
            
            this.ownedLabel = LabelFactory.Create(transform, 24, Fonts.Workouts.Roboto700);
            this.ownedLabel.name = nameof(this.ownedLabel);
            this.ownedLabel.Text = I18n.General.Get("owned");
            this.ownedLabel.Color = Colors.Workouts.White80;

            this.HelpButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(HelpButtonIconPath));
            this.HelpButton.name = nameof(this.HelpButton);
            this.HelpButton.Size = new Vector2(2 * Gap * 2, 2 * Gap * 2);

            // The lambda reads HelpButtonAction at click time, so the action can be assigned or
            // replaced after Initialize.
            this.HelpButton.OnClick.AddListener(() => this.HelpButtonAction?.Invoke());
        }

        public void Set(Backend.Avatar.Model.AvatarPartItem part, Action<Backend.Avatar.Model.AvatarPartItem> buyButtonAction)
        {
            this.itemOwned = part.Owned;

            this.BuyButton.Text = part.Price.ToString();
            // Earlier listeners are removed so that a click buys only the part most recently
            // passed to Set, which the closure captures.
            this.BuyButton.OnClick.RemoveAllListeners();
            this.BuyButton.OnClick.AddListener(() => buyButtonAction(part));

            this.titleLabel.Text = part.Title;
            this.descriptionLabel.Text = part.Description;

            this.weightRatingView.SetRating(part.WeightRank);
            this.aeroRatingView.SetRating(part.AeroRank);

            this.SetBuyOwnedVisibility();
            this.NeedsLayoutChildren = true;
        }

        public void SetBackgroundColor(Color color)
        {
            this.background.Color = color;
        }

        private void SetBuyOwnedVisibility()
        {
            // Outside full screen both are hidden. In full screen, an unowned part shows the buy
            // button and an owned part shows the owned label.
            this.BuyButton.Hidden = !(this.Fullscreen && !this.itemOwned);
            this.ownedLabel.Hidden = !(this.Fullscreen && this.itemOwned);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            this.background.Size = Size;

            // Below 600 units of height, the title and description are hidden, leaving the
            // ratings, the help button and the buy button or owned label.
            var shortView = Height < 600;
            
            this.titleLabel.Hidden = shortView;
            this.descriptionLabel.Hidden = shortView;

            this.weightRatingView.TrimSize();
            // The weight ratings anchor the layout: left is 160 in full screen, otherwise 20 on a
            // short panel and 40 on a tall one. For example, a 500-high compact panel gives left
            // 20 and bottom 500 - 56 = 444.
            this.weightRatingView.Left = this.Fullscreen ? 160 : (shortView ? 20 : 40);
            this.weightRatingView.Bottom = Height - (this.Fullscreen ? 163 : 56);

            this.weightLabel.TrimSize();
            this.weightLabel.Left = this.weightRatingView.Left;
            this.weightLabel.Bottom = this.weightRatingView.Top - RatingViewSpacing;
            
            this.aeroRatingView.TrimSize();
            this.aeroRatingView.Left = this.weightRatingView.Right + 4 * Gap;
            this.aeroRatingView.Bottom = this.weightRatingView.Bottom;
            
            this.aeroLabel.TrimSize();
            this.aeroLabel.Left = this.aeroRatingView.Left;
            this.aeroLabel.Bottom = this.aeroRatingView.Top - RatingViewSpacing;

            // The description is sized and placed before the title because the title's bottom is
            // set from the description's top. Both wrap to 520 in full screen, or to the width
            // minus 10 Gap otherwise.
            this.descriptionLabel.TrimSize(this.Fullscreen ? 520 : this.Width - 10 * Gap);
            this.descriptionLabel.Left = this.weightRatingView.Left;
            this.descriptionLabel.Bottom = this.weightLabel.Top - 3 * Gap;

            this.titleLabel.TrimSize(this.Fullscreen ? 520 : this.Width - 10 * Gap);
            this.titleLabel.Left = this.weightRatingView.Left;
            this.titleLabel.Bottom = this.descriptionLabel.Top - 2 * Gap;

            // The buy button goes 5 Gap below the ratings, and the owned label 7 Gap below them,
            // indented 3 Gap. SetBuyOwnedVisibility keeps at most one of the two visible.
            this.BuyButton.SetPreferredWidth();
            this.BuyButton.Left = this.weightRatingView.Left;
            this.BuyButton.Top = this.weightRatingView.Bottom + 5 * Gap;

            this.ownedLabel.TrimSize();
            this.ownedLabel.Left = this.weightRatingView.Left + 3 * Gap;
            this.ownedLabel.Top = this.weightRatingView.Bottom + 7 * Gap;

            // The help button is centred vertically on the aero ratings, 4 Gap to their right.
            this.HelpButton.CenterY = this.aeroRatingView.CenterY;
            this.HelpButton.Left = this.aeroRatingView.Right + Gap * 4;
        }
    }
}
