/*
 * Shared base for a clickable career timeline row, 120 high, with a level icon, a career points
 * view, and one-unit separators at the top and bottom whose color each subclass supplies. SetState
 * stores the completed, current and in-progress flags and calls the virtual UpdateState. Here that
 * recolors the icon and the points; subclasses extend it and add their own children and layout.
 * Icons stay cleared and tinted to the row background until they load.
 */
using UnityEngine;
using Sydenor.UI.Common;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;

namespace Sydenor.UI.UserProfile.Career.Timeline
{
    public abstract class BaseCareerTimelineLevelView : UIButton
    {
        protected const float ReferenceHeight = 120;

        protected UICachedRawImageView levelIcon;
        protected CareerPointsView careerPointsView;
        protected UIView topSeparatorView;
        protected UIView bottomSeparatorView;

        public bool TopSeparatorHidden {
            get { return topSeparatorView.Hidden; }
            set { topSeparatorView.Hidden = value; }
        }
        public bool BottomSeparatorHidden {
            get { return bottomSeparatorView.Hidden; }
            set { bottomSeparatorView.Hidden = value; }
        }

        protected bool isCompleted;
        protected bool isCurrent;
        protected bool isInProgress;

        /// <summary>
        /// The component is added only if absent and removed only if present, so repeated sets do
        /// no harm. Unity's Destroy takes effect at the end of the frame, so the getter can still
        /// read true in that frame.
        /// </summary>
        public bool HasMouseOverPointer {
            get {
                return GetComponent<MouseOverPointer>() != null;
            }

            set {
                MouseOverPointer mouseOverPointer = GetComponent<MouseOverPointer>();
                if (value) {
                    if (mouseOverPointer == null) {
                        gameObject.AddComponent<MouseOverPointer>();
                    }
                } else {
                    if (mouseOverPointer != null) {
                        Destroy(mouseOverPointer);
                    }
                }
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            Height = ReferenceHeight;
            BackgroundColor = Colors.Clear;

            levelIcon = UIRect.Create<UICachedRawImageView>(transform);
            levelIcon.name = "levelIcon";
            levelIcon.Size = new Vector2(60, 60);
            levelIcon.Loaded = UpdateLevelIconColor;

            careerPointsView = UIRect.Create<CareerPointsView>(transform);
            careerPointsView.Space = 16;

            topSeparatorView = UIRect.Create<UIView>(transform);
            topSeparatorView.name = "topSeparatorView";
            // GetSeparatorColor runs inside this base Initialize, which a subclass reaches through
            // base.Initialize() before its own setup. An override must not rely on fields the
            // subclass sets later.
            topSeparatorView.BackgroundColor = GetSeparatorColor();
            topSeparatorView.Height = 1;

            bottomSeparatorView = UIRect.Create<UIView>(transform);
            bottomSeparatorView.name = "bottomSeparatorView";
            bottomSeparatorView.BackgroundColor = GetSeparatorColor();
            bottomSeparatorView.Height = 1;
        }

        protected abstract Color GetSeparatorColor();

        /// <summary>
        /// All three flags are replaced together before one UpdateState, so the colors never
        /// reflect a mix of old and new state.
        /// </summary>
        public void SetState(bool completed, bool currentLevel, bool inProgress)
        {
            isCompleted = completed;
            isCurrent = currentLevel;
            isInProgress = inProgress;
            UpdateState();
        }

        /// <summary>
        /// An icon that has not loaded yet is cleared and tinted at once, and Loaded applies the
        /// state color when it arrives. No layout is needed, since the icon's size and center are
        /// fixed.
        /// </summary>
        public void SetLevelIcon(string url)
        {
            levelIcon.Url = url;

            UpdateLevelIconColor();

        }

        public void SetCareerPoints(int points)
        {
            careerPointsView.Set(points);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Shows a start-to-end range instead of a single value; the width can change, so layout is
        /// requested.
        /// </summary>
        public void SetCareerPoints(int careerPointsStart, int careerPointsEnd)
        {
            careerPointsView.SetCareerPointsRange(careerPointsStart, careerPointsEnd);
            NeedsLayoutChildren = true;
        }

        protected virtual void UpdateState()
        {
            UpdateLevelIconColor();
            UpdateCareerPointsViewColor();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The icon is centered at x 60, so at 60 wide it spans 30 to 90.
            levelIcon.Center = new Vector2(60, Height / 2);
            topSeparatorView.Width = Width;
            topSeparatorView.Left = 0;
            topSeparatorView.Top = 0;

            bottomSeparatorView.Width = Width;
            bottomSeparatorView.Left = 0;
            bottomSeparatorView.Bottom = Height;
        }

        protected UILabel CreateValueLabel()
        {
            UILabel label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            label.VerticalOverflow = VerticalWrapMode.Truncate;
            label.Alignment = TextAnchor.MiddleRight;
            label.Font = Fonts.Workouts.Roboto500;
            label.FontSize = 24;
            return label;
        }

        protected string FormatDate(System.DateTime dateTimeUtc)
        {
            return Backend.Career.CareerHelper.FormatDate(dateTimeUtc);
        }

        /// <summary>
        /// A loaded icon is fully opaque when completed or current and at 48% alpha otherwise. An
        /// unloaded icon drops its texture and takes the row's clear background.
        /// </summary>
        private void UpdateLevelIconColor()
        {
            if (levelIcon.IsLoaded) {
                if (isCompleted || isCurrent) {
                    levelIcon.Color = Color.white;
                } else {
                    levelIcon.Color = new Color(1, 1, 1, 0.48f);
                }
            } else {
                levelIcon.Texture = null;
                levelIcon.Color = BackgroundColor;
            }
        }

        /// <summary>
        /// Completed and current gives the highlight color, completed only gives white, and any row
        /// not completed gives dimmed white, even if it is current.
        /// </summary>
        private void UpdateCareerPointsViewColor()
        {
            if (isCompleted) {
                if (isCurrent) {
                    careerPointsView.SetColor(Colors.Workouts.Jonquil);
                } else {
                    careerPointsView.SetColor(Colors.Workouts.White);
                }
            } else {
                careerPointsView.SetColor(Colors.Workouts.White40);
            }
        }
    }
}
