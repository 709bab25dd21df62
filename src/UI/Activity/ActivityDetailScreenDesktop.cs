/*
 * Lays out the activity summary for desktop. It creates desktop variants of the views, adds an
 * upload-state view and a UINavigation component, places the zones, rating, upload, result and
 * live segment views relative to the activity info view, and swaps in a compact career view when
 * the controller asks for one. Each setter that can change which buttons exist rebuilds the whole
 * controller-navigation graph, linking optional buttons through fallback chains so every move
 * lands on an existing node.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Settings;
using Sydenor.Backend.LorvaVo;
using Sydenor.UI.Activity.Career;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.LiveSegments;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity
{
	public class ActivityDetailScreenDesktop : ActivityDetailScreenBase
	{
		private UINavigation navigation;
		private ActivityImportStateView uploadStateView;

		protected override TitleViewBase CreateTitleView()
		{
			return ScrollViewTransform.Create<TitleViewDesktop>();
		}

		protected override ActivityInfoViewBase CreateActivityInfoView()
		{
			return ScrollViewTransform.Create<ActivityInfoViewDesktop>();
		}

		protected override ActivityRouteViewBase CreateRouteView()
		{
			return ScrollViewTransform.Create<ActivityRouteViewDesktop>();
		}

		protected override ActivityZonesViewBase CreateZonesView()
		{
			return ScrollViewTransform.Create<ActivityZonesViewDesktop>();
		}

		protected override ActivityRatingViewBase CreateRatingView()
		{
			return ScrollViewTransform.Create<ActivityRatingViewDesktop>();
		}

		protected override ActivityCareerViewBase CreateCareerView()
		{
			return ScrollViewTransform.Create<ActivityCareerViewDesktop>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			uploadStateView = ScrollViewTransform.Create<ActivityImportStateView>();
			navigation = this.AddComponent<UINavigation>();
			// B2B guests never see the upload-state view.
			uploadStateView.Hidden = TgManager.IsB2BGuest();
		}

		public override void SetCareer(int ridePoints, int bonusPoints, int coins)
		{
			// The type check makes the swap happen once; the old view's game object is destroyed
			// and a relayout is requested before base fills the new view.
			if (Controller.UseCompactViews && !(careerView is ActivityCareerViewDesktopCompact))
			{
				Destroy(careerView.gameObject);
				careerView = ScrollViewTransform.Create<ActivityCareerViewDesktopCompact>();
				NeedsLayoutChildren = true;
			}

			base.SetCareer(ridePoints, bonusPoints, coins);
		}

		public override void SetUploadState(ActivityUploadState state, string activityId, Action<string> showTrainingDiaryAction, Action reUploadAction)
		{
			uploadStateView.Set(state, activityId, showTrainingDiaryAction, reUploadAction);
			// Navigation is rebuilt because the upload action button may have appeared or been
			// hidden.
			UpdateNavigation();
		}

		public override void SetRatingView(Action<int> ratingChangedAction)
		{
			base.SetRatingView(ratingChangedAction);
			UpdateNavigation();
		}

		public override void SetMultiLapResult(MultiLapResultData resultData)
		{
			// The desktop creates the result view itself before delegating to the base setter.
			resultView = ScrollViewTransform.Create<MultiLapResultViewBase>();
			base.SetMultiLapResult(resultData);
		}

		public override void SetPowerSavingsResult(PowerSavingsResultData resultData, string title)
		{
			resultView = ScrollViewTransform.Create<PowerSavingsResultViewBase>();
			base.SetPowerSavingsResult(resultData, title);
		}

		public override void SetRouteDetail(Backend.Route.Detail.RouteDetailData route, UnitSystem unitSystem, Action<bool> favouriteAction)
		{
			base.SetRouteDetail(route, unitSystem, favouriteAction);
			UpdateNavigation();
		}

		public override void SetLiveSegments(ActivityLiveSegmentResultsData liveSegmentsResults, int segmentsOnRoute, UnitSystem unitSystem, Action showConnectedApps)
		{
			base.SetLiveSegments(liveSegmentsResults, segmentsOnRoute, unitSystem, showConnectedApps);
			UpdateNavigation();
		}

		/// <summary>
		/// Zones sit 20 below the activity info; rating and upload follow to the right on the same
		/// top, each 20 apart. For example, info bottom 300 puts zones, rating and upload at top
		/// 320. The result view is vertically centred on the career view and placed to its right,
		/// and live segments go 20 below the zones.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			activityZones.Top = activityInfo.Bottom + 20;
			activityZones.Left = activityInfo.Left;

			ratingView.Top = activityZones.Top;
			ratingView.Left = activityZones.Right + 20;

			uploadStateView.Top = activityZones.Top;
			uploadStateView.Left = ratingView.Right + 20;

			if (resultView != null)
			{
				resultView.CenterY = careerView.CenterY;
				resultView.Left = careerView.Right + 20;
			}

			liveSegmentsView.Left = activityZones.Left;
			liveSegmentsView.Top = activityZones.Bottom + 20;
		}

		private void UpdateNavigation()
		{
			// With navigation disabled, no graph is built.
			if (!navigation.enabled) return;
			// The graph is rebuilt from scratch on every call, so stale nodes from removed buttons
			// never remain.
			navigation.Clear();
			var titleClose = navigation.Add(title.CloseButton.ButtonComponent);
			// Optional buttons become null nodes when inactive or absent; the ?? chains below
			// route moves around them.
			var zonesPrev = activityZones.PrevButton.ActiveInHierarchy ? navigation.Add(activityZones.PrevButton.ButtonComponent) : null;
			var zonesNext = activityZones.NextButton.ActiveInHierarchy ? navigation.Add(activityZones.NextButton.ButtonComponent) : null;
			var routeFavourite = routeView.FavouriteButton == null ? null : navigation.Add(routeView.FavouriteButton.ButtonComponent);
			var uploadAction = (uploadStateView.ActionButton == null || uploadStateView.ActionButton.Hidden) ? null : navigation.Add(uploadStateView.ActionButton.ButtonComponent);

			var (ratingViewNodes, ratingEnd) = NavigationNodesFactory.GetRatingViewNodes(navigation, ratingView.RatingView);

			// Live segments
			var liveSegmentViewNodes = new List<Node>();
			Node liveSegmentFirst;
			Node liveSegmentRow1 = null;
			Node liveSegmentLast;

			// Either the list of segment views is navigable, or the fallback panel with an
			// optional connect button is.
			var showLiveSegments = liveSegmentsView.NoDataView == false && liveSegmentsView.HasSegmentsToShow;
			if (showLiveSegments)
			{
				foreach (var view in liveSegmentsView.LiveSegmentsViews)
				{
					liveSegmentViewNodes.Add(navigation.Add(view.SelectableComponent));
				}
				// Segments flagged as present can still yield no views, leaving first and last
				// null.
				liveSegmentFirst = liveSegmentViewNodes.IsNullOrEmpty() ? null : liveSegmentViewNodes[0];
				liveSegmentLast = liveSegmentViewNodes.IsNullOrEmpty() ? null : liveSegmentViewNodes[liveSegmentViewNodes.Count - 1];
			}
			else
			{
				// The connect button is navigable only where an external browser can be used.
				liveSegmentRow1 = AppConfig.CanUseExternalBrowser ? navigation.Add(liveSegmentsView.ConnectStravaAccountButton.ButtonComponent) : null;
				liveSegmentFirst = navigation.Add(liveSegmentsView.SelectableComponent);
				liveSegmentLast = liveSegmentFirst;
			}

			// Each fallback picks the first existing node in priority order; with no favourite
			// button, routeFavouriteOrTitle is the title close button.
			var liveSegmentRow3 = liveSegmentRow1 ?? liveSegmentFirst ?? titleClose;
			var routeFavouriteOrTitle = routeFavourite ?? titleClose;
			var liveSegmentRow2 = ratingEnd ?? liveSegmentRow3;
			var liveSegmentRow2Left = routeFavourite ?? liveSegmentRow2;
			// Moving up from the title wraps to the lowest available element: the last live
			// segment, otherwise upload, rating end, favourite or a zones button.
			var liveSegmentRow1Right = liveSegmentLast ?? uploadAction ?? ratingEnd ?? routeFavourite ?? zonesNext ?? zonesPrev;

			var zonesNextRow1 = zonesNext ?? zonesPrev ?? titleClose;

			// Title
			titleClose
				.Left(liveSegmentRow2Left)
				.Right(liveSegmentRow2Left)
				.Down(liveSegmentRow2Left)
				.Up(liveSegmentRow1Right);

			// ROW 2
			routeFavourite?.Left(zonesNextRow1)
				.Right(titleClose)
				.Down(liveSegmentRow2)
				.Up(titleClose);

			// ROW 3
			NavigationNodesFactory.CreateRatingViewNavigation(ratingViewNodes, zonesNextRow1, uploadAction, liveSegmentRow3, routeFavouriteOrTitle);

			uploadAction?.Left(ratingEnd)
				.Right(titleClose)
				.Down(liveSegmentRow3)
				.Up(routeFavourite);

			// Without a previous-zone button, Left goes to the upload action instead.
			zonesNext?.Left(zonesPrev ?? uploadAction)
				.Right(ratingEnd)
				.Down(liveSegmentRow3)
				.Up(titleClose);

			zonesPrev?.Left(uploadAction)
				.Right(zonesNext)
				.Down(liveSegmentRow3)
				.Up(titleClose);

			// Picks the node that sits directly above the live segments.
			var aboveLiveSegments = zonesPrev ?? zonesNext ?? liveSegmentRow2 ?? routeFavourite ?? titleClose;
			var liveSegmentsUp = liveSegmentRow1 ?? aboveLiveSegments;

			liveSegmentRow1?.Down(liveSegmentFirst)
				.Up(uploadAction ?? aboveLiveSegments);

			if (showLiveSegments)
			{
				// Segments form a vertical chain: the first goes up to the row above, and the last
				// wraps down to the title close button.
				for (int index = 0; index < liveSegmentViewNodes.Count; index++)
				{
					var up = index > 0 ? liveSegmentViewNodes[index - 1] : liveSegmentsUp;
					var down = index < liveSegmentViewNodes.Count - 1 ? liveSegmentViewNodes[index + 1] : titleClose;
					liveSegmentViewNodes[index].Up(up).Down(down);
				}
			}
			else
			{
				// The fallback panel is a single node between the row above and the title close
				// button.
				liveSegmentFirst.Up(liveSegmentsUp).Down(titleClose);
			}

			// Focus starts on the title close button, and the topology is refreshed only after all
			// links are set.
			navigation.Default = titleClose;
			navigation.UpdateTopology();
		}
	}
}
