/*
 * Builds and lays out a workout detail screen: title and description, an optional target-FTP input
 * for FTP tests, duration/TSS/FTP info views, route info with start and change-route buttons, a
 * workout profile, an effort history list and a grid of similar workouts. Initialize creates the
 * fixed controls once under the scroll view content, and SetWorkout, SetWorkoutEfforts and
 * SetSimilarWorkouts fill or rebuild them and set NeedsLayoutChildren. LayoutChildren then stacks
 * every section top to bottom and sets the content height. User actions are passed to the
 * WorkoutDetailScreenController added in Awake. The controller calls back through the public Show
 * and Set methods, and each dialog field is non-null only while that dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Sydenor.UI.Dialog.Marketing;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Challenge;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Common.Cards;
using Sydenor.UI.Workout.Dialogs;
using Sydenor.UI.Workout.SelectWorkout;
using Sydenor.Utils;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils;
using PeldaRia.Utils.Formatters;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Unity.Services.RemoteConfig;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class WorkoutDetailScreenBase : BaseWorkoutDetailScreen
    {
        #region Constant fields
        private const string ChevronIconPath = "Images/Workouts/Icons/icon-chevron";
        private const string PencilIconPath = "Images/Workouts/Icons/icon-pencil";
        private const int DescriptionLabelMaxWidth = 800;
        private const int InfoViewsSpacing = 24;
        private const int VerticalSpacing = 80;
        private const int SimilarWorkoutsGridVerticalSpacing = 48;
        private const int SimilarWorkoutsGridHorizontalSpacing = 48;
        private const int ContentLeftOffset = 160;
        private const int DescriptionSpacing = 48;
        private const int SectionLabelSpacing = 48;
        private const int SimilarWorkoutCardWidth = 364;
        #endregion

        #region Fields
        /// <summary>
        /// Added as a component in Awake, it receives every user action from this screen: start,
        /// change route, FTP edits and similar-workout selection.
        /// </summary>
        public WorkoutDetailScreenController Controller { get; private set; }
        #endregion

        #region Prefab fields
        protected UIButton startWorkoutButton;
        protected UIButton changeRouteButton;
        protected UIInputField targetFtpInputField;
        protected RouteInfoView routeInfoView;
        protected WorkoutProfileView workoutProfileView;
        protected BaseDialog notEnoughSpaceDialog;
        protected BaseDialog trainingPlanNotJoinedDialog;
        protected ChangeFtpDialog changeFtpDialog;
        protected MarketingDialogBase LimitedAccessDialog;
        protected readonly List<WorkoutEffortView> effortViews = new List<WorkoutEffortView>();
        protected readonly List<WorkoutCardSmall> similarWorkoutsCards = new List<WorkoutCardSmall>();
        protected WorkoutDetailLabelButtonView workoutFtpView;
        #endregion

        #region Runtime fields
        private WorkoutDetailLabelView workoutDurationView;
        private WorkoutDetailLabelView workoutTssView;
        private UILabel targetFtpLabel;
        private UILabel targetFtpErrorMessageLabel;
        private UILabel effortHistoryLabel;
        private UILabel similarWorkoutsLabel;
        #endregion

        #region Properties
        public override string DisplayName => I18n.Workout.Get("workoutDetailScreenName").ToUpper();
        #endregion

        #region Methods
        /// <summary>
        /// Runs the base setup first, then attaches the controller to the same GameObject so
        /// Controller is available to later callbacks.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<WorkoutDetailScreenController>();
        }

        /// <summary>
        /// Every control is parented to the scroll view content, so it scrolls with the page and
        /// LayoutChildren only positions it. The target-FTP label, input and error label and the
        /// TSS view start hidden. SetWorkout shows the FTP controls only for FTP tests.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;
            targetFtpLabel = LabelFactory.Create(ContentScrollView.Content.transform, 18, Fonts.Workouts.Roboto400);
            targetFtpLabel.name = nameof(targetFtpLabel);
            targetFtpLabel.Text = I18n.Workout.Get("targetFtpInWatts");
            targetFtpLabel.Color = Colors.Workouts.Light;
            targetFtpLabel.TrimSize();
            targetFtpLabel.Hidden = true;
            targetFtpInputField = InputFieldFactory.Workouts.Create(ContentScrollView.Content.transform);
            targetFtpInputField.name = nameof(targetFtpInputField);
            targetFtpInputField.ContentType = TMP_InputField.ContentType.IntegerNumber;
            targetFtpInputField.Size = new Vector2(365, 56);
            targetFtpInputField.OnValueChanged.AddListener(OnTargetFtpInputFieldValueChanged);
            targetFtpInputField.Hidden = true;
            targetFtpErrorMessageLabel = LabelFactory.Create(ContentScrollView.Content.transform, 18, Fonts.Workouts.Roboto400);
            targetFtpErrorMessageLabel.name = nameof(targetFtpErrorMessageLabel);
            // The error text is formatted with the allowed FTP range from UserData.MmdFtp, so the
            // message matches the Min and Max bounds.
            targetFtpErrorMessageLabel.Text = string.Format(I18n.Workout.Get("targetFtpOutOfRangeErrorMessage"), UserData.MmdFtp.Min, UserData.MmdFtp.Max);
            targetFtpErrorMessageLabel.Color = Colors.Workouts.ImperialRed;
            targetFtpErrorMessageLabel.TrimSize();
            targetFtpErrorMessageLabel.Hidden = true;
            workoutDurationView = UIRect.Create<WorkoutDetailLabelView>(ContentScrollView.Content.transform);
            workoutFtpView = UIRect.Create<WorkoutDetailLabelButtonView>(ContentScrollView.Content.transform, "workoutFtpView");
            workoutTssView = UIRect.Create<WorkoutDetailLabelView>(ContentScrollView.Content.transform);
            workoutTssView.Hidden = true;
            startWorkoutButton = ButtonFactory.Workouts.CreateMalachite(ContentScrollView.Content.transform, I18n.Workout.Get("startWorkout"),
                Resources.Load<Sprite>(ChevronIconPath), ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain,
                PeldaRia.UI.IconPosition.Right);
            startWorkoutButton.name = nameof(startWorkoutButton);
            startWorkoutButton.Image.Color = Colors.Workouts.Black;
            startWorkoutButton.Image.Size = new Vector2(24, 24);
            startWorkoutButton.Space = 8;
            startWorkoutButton.LeftInset = 16;
            startWorkoutButton.SetPreferredWidth();
            // Starting from an inactive training plan first asks for confirmation through a
            // dialog. Otherwise the controller runs its challenge check and calls
            // StartWorkoutAction when that check completes.
            startWorkoutButton.OnClick.AddListener(() =>
            {
                if (Controller.FromInactiveTrainingPlan())
                {
                    ShowTrainingPlanNotJoinedDialog();
                }
                else
                {
                    Controller.CheckForWorkoutChallenge(() => StartWorkoutAction());
                }
            });
            changeRouteButton = ButtonFactory.Workouts.CreateBlack(ContentScrollView.Content.transform, I18n.Workout.Get("changeRoute"),
                null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, PeldaRia.UI.IconPosition.Left);
            changeRouteButton.name = nameof(changeRouteButton);
            changeRouteButton.SetPreferredWidth();
            changeRouteButton.OnClick.AddListener(Controller.ChangeRoute);
            routeInfoView = UIRect.Create<RouteInfoView>(ContentScrollView.Content.transform);
            routeInfoView.name = nameof(routeInfoView);
            // The route view reports low storage back to this screen, and the screen controller
            // gets the same route controller so both act on one route state.
            routeInfoView.Controller.NotEnoughSpaceForVideoDownloadAction = ShowNotEnoughSpaceDialog;
            Controller.RouteInfoViewController = routeInfoView.Controller;
            workoutProfileView = UIRect.Create<WorkoutProfileView>(ContentScrollView.Content.transform, "workoutProfileView");
        }

        /// <summary>
        /// An FTP test with a known target FTP shows the editable target input in place of the
        /// read-only FTP view. Any other workout, or a null targetFtp, shows the FTP view with a
        /// pencil icon that opens the change-FTP dialog. The profile is drawn at a fixed 1600 by
        /// 457 size, and the method marks the layout dirty so the next layout pass places the
        /// changed views.
        /// </summary>
        public virtual void SetWorkout(WorkoutData workout, int? targetFtp)
        {
            TitleLabel.Text = workout.Name;
            TitleLabel.TrimSize();
            DescriptionLabel.Text = workout.Description;
            DescriptionLabel.TrimSize(DescriptionLabelMaxWidth);
            if (workout.IsFtpTest() && targetFtp != null)
            {
                targetFtpLabel.Hidden = false;
                targetFtpInputField.Hidden = false;
                targetFtpInputField.Text = targetFtp.Value.ToString();
                workoutFtpView.Hidden = true;
            }
            else
            {
                targetFtpLabel.Hidden = true;
                targetFtpInputField.Hidden = true;
                workoutFtpView.Hidden = false;
            }
            workoutDurationView.SetTitles(I18n.Workout.Get("duration"), I18n.Workout.Get("withoutCooldownLabel"));
            workoutDurationView.SetContent(TimeFormatter.Format(workout.Duration, TimeFormat.Style1));
            workoutFtpView.SetTitles(I18n.Workout.Get("yourFtp"), null);
            workoutFtpView.SetContent(Units.FormatPower(Controller.UserFtp), PencilIconPath, ShowChangeFtpDialog);
            workoutTssView.SetTitles(I18n.Workout.Get("tss").ToUpper(), I18n.Workout.Get("trainingStressScore"));
            workoutTssView.SetContent(Units.TssFormatter.Format(workout.Tss, UnitFormat.Style1));
            workoutProfileView.Set(workout, 1600, 457);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Refreshes only the FTP text from Controller.UserFtp through the one-argument SetContent
        /// overload, for use after the FTP value changes.
        /// </summary>
        public void UpdateFtpView()
        {
            workoutFtpView.SetContent(Units.FormatPower(Controller.UserFtp));
        }

        /// <summary>
        /// Old effort views and the section label are destroyed first, so calling this again
        /// replaces the list rather than appending to it. A null or empty list leaves the section
        /// absent, and LayoutChildren then skips it because effortHistoryLabel is null.
        /// </summary>
        public virtual void SetWorkoutEfforts(List<WorkoutEffortData> efforts)
        {
            ClearEffortsViews();
            if (efforts.IsNullOrEmpty())
            {
                return;
            }
            effortHistoryLabel = LabelFactory.Create(ContentScrollView.Content.transform, 56, Fonts.Workouts.BarlowCondensed500);
            effortHistoryLabel.name = nameof(effortHistoryLabel);
            effortHistoryLabel.Color = Colors.White;
            effortHistoryLabel.Text = I18n.Workout.Get("effortHistory").ToUpper();
            effortHistoryLabel.TrimSize();
            foreach (var effort in efforts)
            {
                var view = UIRect.Create<WorkoutEffortView>(ContentScrollView.Content.transform);
                view.Set(effort);
                effortViews.Add(view);
            }
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// True shows the error label and gives the input a red border. False restores the muted
        /// border and hides the label. The deselect listener then sets the border width to 1 when
        /// the error is shown and 0 when it is not.
        /// </summary>
        public void ShowTargetFtpErrorMessage(bool show)
        {
            if (show)
            {
                targetFtpInputField.BorderColor = Colors.Workouts.ImperialRed;
            }
            else
            {
                targetFtpInputField.BorderColor = Colors.Workouts.White24;
            }

            targetFtpErrorMessageLabel.Active = show;

            targetFtpInputField.OnDeselected.AddListener((input) =>
            {
                input.BorderWidth = show ? 1 : 0;
            });
        }

        /// <summary>
        /// The non-null check keeps a second dialog from stacking while one is open.
        /// HideNotEnoughSpaceDialog clears the field, so a later call builds a fresh dialog.
        /// </summary>
        public virtual void ShowNotEnoughSpaceDialog()
        {
            if (notEnoughSpaceDialog != null)
            {
                return;
            }
            notEnoughSpaceDialog = UIRect.Create<BaseDialog>();
            notEnoughSpaceDialog.SetTitle(I18n.Other.Get("videoNotEnoughSpaceDialogTitle").ToUpper());
            notEnoughSpaceDialog.SetMessage(I18n.Other.Get("videoNotEnoughSpaceDialogText"));

            var cancelAction = new DialogAction(I18n.Workout.Get("cancel"), DialogActionStyle.Cancel, HideNotEnoughSpaceDialog);
            // The manage action opens the video manager through the route view controller, so the
            // user can free space, and then closes this dialog.
            var manageAction = new DialogAction(I18n.General.Get("manageButton"), DialogActionStyle.Default, () =>
            {
                routeInfoView.Controller.ShowVideoManager();
                HideNotEnoughSpaceDialog();
            });

            notEnoughSpaceDialog.AddAction(cancelAction);
            notEnoughSpaceDialog.AddAction(manageAction);
            notEnoughSpaceDialog.SetPreferredSize();

            ShowDialog(notEnoughSpaceDialog);
        }

        /// <summary>
        /// The same open-once guard is used here as for the storage dialog. Confirming hides the
        /// dialog before running the same challenge check and start sequence as the start button.
        /// </summary>
        protected virtual void ShowTrainingPlanNotJoinedDialog()
        {
            if (trainingPlanNotJoinedDialog != null)
            {
                return;
            }
            trainingPlanNotJoinedDialog = UIRect.Create<BaseDialog>("trainingPlanNotJoinedDialog");
            trainingPlanNotJoinedDialog.SetTitle(I18n.Workout.Get("startWorkout").ToUpper());
            trainingPlanNotJoinedDialog.SetMessage(I18n.Workout.Get("trainingPlanNotJoinedDialogText"));

            var cancelAction = new DialogAction(I18n.Workout.Get("cancel"), DialogActionStyle.Cancel, HideTrainingPlanNotJoinedDialog);
            var startWorkoutAction = new DialogAction(I18n.Workout.Get("startWorkout"), DialogActionStyle.Default, () =>
            {
                HideTrainingPlanNotJoinedDialog();
                Controller.CheckForWorkoutChallenge(() => StartWorkoutAction());
            });

            trainingPlanNotJoinedDialog.AddAction(cancelAction);
            trainingPlanNotJoinedDialog.AddAction(startWorkoutAction);
            trainingPlanNotJoinedDialog.SetPreferredSize();

            ShowDialog(trainingPlanNotJoinedDialog);
        }

        /// <summary>
        /// The dialog is seeded with the controller's estimated FTP and its current user FTP. Save
        /// passes the dialog's edited value to Controller.SaveFtp before closing, and Cancel only
        /// closes.
        /// </summary>
        protected virtual void ShowChangeFtpDialog()
        {
            if (changeFtpDialog != null)
            {
                return;
            }
            changeFtpDialog = UIRect.Create<ChangeFtpDialog>("changeFtpDialog");
            changeFtpDialog.SetTitle(I18n.Workout.Get("editFtp"));
            changeFtpDialog.SetMessage(I18n.Workout.Get("editFtpDescription"));
            changeFtpDialog.SetEstimatedFtp(Controller.EstimatedFtp);
            changeFtpDialog.Ftp = Controller.UserFtp;

            var cancelAction = new DialogAction(I18n.Workout.Get("cancel"), DialogActionStyle.Cancel, HideChangeFtpDialog);
            var saveAction = new DialogAction(I18n.Other.Get("save"), DialogActionStyle.Default, () =>
            {
                Controller.SaveFtp(changeFtpDialog.Ftp);
                HideChangeFtpDialog();
            });

            changeFtpDialog.AddAction(cancelAction);
            changeFtpDialog.AddAction(saveAction);
            changeFtpDialog.SetPreferredSize();

            ShowDialog(changeFtpDialog);
        }

        /// <summary>
        /// No open-once guard exists here, so each call replaces LimitedAccessDialog with a newly
        /// created dialog. Data and button callbacks are assigned after the dialog is shown, and
        /// both callbacks clear the field when the dialog closes.
        /// </summary>
        public virtual void ShowLimitedAccessDialog()
        {
            var vm = BasicMarketingDialogViewModel.CreateLimitedAccessDialog();
            LimitedAccessDialog = CreateMarketingDialog();
            ShowDialog(LimitedAccessDialog);
            LimitedAccessDialog.SetData(vm);
            LimitedAccessDialog.PrimaryButton = LimitedAccessDialogOnPrimaryButtonClick;
            LimitedAccessDialog.CloseButton = LimitedAccessDialogOnClosed;
        }

        /// <summary>
        /// The base version returns null, so a usable limited-access dialog comes only from an
        /// override in a derived screen.
        /// </summary>
        protected virtual MarketingDialogBase CreateMarketingDialog()
        {
            return null;
        }

        /// <summary>
        /// The primary button opens the top bar's subscription options, then hides the dialog and
        /// forgets it.
        /// </summary>
        private void LimitedAccessDialogOnPrimaryButtonClick(MarketingDialogBase dialog)
        {
            topBar.ShowManageSubscriptionOptions();
            HideDialog(dialog);
            LimitedAccessDialog = null;
        }

        protected virtual void LimitedAccessDialogOnClosed(MarketingDialogBase dialogDesktop)
        {
            HideDialog(dialogDesktop);
            LimitedAccessDialog = null;
        }

        /// <summary>
        /// Each Hide method closes its dialog and sets the field back to null, which re-arms the
        /// open-once guard in the matching Show method.
        /// </summary>
        protected virtual void HideNotEnoughSpaceDialog()
        {
            HideDialog(notEnoughSpaceDialog);
            notEnoughSpaceDialog = null;
        }

        protected virtual void HideTrainingPlanNotJoinedDialog()
        {
            HideDialog(trainingPlanNotJoinedDialog);
            trainingPlanNotJoinedDialog = null;
        }

        protected virtual void HideChangeFtpDialog()
        {
            HideDialog(changeFtpDialog);
            changeFtpDialog = null;
        }

        /// <summary>
        /// Destroys the section label and every effort view's GameObject, then empties the list, so
        /// the layout sees no effort section until SetWorkoutEfforts adds one again.
        /// </summary>
        private void ClearEffortsViews()
        {
            if (effortHistoryLabel != null)
            {
                Destroy(effortHistoryLabel.gameObject);
                effortHistoryLabel = null;
            }
            foreach (var effortView in effortViews)
            {
                Destroy(effortView.gameObject);
            }
            effortViews.Clear();
        }

        /// <summary>
        /// Rebuilds the similar-workouts section from scratch. Each card gets its own captured
        /// workout from the loop-local variable, so a click changes to that card's workout. The
        /// loop index is passed as the placeholder color coefficient, so cards differ by position.
        /// A null or empty list adds no cards.
        /// </summary>
        public virtual void SetSimilarWorkouts(List<WorkoutData> workouts)
        {
            ClearSimilarWorkouts();
            if (workouts.IsNullOrEmpty())
            {
                return;
            }
            similarWorkoutsLabel = LabelFactory.Create(ContentScrollView.Content.transform, 56, Fonts.Workouts.BarlowCondensed500);
            similarWorkoutsLabel.name = nameof(similarWorkoutsLabel);
            similarWorkoutsLabel.Color = Colors.White;
            similarWorkoutsLabel.Text = I18n.Workout.Get("similarWorkouts").ToUpper();
            similarWorkoutsLabel.TrimSize();
            for (var i = 0; i < workouts.Count; i++)
            {
                var workout = workouts[i];
                var card = UIRect.Create<WorkoutCardSmall>(ContentScrollView.Content.transform);
                var selectableCard = card.AddComponent<SelectableCard>();
                selectableCard.OnClick.AddListener(() => Controller.ChangeWorkout(workout));
                card.Set(workout);
                card.PlaceholderColorCoefficient = i;
                similarWorkoutsCards.Add(card);
            }
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Destroys the section label and every card's GameObject and clears the card list before
        /// SetSimilarWorkouts adds new ones.
        /// </summary>
        private void ClearSimilarWorkouts()
        {
            if (similarWorkoutsLabel != null)
            {
                Destroy(similarWorkoutsLabel.gameObject);
            }
            foreach (var card in similarWorkoutsCards)
            {
                Destroy(card.gameObject);
            }
            similarWorkoutsCards.Clear();
        }

        /// <summary>
        /// Fits as many cards of the nominal width as the padded container allows, counting one
        /// spacing gap per card. Adding one spacing to the container width offsets the missing
        /// trailing gap. Example: Width 1920 gives container 1600 and (1600 + 48) / (364 + 48) = 4
        /// columns. Width 1600 gives 1328 / 412 ≈ 3.2, which rounds to 3. The result is never below
        /// 1.
        /// </summary>
        protected int GetSimilarWorkoutsColumnCount()
        {
            float spacing = SimilarWorkoutsGridHorizontalSpacing;
            var cardWidth = SimilarWorkoutCardWidth + spacing;
            var containerWidth = Width - 2 * ContentLeftOffset;
            var columnCount = Mathf.RoundToInt((containerWidth + spacing) / cardWidth);
            return Mathf.Max(1, columnCount);
        }

        /// <summary>
        /// Stretches the cards to fill the container exactly after subtracting the gaps between
        /// columns. Example: container 1600 with 4 columns gives (1600 − 3·48) / 4 = 364, and
        /// container 1280 with 3 columns gives (1280 − 96) / 3 ≈ 394.7.
        /// </summary>
        private float GetSimilarWorkoutCardWidth(int columnCount)
        {
            var spacing = SimilarWorkoutsGridHorizontalSpacing;
            var containerWidth = Width - 2 * ContentLeftOffset;
            return (containerWidth - (columnCount - 1) * spacing) / columnCount;
        }

        /// <summary>
        /// Text that is not a valid int, such as an empty field or a number outside the int range,
        /// is sent to the controller as −1.
        /// </summary>
        private void OnTargetFtpInputFieldValueChanged(string s)
        {
            if (int.TryParse(s, out var value))
            {
                Controller.SetTargetFtp(value);
            }
            else
            {
                Controller.SetTargetFtp(-1);
            }
        }

        /// <summary>
        /// Each dialog callback hides the dialog before running the caller's action, so the action
        /// runs with the dialog already closed. The remote config value under AB_GROUP_ID is passed
        /// through, with an empty string when no value is set.
        /// </summary>
        public void ShowChallengeJoinQuestion(ChallengeItem challenge, WorkoutData workout, Action mainAction, Action closeAction)
        {
            var dialog = UIRect.Create<ChallengeJoinQuestionDialog>();
            dialog.Set(challenge, workout, () =>
            {
                HideDialog(dialog);
                mainAction();
            }, () =>
            {
                HideDialog(dialog);
                closeAction();
            }, RemoteConfigService.Instance.appConfig.GetString("AB_GROUP_ID", ""));
            ShowDialog(dialog);
        }

        /// <summary>
        /// Disables the start button while the controller's async check and screen change run, so
        /// repeated clicks cannot start a second run. The finally block re-enables it even when the
        /// await throws. It first checks that the button has not been destroyed while the await was
        /// pending.
        /// </summary>
        private async void StartWorkoutAction()
        {
            startWorkoutButton.Interactable = false;
            try
            {
                await Controller.CheckAndShowWorkoutTrainingScreen();
            }
            finally
            {
                if (!startWorkoutButton.IsDestroyed())
                {
                    startWorkoutButton.Interactable = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Positions every section from top to bottom. Each section's top is taken from the bottom
        /// of the section above it, and the content height becomes the bottom of the last visible
        /// section plus VerticalSpacing.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            float top = TitleLabel.Bottom + DescriptionSpacing;
            // With the target-FTP controls visible, the info row starts below the error label,
            // adjusted by the −11 and +10 offsets. Otherwise it starts DescriptionSpacing below
            // the description.
            if (targetFtpLabel != null && !targetFtpLabel.Hidden)
            {
                targetFtpLabel.Left = ContentLeftOffset;
                targetFtpLabel.Top = DescriptionLabel.Bottom + (VerticalSpacing - 11);
                targetFtpInputField.Left = ContentLeftOffset;
                targetFtpInputField.Top = targetFtpLabel.Bottom + 8;
                targetFtpErrorMessageLabel.Left = ContentLeftOffset;
                targetFtpErrorMessageLabel.Top = targetFtpInputField.Bottom + 8;
                top = targetFtpErrorMessageLabel.Bottom + (VerticalSpacing + 10);
            }
            else
            {
                top = DescriptionLabel.Bottom + DescriptionSpacing;
            }
            workoutDurationView.Left = ContentLeftOffset;
            workoutDurationView.Top = top;
            // Views in the info row share one bottom edge with the duration view. The FTP view
            // follows the TSS view when TSS is active and the duration view when it is not, so no
            // gap is left.
            workoutTssView.Bottom = workoutDurationView.Bottom;
            workoutTssView.Left = workoutDurationView.Right + InfoViewsSpacing;
            if(workoutFtpView.Active)
            {
                workoutFtpView.Bottom = workoutDurationView.Bottom;
                workoutFtpView.Left = (workoutTssView.Active ? workoutTssView.Right : workoutDurationView.Right) + InfoViewsSpacing;
            }
            // The route view lays out its own children and takes its preferred size before it is
            // placed. It is right-aligned inside the content margin with its bottom on the info
            // row. The start button sits 28 above it with a minimum width of 220, and the
            // change-route button sits 24 to its left.
            routeInfoView.LayoutChildrenIfNeeded();
            routeInfoView.SetPrefferedSize();
            routeInfoView.Right = ContentScrollView.Content.Right - ContentLeftOffset;
            routeInfoView.Bottom = workoutTssView.Bottom;
            startWorkoutButton.SetPreferredWidth();
            if (startWorkoutButton.Width < 220)
            {
                startWorkoutButton.Width = 220;
            }
            startWorkoutButton.Right = routeInfoView.Right;
            startWorkoutButton.Bottom = routeInfoView.Top - 28;
            changeRouteButton.Bottom = startWorkoutButton.Bottom;
            changeRouteButton.Right = startWorkoutButton.Left - 24;

            // The profile spans the full content width minus both side margins and starts 48 below
            // the info row. Its bottom is the default page end when no later section exists.
            workoutProfileView.Width = Width - (2 * ContentLeftOffset);
            workoutProfileView.Left = ContentLeftOffset;
            workoutProfileView.Top = workoutDurationView.Bottom + 48;
            float bottom = workoutProfileView.Bottom + VerticalSpacing;
            // The effort section is laid out only when SetWorkoutEfforts created the label, and
            // the label exists only for a non-empty list, so Last() has an element. Each view is
            // placed InfoViewsSpacing below the one before it.
            if (effortHistoryLabel != null)
            {
                effortHistoryLabel.Left = ContentLeftOffset;
                effortHistoryLabel.Top = workoutProfileView.Bottom + VerticalSpacing;
                top = effortHistoryLabel.Bottom + SectionLabelSpacing;
                foreach (var effortView in effortViews)
                {
                    effortView.Width = Width - 2 * ContentLeftOffset;
                    effortView.Position = new Vector2(ContentLeftOffset, top);
                    top = effortView.Bottom + InfoViewsSpacing;
                }
                bottom = effortViews.Last().Bottom + VerticalSpacing;
            }
            // Similar workouts start below the last effort view, or below the profile when there
            // are no efforts. Card widths are set before the grid helper places the cards in rows
            // of columnCount, and the page end moves below the last card only when cards exist.
            if (similarWorkoutsLabel != null)
            {
                similarWorkoutsLabel.Left = ContentLeftOffset;
                similarWorkoutsLabel.Top = (effortViews.Count == 0 ? workoutProfileView.Bottom : effortViews.Last().Bottom) + VerticalSpacing;
                var columnCount = GetSimilarWorkoutsColumnCount();
                var cardWidth = GetSimilarWorkoutCardWidth(columnCount);
                foreach (var card in similarWorkoutsCards)
                {
                    card.Width = cardWidth;
                }
                var position = new Vector2(ContentLeftOffset, similarWorkoutsLabel.Bottom + SectionLabelSpacing);
                PeldaRia.UI.GridLayout.LayoutGroup(similarWorkoutsCards, position,
                    SimilarWorkoutsGridVerticalSpacing, SimilarWorkoutsGridHorizontalSpacing, columnCount);
                if (similarWorkoutsCards.Count > 0)
                {
                    bottom = similarWorkoutsCards.Last().Bottom + VerticalSpacing;
                }
            }
            // Setting the content height to the computed bottom lets the scroll view's range cover
            // all the sections.
            ContentScrollView.Content.Height = bottom;
        }
    }
}
