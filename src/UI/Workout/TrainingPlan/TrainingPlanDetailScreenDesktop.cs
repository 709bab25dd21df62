/*
 * Adds keyboard or controller focus navigation to the training plan detail screen. Each override
 * that changes buttons, dialogs or the error view calls its base method and then rebuilds the
 * navigation graph. UpdateNavigation holds focus inside the Leave dialog while that dialog is
 * open. Otherwise it links the back, leave and action buttons, the card list, the top bar and the
 * error view's button.
 */
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.TrainingPlan
{
	public class TrainingPlanDetailScreenDesktop : TrainingPlanDetailScreenBase
	{
		private UINavigation navigation;

		protected override void Initialize()
		{
			base.Initialize();

			navigation = AddComponent<UINavigation>();
			// Opening or closing any dialog also rebuilds the navigation.
			NumberOfDialogsChanged = UpdateNavigation;
		}

		protected override void Start()
		{
			base.Start();

			// When the detail is already loaded at Start, the graph has been built by SetDetail.
			if (!Controller.IsDetailLoaded)
			{
				UpdateNavigation();
			}
		}

		public override void SetDetail(Backend.TrainingPlan.Model.TrainingPlanDetail data)
		{
			base.SetDetail(data);
			UpdateNavigation();
		}

		public override void ShowDetailError()
		{
			base.ShowDetailError();
			UpdateNavigation();
		}

		protected override void OnReloadButton()
		{
			base.OnReloadButton();
			UpdateNavigation();
		}

		public override void OnPlanJoined(Backend.TrainingPlan.Model.TrainingPlanDetail detail)
		{
			base.OnPlanJoined(detail);
			UpdateNavigation();
		}

		public override void OnPlanLeft(Backend.TrainingPlan.Model.TrainingPlanDetail detail)
		{
			base.OnPlanLeft(detail);
			UpdateNavigation();
		}

		protected override void ShowLeavePlanDialog()
		{
			base.ShowLeavePlanDialog();
			UpdateNavigation();
		}

		protected override void HideLeavePlanDialog()
		{
			base.HideLeavePlanDialog();
			UpdateNavigation();
		}

		private void UpdateNavigation()
		{
			navigation.Clear();

			// With the Leave dialog open, focus is cleared and limited to the dialog's own
			// navigation.
			if (LeavePlanDialog != null)
			{
				navigation.Deselect();
				navigation.Default = NavigationNodesFactory.CreateDialogNavigation(navigation, LeavePlanDialog);
				navigation.UpdateTopology();
				return;
			}

			var backButtonNode = navigation.Add(BackButton.ButtonComponent);
			// Hidden buttons get no node, and the null-coalescing links below skip over them.
			var actionButtonNode = ActionButton.Active ? navigation.Add(ActionButton.ButtonComponent) : null;
			var leavePlanButtonNode = LeavePlanButton.Active ? navigation.Add(LeavePlanButton.ButtonComponent) : null;

			var nav = CardsListView.Navigation(navigation, new Node.NavBox(backButtonNode, actionButtonNode, null, null));
			var navTop = topBar.UpdateNavigation(navigation, (backButtonNode, nav.Top, actionButtonNode ?? nav.Top, nav.Bottom));
			var detailErrorButton = (detailErrorView != null && detailErrorView.Active) ? navigation.Add(detailErrorView.GetButton().ButtonComponent) : null;

			// Horizontal links wrap around: going left runs from the action button through Leave
			// to Back, and going right from the action button returns to Back.
			actionButtonNode?.Up(navTop.Item3).Down(nav.Top ?? navTop.Item3).Left(leavePlanButtonNode ?? backButtonNode).Right(backButtonNode);
			leavePlanButtonNode?.Up(navTop.Item3).Down(nav.Top ?? navTop.Item3).Left(backButtonNode).Right(actionButtonNode ?? backButtonNode);
			backButtonNode.Up(navTop.Item1).Right(leavePlanButtonNode ?? actionButtonNode).Left(actionButtonNode)
						  .Down(detailErrorButton ?? nav.Top);
			detailErrorButton?.Up(backButtonNode);

			// Back is the default focus whenever no dialog is open.
			navigation.Default = backButtonNode;
			navigation.UpdateTopology();
		}
	}
}
