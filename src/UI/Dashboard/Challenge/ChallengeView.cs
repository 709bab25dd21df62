/*
 * Drives one challenge card on the dashboard. Initialize builds every child once, UpdateView fills
 * them from a ChallengeItem and picks which buttons and labels are visible, and LayoutChildren
 * positions whatever UpdateView left visible. The three button listeners report the current
 * ChallengeId through the public Action callbacks, so a click always carries the id of the last
 * item passed to UpdateView. Visibility flags set in UpdateView decide the layout, so UpdateView
 * ends by requesting a new layout.
 */
using System;
using System.Linq;
using Sydenor;
using Sydenor.Backend.Career;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Models;
using Sydenor.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ButtonStyle = Sydenor.UI.Factories.ButtonStyle;
using ButtonSize = Sydenor.UI.Factories.ButtonSize;
using Button = UnityEngine.UI.Button;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengeView : UIView
    {
        private const string CareerPointsImagePath = "Images/Workouts/career-point";
        private const string ChallengeProgressIconPath = "Images/Icons/challenge-progress";
        
        /// <summary>
        /// Each callback receives ChallengeId as it is when the button is clicked, not as it was
        /// when the listener was attached. A null callback makes the click do nothing.
        /// </summary>
        public Action<int> RegisterButtonClicked { get; set; }
        public Action<int> OpenDetailButtonClicked { get; set; }
        public Action<int> NextRideButtonClicked { get; set; }
        
        public int ChallengeId { get; private set; }

        public UIButton JoinButton { get; private set; }
        public UIButton NextRideButton { get; private set; }
        public UIButton DetailButton { get; private set; }
        
        protected UILabel TitleLabel;
        protected UILabel TimeInfoLabel;
        protected UILabel ProgressInfoLabel;
        protected UICachedImageView LogoImage;
        protected UIImage CareerPointsImage;
        protected UILabel CareerPointsLabel;
        protected UIImageLabel ChallengeProgressLabel;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black80;
            
            TitleLabel = LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
            TitleLabel.name = "TitleLabel";
            TitleLabel.Color = Colors.White;
            TitleLabel.HorizontalAlignment = HorizontalAlignmentOptions.Left;
            TitleLabel.VerticalAlignment = VerticalAlignmentOptions.Top;
            // The title shrinks from 25 down to 19 and wraps before any remaining overflow is
            // truncated to fit the 248x60 box set in LayoutChildren.
            TitleLabel.OverflowMode = TextOverflowModes.Truncate;
            TitleLabel.FontSizeMax = 25;
            TitleLabel.FontSizeMin = 19;
            TitleLabel.EnableWordWrapping = true;
            TitleLabel.EnableAutoSizing = true;

            DetailButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("challengeDetail"), null, ButtonSize.Plain, ButtonStyle.Plain);
            DetailButton.name = "DetailButton";
            DetailButton.MinWidth = 0;
            DetailButton.LeftInset = 16;
            DetailButton.RightInset = 16;
            // The lambda reads the ChallengeId property at click time, so reusing this view for
            // another challenge needs no new listener.
            DetailButton.OnClick.AddListener(() =>
            {
                OpenDetailButtonClicked?.Invoke(ChallengeId);
            });
            
            JoinButton = ButtonFactory.CreateYellow(transform, I18n.Dashboard.Get("joinButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            JoinButton.name = "JoinButton";
            JoinButton.MinWidth = 0;
            JoinButton.LeftInset = 16;
            JoinButton.RightInset = 16;
            
            JoinButton.OnClick.AddListener(() =>
            {
                RegisterButtonClicked?.Invoke(ChallengeId);
            });
            
            NextRideButton = ButtonFactory.CreateYellow(transform, I18n.Dashboard.Get("challengeNextRideButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            NextRideButton.name = "NextRideButton";
            NextRideButton.MinWidth = 0;
            NextRideButton.LeftInset = 16;
            NextRideButton.RightInset = 16;

            NextRideButton.OnClick.AddListener(() =>
            {
                NextRideButtonClicked?.Invoke(ChallengeId);
            });
            
            LogoImage = UIRect.Create<UICachedImageView>(transform, "LogoImage");
            LogoImage.Size = new Vector2(94,94);
            
            TimeInfoLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            TimeInfoLabel.name = "TimeInfoLabel";
            TimeInfoLabel.Color = Colors.LightGray;
            
            ProgressInfoLabel = LabelFactory.Create(transform, I18n.Dashboard.Get("challengesYouAreRegistered"), 16, FontTypeFace.Proportional);
            ProgressInfoLabel.name = "ProgressInfoLabel";
            ProgressInfoLabel.Color = Colors.White;
            // It stays hidden until UpdateView picks a state. At that point it shows either the
            // completed text or the registered text.
            ProgressInfoLabel.Hidden = true;
            
            CareerPointsImage = UIRect.Create<UIImage>(transform);
            CareerPointsImage.name = "CareerPointsImage";
            CareerPointsImage.Sprite = Resources.Load<Sprite>(CareerPointsImagePath);
            CareerPointsImage.Size = new Vector2(14, 14);
            
            CareerPointsLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            CareerPointsLabel.name = "CareerPointsLabel";
            CareerPointsLabel.Color = Colors.White;
            
            ChallengeProgressLabel = ImageLabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            ChallengeProgressLabel.name = "ChallengeProgressLabel";
            ChallengeProgressLabel.Image.Sprite = Resources.Load<Sprite>(ChallengeProgressIconPath);
            ChallengeProgressLabel.Image.Size = new Vector2(14, 14);
            ChallengeProgressLabel.Space = 8f;
            ChallengeProgressLabel.Image.Color = Colors.White;
            ChallengeProgressLabel.Label.Color = Colors.White;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TitleLabel.Size = new Vector2(248, 60);
            TitleLabel.Left = 154;
            TitleLabel.Top = 62;
            
            DetailButton.SetPreferredWidth();
            DetailButton.Left = 24;
            DetailButton.Bottom = Height - 20;
            // This is reapplied on every layout, so a DetailButton.Hidden value set elsewhere is
            // overwritten here.
            DetailButton.Hidden = UIScreenUtil.Platform() == PlatformType.TvOS;
            
            JoinButton.SetPreferredWidth();
            // JoinButton and NextRideButton share the same right edge. Every UpdateView branch
            // leaves at most one of them visible.
            JoinButton.Right = Width - 24;
            JoinButton.Bottom = Height - 20;
            
            LogoImage.Left = 48;
            LogoImage.Top = 56;
            
            TimeInfoLabel.TrimSize();
            TimeInfoLabel.CenterX = Width / 2;
            TimeInfoLabel.CenterY = DetailButton.CenterY;

            ProgressInfoLabel.TrimSize();
            ProgressInfoLabel.CenterX = Width / 2;
            ProgressInfoLabel.Top = 20;
           
            NextRideButton.SetPreferredWidth();
            NextRideButton.Right = Width - 24;
            NextRideButton.CenterY = DetailButton.CenterY;
            
            // This builds the stats row at y 130 from left to right. For example, with a career
            // points label 30 wide, the image spans 154 to 168, the label spans 176 to 206, and
            // the progress label starts at 222. When career points are hidden, the progress label
            // starts at 154.
            var positionX = 154f;
            var positionY = 130f; 
            
            if (!CareerPointsLabel.Hidden)
            {
                CareerPointsLabel.TrimSize();
                
                CareerPointsImage.Left = positionX;
                CareerPointsImage.Top = positionY;

                CareerPointsLabel.CenterY = CareerPointsImage.CenterY;
                CareerPointsLabel.Left = CareerPointsImage.Right + 8f;

                positionX = CareerPointsLabel.Right + 16f;
            }
            
            if (!ChallengeProgressLabel.Hidden)
            {
                ChallengeProgressLabel.TrimSize();
                ChallengeProgressLabel.Left = positionX;
                ChallengeProgressLabel.Top = positionY;
            }
        }


        public virtual void UpdateView(ChallengeItem challenge)
        {
            ChallengeId = challenge.Id;
            
            LogoImage.Url = challenge.LogoUrl;
            TitleLabel.Text = challenge.Title;

            // For example, 2 finished out of 5 segments gives "2/5". With no segments the label is
            // hidden, and LayoutChildren then skips it.
            if (challenge.ChallengeSegments.IsNullOrEmpty())
            {
                ChallengeProgressLabel.Hidden = true;
            }
            else
            {
                ChallengeProgressLabel.Hidden = false;
                ChallengeProgressLabel.Text = $"{challenge.ChallengeSegments.Count(r => r.Finished)}/{challenge.ChallengeSegments.Count}";
            }

            if (challenge.Status == ChallengeStatus.Planned)
            {
                // TimeSpan.Days truncates toward zero, so 1 day and 23 hours gives 1, and a start
                // 10 hours away gives 0. Any value of 1 or less, including 0 and negatives once
                // the date has passed, uses the singular key.
                var timeLeft = challenge.DateFrom.Subtract(DateTime.Now).Days;
                
                TimeInfoLabel.Text = timeLeft > 1 ? I18n.Dashboard.Get("challengesStartInDays", timeLeft) : I18n.Dashboard.Get("challengesStartInDay", timeLeft);
            }
            else
            {
                var timeLeft = challenge.DateTo.Subtract(DateTime.Now).Days;
                
                TimeInfoLabel.Text = timeLeft > 1 ? I18n.Dashboard.Get("challengesDaysLeft", timeLeft) : I18n.Dashboard.Get("challengesDayLeft", timeLeft);
            }
            
            TimeInfoLabel.TrimSize(110);

            if (challenge.IsCompleted)
            {
                ProgressInfoLabel.Hidden = false;
                ProgressInfoLabel.Text = I18n.Dashboard.Get("challengesChallengeCompleted");
                JoinButton.Hidden = true;
                NextRideButton.Hidden = true;
            }
            else if (challenge.IsSigned)
            {
                // This is true whenever the segment list is non-empty, whatever their Finished
                // flags. NextRideButton then shows only if the challenge is not Planned, and the
                // registered text shows only when there are no segments.
                var hasNotFinishedSegment = !challenge.ChallengeSegments.IsNullOrEmpty();

                NextRideButton.Hidden = !hasNotFinishedSegment || challenge.Status == ChallengeStatus.Planned;
                
                ProgressInfoLabel.Hidden = hasNotFinishedSegment;
                ProgressInfoLabel.Text = I18n.Dashboard.Get("challengesYouAreRegistered");
                    
                JoinButton.Hidden = true;
            }
            else
            {
                ProgressInfoLabel.Hidden = true;
                JoinButton.Hidden = false;
                NextRideButton.Hidden = true;
            }
            
            // Zero points hides both the icon and the label. LayoutChildren checks the label's
            // Hidden flag to decide where the progress label starts.
            CareerPointsImage.Hidden = challenge.CareerPoints == 0;
            CareerPointsLabel.Hidden = CareerPointsImage.Hidden;
            CareerPointsLabel.Text = CareerHelper.FormatCareerPoints(challenge.CareerPoints);
            
            // This flag is set last, after every Text and Hidden change, because LayoutChildren
            // trims sizes and branches on those values.
            NeedsLayoutChildren = true;
        }
    }
}
