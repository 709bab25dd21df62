using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Spectator.SplitsResults
{
	/// <summary>
	/// Shows one split's results at a time: a split dropdown ordered by distance, a gender filter,
	/// a header row and the results list below.
	/// </summary>
	public class SplitsResultsView : UIView
	{
		public SplitResultsListView ResultsListView { get; private set; }

		private UIView listHeaderView;
		private UIRect headerTitlesRect;
		private UILabel nameLabel;
		private UILabel teamLabel;
		private UILabel timeGapLabel;

		/// <summary>
		/// -1 means no rider is followed until SetSplitData or the setter assigns one.
		/// </summary>
		private int followedRiderUserId = -1;

		public UIDropdown SplitSelectionDropdown { get; private set; }
		public UIDropdown GenderFilterSelectionDropdown { get; private set; }

		public SpectatorScreenController SpectatorScreenController { get; set; }

		/// <summary>
		/// User ID of currently followed rider 
		/// </summary>
		public int FollowedRiderUserId
		{
			get { return followedRiderUserId; }

			set
			{
				followedRiderUserId = value;

				// Rebuilds the current list so the followed-rider highlight moves at once; before
				// any split is chosen there is nothing to rebuild.
				if (currentSplit != null)
				{
					UpdateSplitData(currentSplit, splitsResults[currentSplit].UserResults);
				}
			}
		}

		private const int HeaderRectMarginLeft = 148;
		private const int HeaderRectMarginRight = 75;

		/// <summary>
		/// True keeps the list pinned to the newest results as updates arrive; scrolling the mouse
		/// wheel, ShowFirst or a gender change turn it off.
		/// </summary>
		private bool scrollToEnd = true;

		private Dictionary<RouteDetailSplitData, RouteSplitResultData> splitsResults =
			new Dictionary<RouteDetailSplitData, RouteSplitResultData>();

		private List<IRouteRider> riders = new List<IRouteRider>();
		private GenderFilter genderFilter;

		private RouteDetailSplitData currentSplit;

		protected override void Initialize()
		{
			base.Initialize();
			RaycastTarget = false;

			SplitSelectionDropdown = DropdownFactory.Create(transform, "SplitSelectionDropdown", ButtonSize.Plain);
			SplitSelectionDropdown.OnValueChanged.AddListener(SplitSelectionChanged);

			GenderFilterSelectionDropdown = DropdownFactory.Create(transform, "GenderFilterSelectionDropdown", ButtonSize.Plain);
			GenderFilterSelectionDropdown.SetItems(new [] { I18n.General.Get("allLabel"), I18n.General.Get("menLabel"), I18n.General.Get("womenLabel")});
			GenderFilterSelectionDropdown.OnValueChanged.AddListener(GenderFilterSelectionChanged);
			GenderFilterSelectionDropdown.SelectedIndex = 0;

			listHeaderView = UIRect.Create<UIView>(transform, "listHeaderView");
			listHeaderView.BackgroundColor = Colors.Black;
			listHeaderView.CornerRadius = new Vector4(16, 16, 0, 0);

			headerTitlesRect = UIRect.Create<UIRect>(transform, "headerTitlesRect");
			HorizontalLayoutGroup titlesLayout = headerTitlesRect.AddComponent<HorizontalLayoutGroup>();
			titlesLayout.childForceExpandHeight = false;
			titlesLayout.childForceExpandWidth = false;
			titlesLayout.childAlignment = TextAnchor.MiddleLeft;

			nameLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("riderViewRiderNameLabel"), 16);
			nameLabel.name = "nameLabel";
			nameLabel.Alignment = TextAnchor.MiddleLeft;
			nameLabel.Color = Colors.White;
			LayoutElement nameLayout = nameLabel.AddComponent<LayoutElement>();
			nameLayout.preferredWidth = 200;
			nameLayout.minWidth = 200;
			nameLayout.preferredHeight = 45;

			teamLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("Team"), 16);
			teamLabel.name = "teamLabel";
			teamLabel.Alignment = TextAnchor.MiddleCenter;
			teamLabel.Color = Colors.White;
			LayoutElement teamLayout = teamLabel.AddComponent<LayoutElement>();
			teamLayout.flexibleWidth = 1;
			teamLayout.preferredHeight = 30;

			timeGapLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("splitResultsTimeGapLabel"), 16);
			timeGapLabel.name = "timeGapLabel";
			timeGapLabel.Alignment = TextAnchor.MiddleRight;
			timeGapLabel.Color = Colors.White;
			LayoutElement timeGapLayout = timeGapLabel.AddComponent<LayoutElement>();
			timeGapLayout.preferredWidth = 170;
			timeGapLayout.minWidth = 170;
			timeGapLayout.preferredHeight = 45;

			ResultsListView = UIRect.Create<SplitResultsListView>(transform, null);
		}

		#region Split data binding

		/// <summary>
		/// Called when the user selects a different split of a route whose splits are shown on the view. 
		/// </summary>
		/// <param name="index">Index in the <see cref="splitsResults"/> splits</param>
		private void SplitSelectionChanged(int index)
		{
			scrollToEnd = true;
			// The dropdown items are built from the same distance ordering in SetSplitData, so the
			// index maps to the same split only while both orderings match.
			currentSplit = splitsResults.OrderBy(sr => sr.Key.Distance).Select(sr => sr.Key).ToList()[index];
			RouteSplitResultData splitResult = splitsResults[currentSplit];

			SetSplitResultsList(
				splitResult.UserResults == null
					? new List<ResultWrapper>()
					: ConvertResultList(splitResult.UserResults).OrderBy(r => r.Position).ToList()
			);

			if (SpectatorScreenController != null)
			{
				// The controller is optional; without it the view still shows cached results but
				// asks for no fresh data and leaves the camera alone.
				SpectatorScreenController.RequestSplitResults(index);
				SpectatorScreenController.FixCameraOnSplit(index);
			}
		}

		/// <summary>
		/// Called when the user changes gender filter.
		/// </summary>
		/// <param name="index">Index of selected filter value.</param>
		private void GenderFilterSelectionChanged(int index)
		{
			genderFilter = (GenderFilter)index;
			// Filtering keeps the user's scroll position instead of jumping to the end.
			scrollToEnd = false;

			if (currentSplit != null)
			{
				UpdateSplitData(currentSplit, splitsResults[currentSplit].UserResults);
			}
		}

		/// <summary>
		/// Filters the given list according to what the user has picked in the gender dropdown and
		/// sets the filtered list to the view.
		/// </summary>
		/// <param name="results">List of all results of some split.</param>
		private void SetSplitResultsList(List<ResultWrapper> results)
		{
			switch (genderFilter)
			{
				case GenderFilter.Men:
					// Only Men and Women narrow the list; All, or any other value, leaves it
					// unchanged.
					results = results.Where(r => r.Gender == UserGender.Male).ToList();
					break;

				case GenderFilter.Women:
					results = results.Where(r => r.Gender == UserGender.Female).ToList();
					break;
			}

			//Update positions if the view is filtered
			if (genderFilter != GenderFilter.All)
			{
				// Renumbering writes into the wrapper objects, which are rebuilt from the raw
				// results on every refresh, so filtered positions never leak into the unfiltered
				// view. Three women in 2nd, 5th and 9th overall show as 1, 2, 3.
				UpdatePositions(results);
			}

			(ResultsListView.DataSource as SplitResultsListDataSource).Data = results;
			ResultsListView.ReloadData();
		}

		/// <summary>
		/// Renumbers the positions of riders in a list so that they run from one without holes.
		/// </summary>
		/// <param name="results">List whose positions will be updated.</param>
		private void UpdatePositions(List<ResultWrapper> results)
		{
			for (int i = 0; i < results.Count; i++)
			{
				results[i].Position = i + 1;
			}
		}

		#endregion

		#region Inherited stuff

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// 105 - 64 puts the dropdown 41 units from the top, above the header that starts at
			// 95.
			SplitSelectionDropdown.Top = 105 - 64;

			GenderFilterSelectionDropdown.CenterY = SplitSelectionDropdown.CenterY;
			GenderFilterSelectionDropdown.Left = SplitSelectionDropdown.Right + 20;

			listHeaderView.Size = new Vector2(Size.x, 45);
			listHeaderView.Top = 95;

			// Titles are inset 148 on the left and 75 on the right, so an 800-wide view gives 577
			// for the title row.
			headerTitlesRect.Size =
				new Vector2(listHeaderView.Size.x - HeaderRectMarginLeft - HeaderRectMarginRight,
					listHeaderView.Size.y);
			headerTitlesRect.Top = listHeaderView.Top;
			headerTitlesRect.Left = listHeaderView.Left + HeaderRectMarginLeft;

			ResultsListView.Size = new Vector2(Size.x, 547);
			ResultsListView.Top = listHeaderView.Bottom;
			
		}

		protected override void Update()
		{
			base.Update();

			// Any wheel movement counts as manual scrolling and stops automatic scrolling to the
			// end until ShowLast or a new split selection.
			if (Input.mouseScrollDelta.magnitude > 0)
			{
				scrollToEnd = false;
			}
		}
		#endregion

		/// <summary>
		/// Converts data received from the server to a class that can be shown on a view.
		/// </summary>
		/// <param name="results">List of results.</param>
		/// <returns>Converted results.</returns>
		private List<ResultWrapper> ConvertResultList(List<UserSplitResultData> results)
		{
			// Each result gets its rider colour and a flag for the followed rider; the
			// followed-rider check reads FollowedRiderUserId at conversion time.
			return results == null
				? new List<ResultWrapper>()
				: results.Select(r => r.ConvertToWrapperClass(GetRiderColor(r.UserId), r.UserId == FollowedRiderUserId))
					.ToList();
		}

		/// <summary>
		/// Searches for the rider by his user ID and gets their color.
		/// </summary>
		/// <param name="riderUserId">User ID of the rider.</param>
		private Color GetRiderColor(int riderUserId)
		{
			foreach (var rider in riders)
			{
				if (rider.UserId == riderUserId)
				{
					return rider.UserColor;
				}
			}

			// Results for riders missing from the riders list are drawn in yellow.
			return Colors.Yellow;
		}


		/// <summary>
		/// Entry point to the view. Sets route splits.
		/// </summary>
		/// <param name="splitsResults">Splits data to show on the view.</param>
		public void SetSplitData(Dictionary<RouteDetailSplitData, RouteSplitResultData> splitsResults, int currentSplitIndex, List<IRouteRider> riders, int followedRiderUserId)
		{
			this.splitsResults = splitsResults;
			// The field is set directly; the split selection below rebuilds the list with it.
			this.followedRiderUserId = followedRiderUserId;
			this.riders = riders;
			SplitSelectionDropdown.SetItems(splitsResults.OrderBy(sr => sr.Key.Distance).Select(sr => sr.Key).Select(r => r.Name).ToArray());

			// Negative indexes become 0, the split with the shortest distance.
			currentSplitIndex = Mathf.Max(currentSplitIndex, 0);

			SplitSelectionDropdown.SelectedIndex = currentSplitIndex;
			SplitSelectionChanged(currentSplitIndex);
		}

		/// <summary>
		/// Updates rider positions on a split
		/// </summary>
		/// <param name="split">Split to update</param>
		/// <param name="splitResults">Rider positions on the split</param>
		public void UpdateSplitData(RouteDetailSplitData split, List<UserSplitResultData> splitResults)
		{
			// The split must already be a key of splitsResults, otherwise the indexer throws;
			// updates for other splits are stored but not shown.
			splitsResults[split].UserResults = splitResults;

			if (split == currentSplit)
			{
				SetSplitResultsList(ConvertResultList(splitResults).OrderBy(r => r.Position).ToList());

				// Empty or null results never scroll.
				if (splitResults != null && splitResults.Count > 0 && scrollToEnd)
				{
					ResultsListView.ScrollToBottom(true);
				}
			}
		}

		#region Scroll stuff

		/// <summary>
		/// Scrolls to the first rider on this split.
		/// </summary>
		public void ShowFirst()
		{
			if (currentSplit == null || splitsResults == null || !splitsResults.ContainsKey(currentSplit))
			{
				return;
			}

			scrollToEnd = false;

			if (splitsResults[currentSplit].UserResults != null && splitsResults[currentSplit].UserResults.Count > 0)
			{
				ResultsListView.ScrollToTop(true);
			}
		}

		/// <summary>
		/// Scrolls to the last rider on this split and sets the scrollToEnd flag to true.
		/// </summary>
		public void ShowLast()
		{
			//First check if the view is correctly initiated
			if (currentSplit == null || splitsResults == null || !splitsResults.ContainsKey(currentSplit))
			{
				return;
			}

			scrollToEnd = true;

			if (splitsResults[currentSplit].UserResults != null && splitsResults[currentSplit].UserResults.Count > 0)
			{
				ResultsListView.ScrollToBottom(true);
			}
		}

		#endregion
	}
}
