/*
 * Turns the inherited challenge card into a congratulations card. Initialize hides the inherited
 * logo, stats, info label and buttons and removes their click listeners. It then adds a rounded
 * gradient background and three task images that start with a placeholder sprite. UpdateView sets
 * fixed localized texts and swaps in the three task image URLs only for a TrialChallengeItem with
 * exactly three tasks. LayoutChildren runs the base layout first and then overrides positions and
 * visibility for this card.
 */
using Caliburn.Micro;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class TrialChallengeCompletedView : TrialChallengeViewBase
    {
        private const string PlaceholderIconPath = "Images/Icons/tpch_placeholder";
        
        private UICachedImageView challengeImageLeft;
        private UICachedImageView challengeImageRight;
        private UICachedImageView challengeImageTop;
        private UIRawImageView background;

        protected override void Initialize()
        {
            base.Initialize();

            ProgressInfoLabel.Hidden = true;
            CareerPointsImage.Hidden = true;
            CareerPointsLabel.Hidden = true;
            LogoImage.Hidden = true;
            JoinButton.Hidden = true;
            DetailButton.Hidden = true;
            ChallengeProgressLabel.Hidden = true;
            NextRideButton.Hidden = true;
            
            // With all listeners removed, clicks on these hidden buttons reach none of the
            // inherited callbacks.
            NextRideButton.OnClick.RemoveAllListeners();
            JoinButton.OnClick.RemoveAllListeners();
            DetailButton.OnClick.RemoveAllListeners();

            BorderWidth = 2f;
            BorderColor = Colors.Workouts.Jonquil;
            SetCornerRadius(16f);
            
            Color[] gradientColors = {
                new Color32(112, 98, 38, 255),
                Colors.Black
            };
            
            // This is a 1x256 texture fading vertically from the first color to black. It is
            // stretched over the whole card in LayoutChildren.
            var gradTexture = Graphics2DUtils.CreateVerticalLinearGradientTexture(1, 256, gradientColors);
            
            background = UIRect.Create<UIRawImageView>(transform);
            background.name = "background";
            background.Texture = gradTexture;
            background.MaskChildren = true;
            background.SetCornerRadius(16);
            // As the first sibling, the background draws behind every other child, including those
            // created by the base Initialize.
            background.SetAsFirstSibling();

            challengeImageLeft = UIRect.Create<UICachedImageView>(transform);
            challengeImageLeft.Sprite = Resources.Load<Sprite>(PlaceholderIconPath);
            challengeImageLeft.name = "challengeImageLeft";
            challengeImageLeft.Size = new Vector2(80, 80);
            challengeImageLeft.Color = Colors.Gray;
            
            challengeImageRight = UIRect.Create<UICachedImageView>(transform);
            challengeImageRight.Sprite = Resources.Load<Sprite>(PlaceholderIconPath);
            challengeImageRight.name = "challengeImageRight";
            challengeImageRight.Size = new Vector2(96, 96);
            challengeImageRight.Color = Colors.LightGray;
            
            // This image is created last among the three, so it draws over the left and right
            // images where they overlap.
            challengeImageTop = UIRect.Create<UICachedImageView>(transform);
            challengeImageTop.Sprite = Resources.Load<Sprite>(PlaceholderIconPath);
            challengeImageTop.name = "challengeImageTop";
            challengeImageTop.Size = new Vector2(112, 112);
            
            TimeInfoLabel.HorizontalAlignment = HorizontalAlignmentOptions.Center;
            TimeInfoLabel.FontSize = 16;
            TimeInfoLabel.Color = Colors.White;
        }
        
        public override void UpdateView(ChallengeItem challenge)
        {
            TitleLabel.Text = I18n.Training.Get("congratulations");
            TimeInfoLabel.Text = I18n.Dashboard.Get("trialChallengeCongratsInfo");
            
            NeedsLayoutChildren = true;

            // The texts above are set even when this guard returns, so a non-trial item or a task
            // count other than 3 still shows the message with the placeholder images.
            if (!(challenge is TrialChallengeItem trial) || trial.Tasks == null || trial.Tasks.Count != 3)
            {
                return;
            }

            challengeImageLeft.Url = trial.Tasks[0].ImageUrl;
            challengeImageRight.Url = trial.Tasks[1].ImageUrl;
            challengeImageTop.Url = trial.Tasks[2].ImageUrl;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // This runs after the base layout, which may reset this flag, as ChallengeView's
            // layout does per platform.
            DetailButton.Hidden = true;
            
            background.Width = Width;
            background.Height = Height;
            background.Center = Center;

            // The largest image (112) sits just above the center. The left image (80) ends 18 left
            // of that center and drops 24, and the right image (96) starts 7 right of it and drops
            // 26, so the three overlap in a cluster.
            challengeImageTop.CenterY = CenterY - 3;
            challengeImageTop.CenterX = CenterX;
            challengeImageLeft.CenterY = challengeImageTop.CenterY + 24;
            challengeImageLeft.Right = challengeImageTop.CenterX - 18;
            challengeImageRight.CenterY = challengeImageTop.CenterY + 26;
            challengeImageRight.Left = challengeImageTop.CenterX + 7;
            
            TitleLabel.TrimSize();
            TitleLabel.CenterX = CenterX;
            TitleLabel.Top = 20;
            
            // The text is trimmed to 20 less than the card width and centered near the bottom
            // edge.
            TimeInfoLabel.TrimSize(Width - 20);
            TimeInfoLabel.CenterX = CenterX;
            TimeInfoLabel.CenterY = Bottom - 25;
        }
    }
}
