/*
 * Builds a training plan detail screen: a basic info header, Register or Start-next and Leave
 * buttons, and one line of small workout cards per plan block. Set passes the plan to the
 * controller, which loads the detail asynchronously. The controller then calls back SetDetail, or
 * ShowDetailError on failure, and later OnPlanJoined, OnPlanLeft or a failure handler. The loading
 * indicator, error view and buttons switch on and off with these callbacks, and each change
 * requests a relayout.
 */
using System;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Common.Cards;
using Sydenor.UI.Workout.Common.LoadingIndicator;
using Sydenor.UI.Workout.Dialogs;
using Sydenor.UI.Workout.FlashMessage;
using Sydenor.UI.Workout.SelectWorkout;
using Sydenor.UI.Workout.WorkoutDetail;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Workout.TrainingPlan
{
	public class TrainingPlanDetailScreenBase : BaseWorkoutDetailScreen
	{
		#region Constants

		private const string CompletedIndicationIconPath = "Images/Workouts/Icons/icon-info";

		#endregion

		#region Fields

		protected TrainingPlanDetailScreenController Controller;
		protected UIButton ActionButton;
		protected UIButton LeavePlanButton;
		protected BaseDialog LeavePlanDialog;

		private TrainingPlanBasicInfoView basicInfoView;
		protected SmallCardsListView CardsListView;
		protected ErrorView detailErrorView;
		private LoadingIndicatorView loadingView;

		/// <summary>
		/// This card belongs to the unit that matches Controller.NextUnit by reference; it stays
		/// null if no shown card matches.
		/// </summary>
		protected CardSmall NextUnitCard;

		#endregion

		#region Properties

		private Transform ContentTransform => ContentScrollView.Content.transform;
		public override string DisplayName => I18n.Workout.Get("trainingPlanDetailScreenName").ToUpper();

		#endregion

		#region Init

		protected override void Awake()
		{
			base.Awake();
			Controller = AddComponent<TrainingPlanDetailScreenController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			basicInfoView = UIRect.Create<TrainingPlanBasicInfoView>(ContentTransform, "basicInfoView");
			basicInfoView.Left = 112;
			basicInfoView.BackgroundColor = Colors.Clear;
			basicInfoView.BorderWidth = 0;
			basicInfoView.MaskChildren = false;
			basicInfoView.BackgroundPosition = new Vector2(173, -39);
			basicInfoView.Height += 72;

			basicInfoView.Top = 40;

			ActionButton = ButtonFactory.Workouts.CreateMalachite(ContentTransform, null, null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain);
			ActionButton.name = "ActionButton";
			ActionButton.OnClick.AddListener(OnActionButton);
			// Both buttons stay hidden until the plan state is known from SetDetail.
			ActionButton.Active = false;

			LeavePlanButton = ButtonFactory.Workouts.CreateBlack(ContentTransform, null, null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain);
			LeavePlanButton.name = "LeavePlanButton";
			LeavePlanButton.Text = I18n.Workout.Get("leavePlan");
			LeavePlanButton.SetPreferredWidth();
			LeavePlanButton.OnClick.AddListener(() =>
			{
				ShowLeavePlanDialog();
			});
			LeavePlanButton.Active = false;

			CardsListView = UIRect.Create<SmallCardsListView>(ContentTransform, "CardsListView");
			CardsListView.Left = 160;

			loadingView = UIRect.Create<LoadingIndicatorView>(ContentTransform, "loadingView");
			loadingView.Size = new Vector2(200, 200);

			TitleLabel.Active = false;
			// Moves the top bar to the last sibling so it draws above the content added here.
			topBar.SetAsLastSibling();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			BackButton.Top = 135;

			ActionButton.CenterY = BackButton.CenterY;
			LeavePlanButton.CenterY = ActionButton.CenterY;

			basicInfoView.BaseHeight = 72 + 344;

			loadingView.CenterX = ContentScrollView.Width * 0.5f;
			loadingView.Top = basicInfoView.Bottom + 32;

			ActionButton.Right = Width - 160;
			// The Leave button sits 24 units to the left of the action button, so it follows the
			// action button's width set by SetPreferredWidth.
			LeavePlanButton.Right = ActionButton.Left - 24;

			CardsListView.Top = basicInfoView.Bottom + 32;
			CardsListView.Width = Width - 2*160;

			// While loading, the scroll content ends at the loading indicator, which sits where
			// the cards will appear.
			ContentScrollView.Content.Height = loadingView.Active ? loadingView.Bottom : CardsListView.Bottom;

			if (detailErrorView != null && detailErrorView.Active)
			{
				detailErrorView.Top = basicInfoView.Bottom;
				detailErrorView.CenterX = ContentScrollView.Width * 0.5f;
				ContentScrollView.Height = detailErrorView.Bottom * 2;
			}
		}

		#endregion

		#region Public methods

		public void Set(TrainingPlanItem data)
		{
			Controller.Set(data);
			basicInfoView.Set(data);
		}

		public virtual void SetDetail(TrainingPlanDetail data)
		{
			// The list is cleared first, so repeated calls, for example after OnPlanLeft, rebuild
			// the lines without duplicates.
			if (!CardsListView.Empty())
			{
				CardsListView.Clear();
			}

			data.Blocks.ForEach(AddBlock);
			SetActionButtonState(data.TrainingPlanItem.State);
			ShowLeavePlanButton(data.TrainingPlanItem.State == TrainingPlanState.InProgress);
			loadingView.Active = false;

			if (NextUnitCard != null && data.TrainingPlanItem.State == TrainingPlanState.InProgress)
			{
				// When a next-unit card exists for an in-progress plan, the card list and then
				// this screen are laid out at once instead of waiting for the next layout pass.
				CardsListView.LayoutChildrenIfNeeded();
				LayoutChildrenIfNeeded();
			}
		}

		private void ShowLeavePlanButton(bool show)
		{
			LeavePlanButton.Active = show;
		}

		private void SetActionButtonState(TrainingPlanState state)
		{
			switch (state)
			{
				case TrainingPlanState.NotRegistered:
					ActionButton.Text = I18n.Workout.Get("trainingPlanRegister");
					ActionButton.SetPreferredWidth();
					ActionButton.Active = true;
					break;

				case TrainingPlanState.InProgress:
					ActionButton.Text = I18n.Workout.Get("trainingPlanStartNext");
					ActionButton.SetPreferredWidth();
					ActionButton.Active = true;
					break;

				case TrainingPlanState.Completed:
					ActionButton.Active = false;
					break;
			}

			// A new text changes the button width, and the Leave button is placed relative to it,
			// so a relayout is requested.
			NeedsLayoutChildren = true;
		}

		#endregion

		#region Private methods

		private void AddBlock(TrainingPlanBlock block)
		{
			var cards = new System.Collections.Generic.List<CardSmall>();
			foreach (var unit in block.TrainingUnits)
			{
				CardSmall card;
				if (unit.UnitType == TrainingPlanUnitType.Workout)
				{
					card = UIRect.Create<WorkoutCardSmall>(transform);
					// The workout is read once to fill the card, but the click handler looks it up
					// again by id when clicked.
					var workout = Controller.GetWorkout(unit.UnitId);
					card.AddComponent<SelectableCard>().OnClick.AddListener(() =>
					{
						Controller.ShowWorkoutDetailScreen(Controller.GetWorkout(unit.UnitId));
					});

					if (workout == null)
					{
						// If the workout is missing, the unit is skipped: it is not added to the
						// line, not marked completed and not set as NextUnitCard.
						continue;
					}

					((WorkoutCardSmall)card).Set(workout);
					cards.Add(card);
				}
				else
				{
					// Only workout units are handled; any other unit type throws.
					throw new NotImplementedException();
				}

				if (unit.Finished)
				{
					SetCardCompleted(card);
				}

				if (unit == Controller.NextUnit)
				{
					NextUnitCard = card;
				}
			}

			CardsListView.AddLine(block.Name, cards);

			NeedsLayoutChildren = true;
		}

		private void SetCardCompleted(CardSmall card)
		{
			var completedIndicationView = UIRect.Create<UIImageView>(card.transform, "completedIndicationView");
			completedIndicationView.Size = new Vector2(26.5f, 26.5f);
			// Places the 26.5 icon so its right edge is 22.5 left of x = 364: 364 - 26.5 - 22.5 =
			// 315.
			completedIndicationView.Position = new Vector2(364f - completedIndicationView.Size.x - 22.5f, 22.5f);
			completedIndicationView.Color = Colors.Workouts.Malachite;
			completedIndicationView.Sprite = Resources.Load<Sprite>(CompletedIndicationIconPath);
		}

		public virtual void ShowDetailError()
		{
			loadingView.Active = false;

			// The error view is created only once and then reused, with the reload action wired up
			// when it is created.
			if (detailErrorView == null)
			{
				detailErrorView = UIRect.Create<ErrorView>(ContentTransform);
				detailErrorView.SetButtonAction(OnReloadButton);
				detailErrorView.TrimSize();
			}

			detailErrorView.Active = true;
			NeedsLayoutChildren = true;
		}

		protected virtual void ShowLeavePlanDialog()
		{
			// While the dialog is open, further requests are ignored, so the dialog is never
			// stacked twice.
			if (LeavePlanDialog != null)
			{
				return;
			}

			LeavePlanDialog = UIRect.Create<BaseDialog>("LeavePlanDialog");

			LeavePlanDialog.SetTitle(I18n.Workout.Get("leavePlanDialogTitle").ToUpper());
			LeavePlanDialog.SetMessage(I18n.Workout.Get("leavePlanDialogText"));

			var cancelAction = new DialogAction(I18n.Workout.Get("cancel"), DialogActionStyle.Cancel, HideLeavePlanDialog);
			var leaveAction = new DialogAction(I18n.Workout.Get("leavePlan"), DialogActionStyle.Destructive, () =>
			{
				// The dialog closes right away, and the result comes back later through OnPlanLeft
				// or OnLeavingPlanFailed.
				Controller.Leave();
				HideLeavePlanDialog();
			});

			LeavePlanDialog.AddAction(cancelAction);
			LeavePlanDialog.AddAction(leaveAction);

			LeavePlanDialog.SetPreferredSize();

			ShowDialog(LeavePlanDialog, true);
		}

		protected virtual void HideLeavePlanDialog()
		{
			HideDialog(LeavePlanDialog);
			// Clearing the field lets the next request build a new dialog; the desktop navigation
			// also checks this field to know if the dialog is open.
			LeavePlanDialog = null;
		}

		protected virtual void OnReloadButton()
		{
			loadingView.Active = true;
			detailErrorView.Active = false;
			NeedsLayoutChildren = true;
			Controller.ReloadDetail();
		}

		public virtual void OnPlanJoined(TrainingPlanDetail detail)
		{
			// This re-enables the button that OnActionButton disabled when the join began.
			ActionButton.Interactable = true;
			SetActionButtonState(TrainingPlanState.InProgress);
			ShowLeavePlanButton(true);
			basicInfoView.Set(detail.TrainingPlanItem);
		}

		public virtual void OnPlanLeft(TrainingPlanDetail detail)
		{
			SetDetail(detail);
			basicInfoView.Set(detail.TrainingPlanItem);
		}

		public void OnJoiningPlanFailed()
		{
			ActionButton.Interactable = true;
			var flash = WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("trainingPlanJoinFailed"));
			flash.Show();
		}

		public void OnLeavingPlanFailed()
		{
			var flash = WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("trainingPlanLeaveFailed"));
			flash.Show();
		}

		#endregion

		#region Listeners

		private void OnActionButton()
		{
			// Before the detail loads, Controller.State reports InProgress, so a click goes to
			// GoToNextUnit.
			switch (Controller.State)
			{
				case TrainingPlanState.NotRegistered:
					// Disabled until OnPlanJoined or OnJoiningPlanFailed, so a second click cannot
					// start another join.
					ActionButton.Interactable = false;
					Controller.Join();
					break;

				case TrainingPlanState.InProgress:
					Controller.GoToNextUnit();
					break;
			}
		}

		#endregion
	}
}
