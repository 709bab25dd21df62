/*
 * Filters the challenge list from the challenge manager down to running challenges and those
 * planned to start within 30 days, then hands that list and the trial challenge to the view on the
 * same GameObject. It repeats this whenever a ChallengesRefreshedMessage arrives. Services and the
 * view are resolved in Awake, so Start's first UpdateChallenges depends on Awake having run, and
 * the dashboard screen is captured only after that first update. The view calls back into this
 * controller to register, open a detail page or start the next ride. Opening a detail page shows a
 * cancellable progress on the dashboard screen, and its cancel action cancels the named child
 * token that is checked before the web screen is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Api;
using Sydenor.UI.Common.Screens;
using UnityEngine;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Route;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.Route.Messages;
using PeldaRia.UI;
using UnityEngine.Events;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Settings;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Dashboard.Challenge
{
	public class ChallengesViewController : AppScreenController, IHandle<ChallengesRefreshedMessage>, IHandle<TrialChallengeDataRefreshedMessage>
	{
		/// <summary>
		/// The same id is used to get the token in OpenChallengeDetail and to cancel it from the
		/// progress cancel action, and this is what links the two.
		/// </summary>
		private const string OpenChallengesCancellationTokenId = "ChallengesView_OpenDetail_CancellationToken";

		/// <summary>
		/// A planned challenge is listed only when its DateFrom falls within this span from now.
		/// </summary>
		private static readonly TimeSpan UpcomingChallengeDisplayLimit = TimeSpan.FromDays(30);

		private IChallengeManager challengeManager;
		private RouteManager routeManager;
		private WorkoutManager workoutManager;
		private IUserManager userManager;
		private IUserSubscriptionManager userSubscriptionManager;
		private ITrialChallengeManager trialChallengeManager;
		private ChallengesViewBase view;
		private SydenorComUrlProvider urlProvider;
		private DashboardScreenBase mainScreen;
		private ICancellationManager cancellationManager;

		public bool HasChallenges { get; private set; }
		public bool ChallengesRefreshed { get; private set; }
		
		/// <summary>
		/// A missing subscription gives false, so a trial counts only when a subscription exists
		/// and reports IsTrialActive.
		/// </summary>
		private bool HasTrial => userSubscriptionManager.UserSubscription?.IsTrialActive == true;

		/// <summary>
		/// Days is whole days, truncated: an expiry 2 days 23 hours away gives 2. It gives 0 when
		/// there is no subscription.
		/// </summary>
		public int RemainingTrialDays => userSubscriptionManager.UserSubscription?.ExpiresIn.Days ?? 0;

		/// <summary>
		/// tvOS builds never show the trial card, even while a trial is active.
		/// </summary>
		public bool ShouldDisplayTrialChallenge => HasTrial && !BuildConfig.IsTvOs;

		public bool TrialChallengesCompleted => trialChallengeManager.AllCompleted;
		
		public bool TrialChallengesCompletedOnStart => trialChallengeManager.AllCompletedOnStart;

		protected override void Awake()
		{
			base.Awake();
			challengeManager = IoC.Get<IChallengeManager>();
			userManager = IoC.Get<IUserManager>();
			userSubscriptionManager = IoC.Get<IUserSubscriptionManager>();
			routeManager = IoC.Get<RouteManager>();
			workoutManager = IoC.Get<WorkoutManager>();
			urlProvider = IoC.Get<SydenorComUrlProvider>();
			trialChallengeManager = IoC.Get<ITrialChallengeManager>();
			cancellationManager = IoC.Get<ICancellationManager>();

			view = GetComponent<ChallengesViewBase>();
			// Lets the view open trial detail pages through this controller's OpenChallengeDetail.
			view.DetailTrialChallenge = OpenChallengeDetail;
		}

		protected override void Start()
		{
			base.Start();
			UpdateChallenges();
			// StartWaiting and StopWaiting check mainScreen for null, so a detail opened before
			// this line runs simply shows no progress.
			mainScreen = ScreensController.Top as DashboardScreenBase;
		}

		public void UpdateChallenges()
		{
			List<ChallengeItem> challenges = challengeManager.GetChallenges().ToList();
			// Actual challenges are always kept, and Planned ones only when they start before now
			// plus 30 days. For example, a planned challenge starting in 20 days is kept and one
			// starting in 45 days is dropped. The result is ordered by the numeric value of
			// Status, highest first, and then by the earliest DateTo.
			challenges = challenges
				.Where(c => c.Status == ChallengeStatus.Actual || (c.Status == ChallengeStatus.Planned && DateTime.Now.Add(UpcomingChallengeDisplayLimit) > c.DateFrom))
				.OrderByDescending(c => c.Status)
				.ThenBy(c => c.DateTo)
				.ToList();
			
			// Counts only the filtered regular challenges. The trial challenge does not affect
			// this flag.
			HasChallenges = challenges.Count > 0;
			view.UpdateView(challenges, trialChallengeManager.GetTrialChallenge());
		}

		/// <summary>
		/// Finds the challenge in the manager's current list and fetches fresh data for each
		/// unfinished segment, one at a time and in segment order. An unknown id returns (null,
		/// null). A route or workout that comes back null is logged and skipped, and segment types
		/// other than Route and Workout are skipped silently, so the list can be shorter than the
		/// number of unfinished segments.
		/// </summary>
		public async Task<(ChallengeItem challenge, List<IChallengeSegmentData> routes)> GetChallengeWithRoutes(int challengeId, CancellationToken cancellationToken = default)
		{
			var challenge = challengeManager.GetChallenges().FirstOrDefault(c => c.Id == challengeId);
			if (challenge == null)
			{
				return (null, null);
			}

			var routes = new List<IChallengeSegmentData>();
			foreach (var challengeSegment in challenge.ChallengeSegments)
			{
				if (challengeSegment.Finished) continue;
				
				if (challengeSegment.SegmentTypeId == ChallengeSegmentType.Route)
				{
					RouteDetailData route = await routeManager.GetFreshRouteDetailAsync(challengeSegment.RouteId, cancellationToken);
					if (route != null)
					{
						// Only the route's RouteInfo goes into the list, not the whole detail
						// object.
						routes.Add(route.RouteInfo);
					}
					else
					{
						log.Warn($"Getting route for challenge {challengeId} failed, route {challengeSegment.RouteId} not found!");
					}
				}
				else if (challengeSegment.SegmentTypeId == ChallengeSegmentType.Workout)
				{
					WorkoutData workout = await workoutManager.GetFreshWorkoutAsync(challengeSegment.WorkoutId, cancellationToken);
					if (workout != null)
					{
						routes.Add(workout);
					}
					else
					{
						log.Warn($"Getting workout for challenge {challengeId} failed, workout {challengeSegment.WorkoutId} not found!");
					}
				}
			}
			
			return (challenge, routes);
		}

		public void StartNextRide(RouteInfoData route)
		{
			// The route is published as selected before the start message, so both reach the UI
			// thread in that order.
			messenger.PublishOnUIThread(new RouteSelectedMessage(route.Id, route, true));
			messenger.PublishOnUIThread(new StartNextRideMessage(route.Id));
		}

		public void OpenWorkoutDetail(int workoutId)
		{
			// Nothing happens unless the screen captured in Start is driven by a
			// DashboardScreenController.
			if (mainScreen.GetController() is DashboardScreenController controller)
			{
				controller.ShowWorkoutDetail(workoutId);
			}
		}

		/// <summary>
		/// Network failures and other API failures show different flash messages. The finally block
		/// clears this challenge's waiting indicator on every path, including success. After a
		/// successful registration the challenge list is fetched again from the server.
		/// </summary>
		public async void RegisterToChallenge(int challengeId)
		{
			try
			{
				view.SetWaitingIndicator(true, challengeId);
				await challengeManager.Register(challengeId);
				await challengeManager.GetFreshChallengesAsync();
			}
			catch (ApiNetworkException ne)
			{
				FlashMessageFactory.CreateError(I18n.General.Get("internetConnectionError") + $" ({ne.Message})").Show();
			}
			catch (ApiException e)
			{
				FlashMessageFactory.CreateError(I18n.General.Get("oopsTryAgainError") + $" ({e.Message})").Show();
			}
			finally
			{
				view.SetWaitingIndicator(false, challengeId);
			}
		}

		void IHandle<ChallengesRefreshedMessage>.Handle(ChallengesRefreshedMessage message)
		{
			UpdateChallenges();
			// The flag is set only after the view has been redrawn, so anyone who sees it true
			// also sees the refreshed cards.
			ChallengesRefreshed = true;
		}

		void IHandle<TrialChallengeDataRefreshedMessage>.Handle(TrialChallengeDataRefreshedMessage message)
		{
			// A null message or null data leaves the current trial card unchanged.
			if (message == null || message.Data == null) return;
			
			view.UpdateTrialChallengeView(message.Data);
		}

		/// <summary>
		/// The token is taken before the await, but it is not passed to the URL request. A cancel
		/// during the request therefore only discards the result at the IsCancellationRequested
		/// check. Any failure to build the authenticated URL falls back to the public URL, and the
		/// progress is stopped in finally either way.
		/// </summary>
		public async void OpenChallengeDetail(int challengeId)
		{
			if (!AppConfig.CanUseExternalBrowser) return;
			
			var ct = cancellationManager.GetCustomChildUserOperationToken(OpenChallengesCancellationTokenId);
			StartWaiting();
			
			Uri uri;
			try
			{
				uri = await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.ChallengeDetails, challengeId);
			}
			catch (Exception e)
			{
				log.Warn(e, "Cannot create url (challenge detail) for user");
				uri = urlProvider.GetPublicUrl(SydenorComPublicUrl.ChallengeDetails, challengeId);
			}
			finally
			{
				StopWaiting();
			}
			
			if (ct.IsCancellationRequested) return;
			
			OpenChallengeDetailInternal(uri);
		}
		
		private void OpenChallengeDetail(string url)
		{
			// Every entry point repeats the external-browser check, so calls that bypass the int
			// overload are gated too.
			if (!AppConfig.CanUseExternalBrowser) return;
			OpenChallengeDetailInternal(new Uri(url));
		}

		private void OpenChallengeDetailInternal(Uri uri)
		{
			if (!AppConfig.CanUseExternalBrowser) return;

			try
			{
				var webScreen = UIScreen.CreateScreen<ChallengeDetailWebScreen>();
				ScreensController.Push(webScreen);
				// The URL is set after the screen has been pushed. Any exception from creating,
				// pushing or setting the screen is logged and swallowed.
				webScreen.SetUrl(uri.ToString());
			}
			catch (Exception e)
			{
				log.Warn(e, "Cannot open challenge detail");
			}
		}

		private void StartWaiting()
		{
			if (mainScreen != null)
			{
				mainScreen.StartProgress(WebScreenLoadingCancelAction);
			}
		}

		private void WebScreenLoadingCancelAction()
		{
			// Cancelling also hides the progress at once, without waiting for the pending URL
			// request to finish.
			cancellationManager.CancelCustomChildUserToken(OpenChallengesCancellationTokenId, true);
			StopWaiting();
		}

		private void StopWaiting()
		{
			if (mainScreen != null)
			{
				mainScreen.StopProgress();
			}
		}
	}
}
