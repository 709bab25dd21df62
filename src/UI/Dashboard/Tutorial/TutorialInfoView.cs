/*
 * Shows a tutorial callout for one step: a white rounded background, a pointer arrow, title,
 * description, Next and Skip buttons and page indicators. Labels, buttons and page control are
 * created under the background, while the background and pointer sit directly under this view. The
 * owner calls Initialize(tutorialSteps) once, then Set for each step. Set fills the text, sets the
 * page, derives the height from the description, and requests a layout. LayoutChildren applies
 * ViewWidth and places the children; LayoutPointer turns and places the arrow on the requested
 * side, using the view's current Width and Height.
 */
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class TutorialInfoView : TutorialInfoViewBase
    {
        public enum PointerLocation
        {
            Left,
            Right,
            Top,
            Bottom
        }
        
        private const string PointerPath = "Images/info_panel_pointer";

        private const int DefaultViewWidth = 314 ;
        private const int Inset = 18 ;

        private int viewWidth = DefaultViewWidth;
        private UIView background;
        private UIImage pointer;

        public UIButton SkipButton { get; private set; }

        /// <summary>
        /// Changing the width only marks the layout dirty; the new value takes effect in
        /// LayoutChildren, which copies it into Width.
        /// </summary>
        public int ViewWidth
        {
            get => viewWidth;
            set
            {
                if (viewWidth == value)
                    return;

                viewWidth = value ;
                NeedsLayoutChildren = true;
            }
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            // Created before the Create* helpers run, because GetParent returns this background's
            // transform for them.
            background = UIView.Create<UIView>(transform);
            background.name = "background";
            background.SetCornerRadius(16);
            background.BackgroundColor = Colors.White;
            
            pointer = UIView.Create<UIImage>(transform);
            pointer.name = "pointer";
            pointer.Sprite = Resources.Load<Sprite>(PointerPath);
            pointer.Size = new Vector2(14, 50);

            CreateTitle();
            CreateDescription();
            CreateNextButton();

            SkipButton = ButtonFactory.Workouts.CreateDashboardTutorialButton(background.transform, I18n.General.Get("skipButton"), Colors.Workouts.White8, Colors.Workouts.Black40, true);
            SkipButton.name = $"{nameof(SkipButton)}";
            // The analytics page callback reads the page control when the event is recorded, so it
            // reports the step shown at that moment.
            SkipButton.GetAnalytics().Init("Dashboard_TutorialSkip", $"{nameof(TutorialInfoView)}_{nameof(SkipButton)}").WithCurrentPageFnc(() => GetPage());

            CreatePageControl();
        }

        protected override Transform GetParent() => background.transform;

        public void Initialize(int tutorialSteps)
        {
            pageControl.PageCount = tutorialSteps;
            pageControl.TrimSize();
        }
        
        public void Set(string title, string description, int index)
        {
            titleLabel.Text = title;
            descriptionLabel.Text = description;
            
            // The indicators only show progress; tapping them does not change the step.
            pageControl.Interactable = false;
            pageControl.CurrentPage = index;

            AdjustHeight();
            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Every side reads Width and Height at call time, so the result depends on the size
        /// already set by Set and LayoutChildren. Example with Width 314 and the 14×50 pointer: Top
        /// places it at x 182, y 12; Bottom at x 132, y -(Height+12).
        /// </summary>
        public void LayoutPointer(PointerLocation location)
        {
            pointer.CenterY = Height / 2 ;

            switch (location)
            {
                case PointerLocation.Top:
                    pointer.RectTransform.localRotation = Quaternion.Euler(0, 0, 270);
                    pointer.RectTransform.localPosition = new Vector3(Width / 2 + pointer.Height / 2, pointer.Width - 2);
                    break;
                case PointerLocation.Bottom:
                    pointer.RectTransform.localRotation = Quaternion.Euler(0, 0, 90);
                    pointer.RectTransform.localPosition = new Vector3(Width / 2 - pointer.Height / 2, -(Height + (pointer.Width - 2)));
                    break;
                case PointerLocation.Right:
                    pointer.RectTransform.localRotation = Quaternion.Euler(0, 180, 0);
                    pointer.CenterY = Height / 2;
                    pointer.Left = background.Right + pointer.Width - 2;
                    break;
                // Left and any other value. The unrotated arrow's right edge overlaps the
                // background by 2 units.
                default:
                    pointer.RectTransform.localRotation = Quaternion.identity;
                    pointer.CenterY = Height / 2;
                    pointer.Right = background.Left + 2;
                    break;
            }
        }
        
        /// <summary>
        /// Measures the wrapped description against the current Width less both insets. The fixed
        /// 121 covers everything else, so a description 60 tall gives a view 181 tall.
        /// </summary>
        private void AdjustHeight()
        {
			descriptionLabel.TrimSize(Width - Inset - Inset);
			Height = descriptionLabel.Height + 121;
        }

        protected override void LayoutChildren()
        {
            // Width must be set first, because the title width and the button positions below are
            // derived from it.
            Width = ViewWidth;
            
            background.Width = ViewWidth;
            background.Height = Height;

            titleLabel.TrimSize(Width - Inset - Inset);
            titleLabel.Height = 37;
            titleLabel.Position = new Vector2(Inset, Inset);
            
            descriptionLabel.Left = Inset;
			descriptionLabel.Top = titleLabel.Bottom + 11;

            NextButton.SetPreferredWidth();
            NextButton.Bottom = Height - Inset;
            // Aligning to the description's right edge keeps the button inside the same 18-unit
            // right inset as the text.
            NextButton.Right = descriptionLabel.Right;

            SkipButton.SetPreferredWidth();
            SkipButton.Bottom = NextButton.Bottom;
            // Skip sits 11 units left of Next, on the same bottom line.
            SkipButton.Right = NextButton.Left - 11;

            pageControl.Left = Inset;
            pageControl.CenterY = NextButton.CenterY;
            base.LayoutChildren();
        }
    }
}
