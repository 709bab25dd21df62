/*
 * Adds directional focus navigation to the desktop workout detail screen. The overrides that
 * change what is shown, such as workout data, efforts, similar workouts, the loading indicator and
 * most dialogs, call the base first and then rebuild the whole navigation graph. The dialog-count
 * callback does the same. UpdateNavigation clears the graph and wires only the topmost layer in
 * priority order: the loading indicator, the not-enough-space dialog, the plan-not-joined dialog,
 * the FTP dialog and then the top bar. If none of these takes over, it links the main buttons,
 * chart, effort list and similar-workout grid by direction.
 */
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dialog.Marketing;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine.UI;
using Unity.VisualScripting;

namespace Sydenor.UI.Workout.WorkoutDetail
{
	public class WorkoutDetailScreenDesktop : WorkoutDetailScreenBase
	{
		private UINavigation navigation;

		public override UIScrollView GetMainScrollView()
		{
			return ContentScrollView;
		}

		protected override void Initialize()
		{
			base.Initialize();

			navigation = AddComponent<UINavigation>();

			// Rebuilds navigation whenever the number of open dialogs changes.
			NumberOfDialogsChanged = UpdateNavigation;
		}

		protected override void Start()
		{
			base.Start();

			UpdateNavigation();
		}

		public override void SetWorkout(Backend.Workout.WorkoutData workout, int? targetFtp)
		{
			base.SetWorkout(workout, targetFtp);

			UpdateNavigation();
		}

		public override void ShowLoadingIndicator(string message = null, System.Action cancelAction = null)
		{
			base.ShowLoadingIndicator(message, cancelAction);

			UpdateNavigation();
		}

		public override void HideLoadingIndicator()
		{
			base.HideLoadingIndicator();

			UpdateNavigation();
		}

		public override void SetWorkoutEfforts(System.Collections.Generic.List<Backend.Workout.WorkoutEffortData> efforts)
		{
			base.SetWorkoutEfforts(efforts);

			UpdateNavigation();
		}

		public override void SetSimilarWorkouts(System.Collections.Generic.List<Backend.Workout.WorkoutData> workouts)
		{
			base.SetSimilarWorkouts(workouts);

			UpdateNavigation();
		}

		public override void ShowNotEnoughSpaceDialog()
		{
			base.ShowNotEnoughSpaceDialog();

			UpdateNavigation();
		}

		protected override void HideNotEnoughSpaceDialog()
		{
			base.HideNotEnoughSpaceDialog();

			UpdateNavigation();
		}

		protected override void ShowTrainingPlanNotJoinedDialog()
		{
			base.ShowTrainingPlanNotJoinedDialog();

			UpdateNavigation();
		}

		protected override void HideTrainingPlanNotJoinedDialog()
		{
			base.HideTrainingPlanNotJoinedDialog();

			UpdateNavigation();
		}

		protected override void ShowChangeFtpDialog()
		{
			base.ShowChangeFtpDialog();

			UpdateNavigation();
		}

		protected override void HideChangeFtpDialog()
		{
			base.HideChangeFtpDialog();

			UpdateNavigation();
		}

		public override void ShowLimitedAccessDialog()
		{
			base.ShowLimitedAccessDialog();

			// The marketing dialog gets this navigation object to wire itself, with no rebuild
			// here. The graph is rebuilt in LimitedAccessDialogOnClosed when the dialog closes.
			if (LimitedAccessDialog is not null) LimitedAccessDialog.SetNavigation(navigation);
		}

		protected override void LimitedAccessDialogOnClosed(MarketingDialogBase newsDialog)
		{
			base.LimitedAccessDialogOnClosed(newsDialog);

			UpdateNavigation();
		}

