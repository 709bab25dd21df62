/*
 * Builds a section heading from a rounded, transparent holder view that contains a single label,
 * with a Selectable on the holder so it can take navigation focus. Initialize creates the parts
 * and must run before Set, which sizes the label to its text and makes the header 48 units taller
 * than the label on each side.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsListSectionHeaderView : UIRect
    {
        private const int Spacing = 48;

        public Selectable SelectableComponent { get; private set; }

        public UIView NavigationHolderView { get; private set; }

        public UILabel Label { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            NavigationHolderView = Create<UIView>(transform);

            Label = LabelFactory.Create(NavigationHolderView.transform, fontSize: 56, font: Fonts.Workouts.BarlowCondensed500);
            Label.Color = Colors.Workouts.White;

            NavigationHolderView.BackgroundColor = Colors.Clear;
            NavigationHolderView.SetCornerRadius(16f);

            SelectableComponent = NavigationHolderView.AddComponent<Selectable>();
        }

        public void Set(string title, float titleVerticalOffset, float titleHorizontalOffset)
        {
            Label.Text = title;

            Label.TrimSize();
            // Pads the trimmed label by 10 so the rounded holder, which copies this size, extends
            // slightly past the text.
            Label.Width += 10f;

            // Example: a 60-high label gives a header height of 60 + 2 × 48 = 156.
            Height = Label.Height + Spacing * 2;

            NavigationHolderView.Size = Label.Size;
            NavigationHolderView.Left = titleHorizontalOffset;
            NavigationHolderView.Top = titleVerticalOffset;
        }
    }
}
