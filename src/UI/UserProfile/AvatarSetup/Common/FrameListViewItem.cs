/*
 * List row for a bike frame part that adds weight and aero ratings to the generic part row, each
 * shown as an icon rating with a label above it. SetPart feeds the part's WeightRank and AeroRank
 * into the two rating views. LayoutChildren first lets the base row lay out its content, then
 * moves the title and description and pins both rating groups to the bottom of the content view.
 */
using PeldaRia.UI;
using Vector2 = UnityEngine.Vector2;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common
{
    public class FrameListViewItem : PartListViewItem
    {
        /// <summary>
        /// The `new` keyword hides the base constants. Code that refers to FrameListViewItem gets
        /// its own recycle id and a 252-unit row height, while code going through PartListViewItem
        /// still sees the base values.
        /// </summary>
        public new const string ItemRecycleId = "FrameListItem";
        private const int RatingViewIconSize = 24;
        private const int RatingViewSpacing = 4;
        public new const int ViewHeight = 252;

        private UILabel weightLabel;

        private UILabel aeroLabel;

        private Workout.Common.RatingView weightRatingView;

        private Workout.Common.RatingView aeroRatingView;

        private Backend.Avatar.Model.AvatarPartItem part;

        protected override void Initialize()
        {
            base.Initialize();

            this.weightLabel = Factories.LabelFactory.Create(this.contentView.transform, 18, Fonts.Workouts.Roboto700);
            this.weightLabel.name = nameof(this.weightLabel);
            this.weightLabel.Text = I18n.General.Get("weight");
            this.weightLabel.Color = Colors.Workouts.Light;

            this.weightRatingView = this.contentView.CreateSubview<Workout.Common.RatingView>();
            this.weightRatingView.name = nameof(this.weightRatingView);
            this.weightRatingView.FillColor = Colors.Workouts.Jonquil;
            this.weightRatingView.BaseColor = Colors.Workouts.White40;
            this.weightRatingView.IconSize = new Vector2(RatingViewIconSize, RatingViewIconSize);
            this.weightRatingView.Spacing = RatingViewSpacing;

            this.aeroLabel = Factories.LabelFactory.Create(this.contentView.transform, 18, Fonts.Workouts.Roboto700);
            this.aeroLabel.name = nameof(this.aeroLabel);
            this.aeroLabel.Text = I18n.General.Get("aero");
            this.aeroLabel.Color = Colors.Workouts.Light;

            this.aeroRatingView = this.contentView.CreateSubview<Workout.Common.RatingView>();
            this.aeroRatingView.name = nameof(this.aeroRatingView);
            this.aeroRatingView.FillColor = Colors.Workouts.Jonquil;
            this.aeroRatingView.BaseColor = Colors.Workouts.White40;
            this.aeroRatingView.IconSize = new Vector2(RatingViewIconSize, RatingViewIconSize);
            this.aeroRatingView.Spacing = RatingViewSpacing;
        }

        private void SetRatings(int weightRating, int aeroRating)
        {
            this.weightRatingView.SetRating(weightRating);
            this.aeroRatingView.SetRating(aeroRating);
        }

        public override void SetSelected(bool selected)
        {
            base.SetSelected(selected);
            // The badge stays hidden unless the row is both selected and owned, the same rule
            // UpdateSelected applies in the base row.
            this.selectedView.Hidden = !selected || !this.owned;
        }

        /// <summary>
        /// Only the two ranks are read from the part here.
        /// </summary>
        public void SetPart(Backend.Avatar.Model.AvatarPartItem part)
        {
            this.part = part;
            this.SetRatings(part.WeightRank, part.AeroRank);
        }


        protected override float GetMaxDescriptionLabelRight()
        {
            // Keeps the description a further 4 Gap clear of the base limit, which is the badge's
            // left edge minus 4 Gap once the badge exists.
            return base.GetMaxDescriptionLabelRight() - Gap * 4;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            this.titleLabel.Top = Gap * 3;
            // The title moves to 23 Gap from the left and 3 Gap from the top, overriding the base
            // position; the description follows 2 Gap below it at the same left edge.
            this.titleLabel.Left = Gap * 23;

            // Heights above 68 are clipped, so a long description cannot reach into the rating
            // rows at the bottom.
            if (this.descriptionLabel.Height > 68)
                this.descriptionLabel.Height = 68; // Max two lines

            this.descriptionLabel.Top = this.titleLabel.Bottom + Gap * 2;
            this.descriptionLabel.Left = this.titleLabel.Left;

            this.weightRatingView.TrimSize();
            this.weightRatingView.Left = this.descriptionLabel.Left;
            // Both rating views sit 3 Gap above the content view's bottom, with the aero group 7
            // Gap to the right of the weight group. Each label sits RatingViewSpacing (4 units)
            // above its rating view.
            this.weightRatingView.Bottom = this.contentView.Height - Gap * 3;

            this.weightLabel.TrimSize();
            this.weightLabel.Left = this.weightRatingView.Left;
            this.weightLabel.Bottom = this.weightRatingView.Top - RatingViewSpacing;
            
            this.aeroRatingView.TrimSize();
            this.aeroRatingView.Left = this.weightRatingView.Right + Gap * 7;
            this.aeroRatingView.Bottom = this.contentView.Height - Gap * 3;
            
            this.aeroLabel.TrimSize();
            this.aeroLabel.Left = this.aeroRatingView.Left;
            this.aeroLabel.Bottom = this.aeroRatingView.Top - RatingViewSpacing;
        }
    }
}
