/*
 * Base for a modal two-button dialog that asks the user to join a challenge. It uses a fixed
 * 600×512 layout: a rounded detail panel holding a logo, task text, title and career points, the
 * dialog title below that panel, and Skip and Join buttons along the bottom edge. LayoutChildren
 * lays out the contents of the info block and the buttons. It then hands placement of the panel
 * and info block to one of two abstract methods, chosen by the A/B testing group string.
 * Initialize sends a display analytics event and tags both buttons for analytics. The analytic
 * event manager is resolved from the IoC container in Awake.
 */
using Sydenor.Backend.AnalyticsNew;
using Sydenor.UI.Common;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Workout.Common;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Factories;
using Sydenor.Backend.Utils.Threading;
using Caliburn.Micro;
using NLog;

namespace Sydenor.UI.Dialog.Challenge
{
    public abstract class ChallengeJoinQuestionDialogBase : TwoButtonDialog
    {
        protected const int DialogWidth = 600;
        protected const int DialogHeight = 512;
        protected const int SideInset = 30;
        /// <summary>
        /// This is the height of the rounded detail panel. The dialog title is placed 48 below the
        /// panel's bottom.
        /// </summary>
        protected const int ChallengeDetailBackgroundHeight = 374;
        
        protected static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Read by LayoutChildren. "A" and "C" select LayoutChallengeInfoTop, and "B" selects
        /// LayoutChallengeViewTop. Any other value, including null, is logged as a warning and also
        /// selects LayoutChallengeViewTop.
        /// </summary>
        protected string abTestingGroup;
        protected UIView challengeDetailBackgroundView;
        protected UIRect challengeInfoRect;
        protected UICachedImageView challengeLogo;
        protected UILabel challengeTaskLabel;
        protected UILabel challengeTitleLabel;
        protected CareerPointsView careerPointsView;
        protected IAnalyticEventManager analyticEventManager;

        /// <summary>
        /// Called from LayoutChildren after the labels and points inside challengeInfoRect are
        /// positioned, and before the dialog title is placed relative to
        /// challengeDetailBackgroundView.Bottom.
        /// </summary>
        protected abstract void LayoutChallengeInfoTop();
        protected abstract void LayoutChallengeViewTop();

        protected override void Awake()
        {
            analyticEventManager = IoC.Get<IAnalyticEventManager>();
        }

