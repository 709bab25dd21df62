/*
 * The desktop start-list screen, which adds directional focus navigation across the close button,
 * the filter bar's controls and the racer rows. UpdateNavigation rebuilds the whole graph after
 * Initialize, after Start, whenever the list's visible items change and whenever loading is shown
 * or hidden. While the waiting indicator is active, only its cancel button is reachable. Moving
 * focus onto a row inside the scroll view selects that racer, which drives the detail column in
 * the base screen.
 */
using Sydenor.UI.Common.Title;
using Sydenor.UI.Common.Navigation;
using PeldaRia.Extensions;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Event.StartList {
	public class StartListScreenDesktop : StartListScreenBase {
		private UINavigation navigation;

		protected override void Initialize() {
			base.Initialize();
			navigation = AddComponent<UINavigation>();
			navigation.FocusChanged = OnSelectedGameObjectChanged;
			// Row nodes come from the list's items, so the graph is rebuilt whenever the visible
			// items change.
			racersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
			UpdateNavigation();
		}

		protected override void Start() {
			base.Start();
			UpdateNavigation();
		}

		protected override TitleViewBase CreateTitleView() {
			return UIRect.Create<TitleViewDesktop>(transform);
		}

		private void OnSelectedGameObjectChanged() {
			var selectedGameObject = navigation.Selected.Rect;
			if (selectedGameObject == null) {
				return;
			}

			// Only focus inside a scroll view counts as picking a row; focus on header controls
			// leaves the selection alone.
			if (selectedGameObject.GetComponentInParent<UIScrollView>() == null) {
				return;
			}
			var itemView = selectedGameObject.GetComponentInParent<RacersListItemView>();
			racersListView.SetSelectedItem(itemView);
		}

		public override void ShowLoading(bool show) {
			base.ShowLoading(show);
			UpdateNavigation();
		}

		private void UpdateNavigation() {
			// A disabled navigation component is left untouched, keeping its old nodes.
			if (!navigation.enabled) {
				return;
			}
			// Each call re-adds every node, so the old graph is cleared first.
			navigation.Clear();

			if (waitingIndicator.Active) {
				navigation.Default = navigation.Add(waitingIndicator.cancelButton.ButtonComponent);
				return;
			}

			var closeButton = navigation.Add(titleView.CloseButton.ButtonComponent);
			navigation.Default = closeButton;

			var (nameSortButton, ftpSortButton, ascendingButton, descendingButton, searchButton, searchInput) = GetFilterNodes();
			// The first and selected row nodes can be null when the list is empty, hence the ??
			// fallbacks below.
			var (racerItemNodes, firstRacerRow, selectedRacerRow) = NavigationNodesFactory.GetListNodes(navigation, racersListView);
			
			// Row edges lead to the close button, and upward to the search field.
			NavigationNodesFactory.CreateListNavigation(racerItemNodes, closeButton, closeButton, closeButton, up: searchInput);

			// The close button wraps around: right goes into the list (or to the name sort button
			// when the list is empty), and up goes to the selected row.
			closeButton
				.Down(searchInput)
				.Left(searchInput)
				.Right(firstRacerRow ?? nameSortButton)
				.Up(selectedRacerRow ?? searchInput);

			// The filter controls form a left-to-right chain that starts and ends at the close
			// button. Down from any of them enters the list at its first row.
			nameSortButton
				.Left(closeButton)
				.Right(ftpSortButton)
				.Down(firstRacerRow)
				.Up(closeButton);
			ftpSortButton
				.Left(nameSortButton)
				.Right(ascendingButton)
				.Down(firstRacerRow)
				.Up(closeButton);

			ascendingButton
				.Left(ftpSortButton)
				.Right(descendingButton)
				.Down(firstRacerRow)
				.Up(closeButton);

			descendingButton
				.Left(ascendingButton)
				.Right(searchButton)
				.Down(firstRacerRow)
				.Up(closeButton);

			searchButton
				.Left(descendingButton)
				.Right(searchInput)
				.Down(firstRacerRow)
				.Up(closeButton);

			searchInput
				.Left(searchButton)
				.Right(closeButton)
				.Down(firstRacerRow)
				.Up(closeButton);

			// Called only after every link is set.
			navigation.UpdateTopology();
		}

		private (Node nameSortButton, Node ftpSortButton, Node ascendingButton, Node descendingButton, Node searchButton, Node searchInput) GetFilterNodes() {
			var nameSortButton = navigation.Add(RacersFilterView.NameSortButton.ButtonComponent);
			var ftpSortButton = navigation.Add(RacersFilterView.FtpSortButton.ButtonComponent);
			var ascendingButton = navigation.Add(RacersFilterView.AscendingButton.ButtonComponent);
			var descendingButton = navigation.Add(RacersFilterView.DescendingButton.ButtonComponent);
			var searchButton = navigation.Add(RacersFilterView.SearchButton.ButtonComponent);
			var searchInput = navigation.Add(RacersFilterView.SearchInput.InputFieldComponent);

			return (nameSortButton, ftpSortButton, ascendingButton, descendingButton, searchButton, searchInput);
		}
	}
}