		private void UpdateNavigation()
		{
			// Because the graph is cleared first, each branch builds from scratch. The first
			// matching layer returns early, so only its nodes can be reached.
			navigation.Clear();

			if (loadingIndicatorView is not null)
			{
				navigation.Deselect();

				navigation.Default = navigation.Add(loadingIndicatorView.GetCancelButton().ButtonComponent);
				navigation.UpdateTopology();

				return;
			}

			if (notEnoughSpaceDialog is not null)
			{
				navigation.Deselect();

				navigation.Default = NavigationNodesFactory.CreateDialogNavigation(navigation, notEnoughSpaceDialog);
				navigation.UpdateTopology();

				return;
			}

			if (trainingPlanNotJoinedDialog is not null)
			{
				navigation.Deselect();

				navigation.Default = NavigationNodesFactory.CreateDialogNavigation(navigation, trainingPlanNotJoinedDialog);
				navigation.UpdateTopology();

				return;
			}

			if (changeFtpDialog is not null)
			{
				// The FTP dialog is handed the navigation to wire itself. Nothing else is added
				// here, and no Default or UpdateTopology call is made.
				changeFtpDialog.UpdateNavigation(navigation);

				return;
			}

			// top bar and close buttons
			(Node favoriteButton, Node clockButton, Node closeButton, bool active) = topBar.UpdateNavigation(navigation);

			// When the top bar reports itself active, only its nodes stay in the graph. The main
			// elements, Default and UpdateTopology are all skipped.
			if (active) return;

			// main elements
			Node node1_1 = navigation.Add(BackButton.ButtonComponent);
			// A hidden FTP input gets no node. The links below fall back with ?? to the FTP alert,
			// the route button or the back button.
			Node node1_2 = targetFtpInputField.Hidden ? null : navigation.Add(targetFtpInputField.InputFieldComponent);
			Node node1_3 = navigation.Add(changeRouteButton.ButtonComponent);
			Node node1_4 = navigation.Add(startWorkoutButton.ButtonComponent);
			Node node2_1 = navigation.Add(routeInfoView.DownloadButton.ButtonComponent);
			Node node3_1 = navigation.Add(workoutProfileView.SelectableComponent);
			var node4 = effortViews
			            .Select(view => navigation.Add(view.SelectableComponent))
			            .ToList();
			// NotNull drops any card for which Add returned null.
			var node5 = similarWorkoutsCards
			            .Select(card => navigation.Add(card.GetComponent<Selectable>()))
			            .NotNull()
			            .ToList();
			Node ftpAlertNode = workoutFtpView.Active ? navigation.Add(workoutFtpView.Button.ButtonComponent) : null;

			// main elements
			node1_1.Right(node1_2 ?? node1_3).Down(node1_2 ?? ftpAlertNode ?? node1_3);
			// The ?? fallbacks apply throughout. For example, with the FTP input hidden and no
			// alert, Back links right and down to the route button, and the route button's left
			// and up links return to Back.
			node1_2?.Up(node1_1).Right(node1_3).Down(ftpAlertNode ?? node3_1);
			ftpAlertNode?.Up(node1_1).Down(node3_1).Right(node2_1).Left(node1_1);
			node1_3.Right(node1_4).Left(node1_2 ?? ftpAlertNode ?? node1_1).Up(node1_2 ?? node1_1).Down(node2_1);
			node1_4.Left(node1_3).Up(node1_2 ?? node1_1).Down(node2_1);
			node2_1.Left(ftpAlertNode ?? node1_2 ?? node1_1).Down(node3_1).Up(node1_3).Right(node1_3);
			// The chart leads down to the first effort, or to the first similar workout when there
			// are no efforts.
			node3_1.Up(ftpAlertNode ?? node2_1).Down(node4.FirstOrDefault() ?? node5.FirstOrDefault());

			// top bar and close buttons
			if (closeButton)
			{
				// The close button is linked both ways to Back only when the top bar supplied one.
				closeButton.Down(node1_1);

				node1_1.Up(closeButton);
			}

			// efforts list
			NavigationNodesFactory.CreateListNavigation(node4, up: null, down: null, right: node5.FirstOrDefault(), left: node3_1);

			// The efforts above are chained as a list with no link past either end. Each effort
			// goes right to the first similar workout and left to the chart. The grid below is
			// wired only when at least one card produced a node.
			if (!node5.IsNullOrEmpty())
			{
				int similarWorkoutsColumns = GetSimilarWorkoutsColumnCount();
				// This is ceiling division: 7 cards in 3 columns give 2 + 1 = 3 rows.
				int rowsCount = similarWorkoutsCards.Count / similarWorkoutsColumns + (similarWorkoutsCards.Count % similarWorkoutsColumns > 0 ? 1 : 0);

				for (int i = 0; i < node5.Count; i++)
				{
					int currentRow = i / similarWorkoutsColumns;
					int currentColumn = i % similarWorkoutsColumns;

					Node left = currentColumn > 0 ? node5[i - 1] : null;
					// Right stops at the column edge and after the last card.
					Node right = currentColumn < similarWorkoutsColumns - 1 && i + 1 < node5.Count ? node5[i + 1] : null;
					// Cards in the first row go up to the last effort, or to the chart when there
					// are no efforts.
					Node up = currentRow > 0 ? node5[i - similarWorkoutsColumns] : node4.LastOrDefault() ?? node3_1;
					// Down goes to the card directly below. In the second-to-last row, when there
					// is no card below, it falls back to the last card, and the last row has no
					// down link. For example, with 7 cards in 3 columns, cards 3, 4 and 5 all go
					// down to card 6.
					Node down = currentRow < rowsCount - 1 ? i + similarWorkoutsColumns < node5.Count ? node5[i + similarWorkoutsColumns] : node5.LastOrDefault() : null;

					node5[i].Left(left).Right(right).Up(up).Down(down);
				}
			}

			// Focus starts on Back once the main graph is built.
			navigation.Default = node1_1;
			navigation.UpdateTopology();
		}

		protected override MarketingDialogBase CreateMarketingDialog()
		{
			return Create<MarketingDialogDesktop>();
		}
	}
}