        protected override Vector2 GetDialogSize() => new Vector2(DialogWidth, DialogHeight);

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateYellow(parent, I18n.Dashboard.Get("joinChallengeAndRideButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateTimeoutButton(parent, I18n.Dashboard.Get("skipButton"), 10, Colors.Workouts.White24);
        }

        protected override Vector2 GetDialogTitleSize() => new Vector2(DialogWidth, 30);

        protected override string GetDialogTitle() => I18n.Dashboard.Get("joinChallengeDialogTitle");

        protected override void Initialize()
        {
            base.Initialize();

            BlockEscape = true;
            Modal = true;

            BackgroundColor = Colors.Clear;

            challengeDetailBackgroundView = UIRect.Create<UIView>(transform);
            challengeDetailBackgroundView.name = nameof(challengeDetailBackgroundView);
            challengeDetailBackgroundView.Size = new Vector2(DialogWidth, ChallengeDetailBackgroundHeight);
            challengeDetailBackgroundView.SetCornerRadius(16);
            challengeDetailBackgroundView.BackgroundColor = Colors.Workouts.Surface;
            challengeDetailBackgroundView.BorderColor = Colors.Workouts.White16;
            challengeDetailBackgroundView.BorderWidth = 1;

            challengeInfoRect = UIRect.Create<UIRect>(challengeDetailBackgroundView.transform);
            challengeInfoRect.name = nameof(challengeInfoRect);
            // The info block spans the dialog width minus 30 on each side, and its height matches
            // the 94×94 logo.
            challengeInfoRect.Size = new Vector2(DialogWidth - 60, 94);

            challengeLogo = UIRect.Create<UICachedImageView>(challengeInfoRect.transform);
            challengeLogo.Size = new Vector2(94, 94);

            challengeTaskLabel = LabelFactory.Create(challengeInfoRect.transform, 16, Fonts.WorkSansBold);
            challengeTaskLabel.name = nameof(challengeTaskLabel);
            challengeTaskLabel.Color = Colors.Workouts.Light;

            challengeTitleLabel = LabelFactory.Create(challengeInfoRect.transform, 25, Fonts.WorkSansBold);
            challengeTitleLabel.name = nameof(challengeTitleLabel);
            challengeTitleLabel.Color = Colors.Workouts.White;

            careerPointsView = UIRect.Create<CareerPointsView>(challengeInfoRect.transform);
            careerPointsView.name = nameof(careerPointsView);
            careerPointsView.SetStyle(PointsViewBase.StyleType.Medium);
            careerPointsView.SetIconLocation(PointsViewBase.IconLocation.Left);

            dialogTitleLabel.Color = Colors.Workouts.White;
            dialogTitleLabel.FontSize = 25;

            // The display event is fire-and-forget: SendAsync's task goes to AsyncCall and is not
            // awaited, so Initialize does not wait for it to be sent.
            this.GetAnalytics().GetElementDisplayEvent("ChallengeJoinQuestionDialogView").SendAsync()
                .AsyncCall();

            // Each button gets an analytics name and an element id, so joins and skips are
            // reported separately.
            MainButton.GetAnalytics().Init("ChallengeJoinQuestion_Join", "ChallengeJoinQuestionDialog_MainButton");
            RightButton.GetAnalytics().Init("ChallengeJoinQuestion_Skip", "ChallengeJoinQuestionDialog_RightButton");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            challengeLogo.Position = Vector2.zero;

            // Each label is trimmed to its text before the next one is stacked on its bottom edge.
            // The task label sits at 6, the title 8 below it and the points 8 below that, and all
            // three start 16 to the right of the logo.
            challengeTaskLabel.TrimSize();
            challengeTaskLabel.Top = 6;
            challengeTaskLabel.Left = challengeLogo.Right + 16;

            challengeTitleLabel.TrimSize();
            challengeTitleLabel.Top = challengeTaskLabel.Bottom + 8;
            challengeTitleLabel.Left = challengeLogo.Right + 16;

            careerPointsView.TrimSize();
            careerPointsView.Top = challengeTitleLabel.Bottom + 8;
            careerPointsView.Left = challengeLogo.Right + 16;

            // The A/B group picks which subclass layout runs; the fallback keeps the dialog laid
            // out even for an unknown group.
            switch (abTestingGroup)
            {
                case "A":
                case "C":
                    LayoutChallengeInfoTop();
                    break;
                case "B":
                    LayoutChallengeViewTop();
                    break;
                default:
                    Log.Warn("Unexpected AB Testing group " + abTestingGroup);
                    LayoutChallengeViewTop();
                    break;
            }

            // set title label position
            dialogTitleLabel.CenterX = Width / 2;
            // Because the title is positioned from the panel's bottom, it is placed after the
            // subclass layout has moved the panel.
            dialogTitleLabel.Top = challengeDetailBackgroundView.Bottom + 48;

            // layout buttons
            MainButton.LeftInset = 40;
            MainButton.RightInset = 40;
            MainButton.SetPreferredWidth();

            RightButton.Space = 10;
            RightButton.SetPreferredWidth();

            // The two buttons are centered as a pair with a 16 gap. For example, Join at 200 and
            // Skip at 120 give 336; (600 − 336) / 2 = 132, so Skip spans 132–252 and Join starts
            // at 268.
            var buttonsWidth = MainButton.Width + 16 + RightButton.Width;
            var remainingSpace = (DialogWidth - buttonsWidth) / 2;
            RightButton.Left = remainingSpace;
            // Both buttons rest on the dialog's bottom edge.
            RightButton.Bottom = DialogHeight;

            MainButton.Left = RightButton.Right + 16;
            MainButton.Bottom = DialogHeight;
        }
    }
}
