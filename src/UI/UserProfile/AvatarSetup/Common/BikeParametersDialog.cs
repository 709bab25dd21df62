/*
 * Help dialog that explains the weight and aero ratings of bike parts, with a title and a
 * description for each, stacked under the dialog title. SetPreferredSize fixes the width and
 * derives the height from the measured labels. LayoutChildren then stacks the labels using those
 * measured sizes. The description heights set in SetPreferredSize decide where each following
 * label is placed.
 */
using PeldaRia.UI;
using Unity.VisualScripting;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common
{
    public class BikeParametersDialog : Workout.Dialogs.BaseDialog
    {
        private const int MinWidth = 520;
        private const int Inset = 32;

        private UILabel weightTitle;

        private UILabel weightDescription;

        private UILabel aeroTitle;

        private UILabel aeroDescription;

        protected override void Initialize()
        {
            base.Initialize();

            this.weightTitle = Factories.LabelFactory.Create(transform, 16, Fonts.Workouts.Roboto700);
            this.weightTitle.name = nameof(this.weightTitle);
            this.weightTitle.Color = Colors.Workouts.White;
            this.weightTitle.Text = I18n.General.Get("weight");

            this.weightDescription = Factories.LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto400);
            this.weightDescription.name = nameof(this.weightDescription);
            this.weightDescription.Alignment = TextAnchor.UpperLeft;
            this.weightDescription.Color = Colors.Workouts.White56;
            this.weightDescription.Text = I18n.General.Get("weightDescription");

            this.aeroTitle = Factories.LabelFactory.Create(transform, 16, Fonts.Workouts.Roboto700);
            this.aeroTitle.name = nameof(this.aeroTitle);
            this.aeroTitle.Color = Colors.Workouts.White;
            this.aeroTitle.Text = I18n.General.Get("aero");

            this.aeroDescription = Factories.LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto400);
            this.aeroDescription.name = nameof(this.aeroDescription);
            this.aeroDescription.Alignment = TextAnchor.UpperLeft;
            this.aeroDescription.Color = Colors.Workouts.White56;
            this.aeroDescription.Text = I18n.General.Get("aeroDescription");
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();

            this.titleLabel.TrimSize();

            this.weightTitle.TrimSize();
            this.aeroTitle.TrimSize();

            // The width is fixed at MinWidth (520), and both descriptions wrap to that width minus
            // the left and right insets, so longer text grows the dialog in height rather than
            // width.
            this.Width = MinWidth;
            this.weightDescription.TrimSize(this.Width - this.Insets.left - this.Insets.right);
            this.aeroDescription.TrimSize(this.Width - this.Insets.left - this.Insets.right);

            // The gap terms add up to 25 Gap units. Nine of them are the spacing LayoutChildren
            // puts between the stacked labels; the remaining 16 are not used between labels.
            Height = titleLabel.Height + weightTitle.Height + aeroTitle.Height +
                     weightDescription.Height + aeroDescription.Height +
                     Gap * 8 + Gap * 3 + Gap + Gap + Gap * 12;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            this.weightTitle.Left = this.titleLabel.Left;
            // Every label starts at the title's left edge. The title is followed by 3 Gap, each
            // title by 1 Gap before its description, and the weight block by 4 Gap before the aero
            // block.
            this.weightTitle.Top = this.titleLabel.Bottom + 3 * Gap;

            this.weightDescription.Left = this.titleLabel.Left;
            this.weightDescription.Top = this.weightTitle.Bottom + Gap;

            this.aeroTitle.Left = this.titleLabel.Left;
            this.aeroTitle.Top = this.weightDescription.Bottom + 4 * Gap;

            this.aeroDescription.Left = this.titleLabel.Left;
            this.aeroDescription.Top = this.aeroTitle.Bottom + Gap;
        }
    }
}
