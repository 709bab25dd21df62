/*
 * Shows challenges on desktop as one card per page in a paged view, with a page-dot control
 * beneath it and previous/next arrow buttons on the page view's edges. UpdateView reuses existing
 * pages by index, creates new ChallengeView pages wired to the controller's actions, and trims
 * extra pages from the end. It also sets freshlyUpdated, so the next LayoutChildren scrolls to
 * RequestPageScroll once. A trial card, when shown, always occupies page 0 and shifts the regular
 * challenges by one. Scrolling keeps the dots and arrow visibility in step and raises
 * ButtonVisibilityChanged when an arrow changes. The analytics callbacks read whichever page is
 * currently shown.
 */
using PeldaRia.UI.PageView;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;
using Sydenor.UI.RemoteAnalytics;
using System.Collections.Generic;
using Sydenor.Backend.Challenge.Models;
using System;
using System.Linq;
using UnityEngine.UI;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.UI.Common;

namespace Sydenor.UI.Dashboard.Challenge
{
	public class ChallengesViewDesktop : ChallengesViewBase
	{
		private const string PreviousButtonIcon = "Images/Icons/arrow-left";
		private const string NextButtonIcon = "Images/Icons/arrow-right";

		private UIPageControl pageControl;
		/// <summary>
		/// Set by UpdateView and cleared by the first LayoutChildren after it. This limits the
		/// scroll to RequestPageScroll to a single layout pass.
		/// </summary>
		private bool freshlyUpdated;

		public UIPageView PageView { get; private set; }
		public UIButton PreviousButton { get; private set; }
		public UIButton NextButton { get; private set; }
		public int CurrentSelectedChallenge => PageView.CurrentPage;
		/// <summary>
		/// The page index scrolled to on the first layout after each UpdateView.
		/// </summary>
		public int RequestPageScroll { get; set; }
		/// <summary>
		/// Invoked only when an arrow's hidden state actually flips, not on every scroll.
		/// </summary>
		public Action ButtonVisibilityChanged;

		protected override void Initialize()
		{
			base.Initialize();

			PageView = UIRect.Create<UIPageView>(transform);
			PageView.SetCornerRadius(16);
			PageView.MaskChildren = true;
			PageView.OnValueChanged.AddListener(OnPageViewScroll);

			pageControl = UIRect.Create<UIPageControl>(transform);
			pageControl.ActiveColor = Colors.Yellow;
			pageControl.InactiveColor = Colors.White40;

			PreviousButton = SetButtonVisual("PreviousButton", PreviousButtonIcon, PageView.ShowPreviousPage);
			NextButton = SetButtonVisual("NextButton", NextButtonIcon, PageView.ShowNextPage);

			waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
			waitingIndicator.SetTarget(PageView);
			
			InitAnalytics();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			PageView.Width = Width;
			// Leaves a 32-unit strip under the pages, and the page control takes exactly that
			// height (Height - PageView.Height).
			PageView.Height = Height - 32;
			PageView.Position = Vector2.zero;

			pageControl.Width = Width;
			pageControl.Height = Height - PageView.Height;
			pageControl.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, PageView.Bottom, 0, 0);

			PreviousButton.Layout(0, 0.5f, 0, 0.5f, 6, 0, 0, 0);
			NextButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 6, 0);

			// Later layout passes leave the user's scroll position alone, because the flag is
			// cleared here.
			if (freshlyUpdated)
			{
				PageView.ShowPage(RequestPageScroll);
				PageView.ContentOffsetY = 0;
				freshlyUpdated = false;
			}
		}

		/// <summary>
		/// Desktop shares one indicator over the whole page view, so challengeId is not used.
		/// </summary>
		public override void SetWaitingIndicator(bool waiting, int challengeId)
		{
			if (waiting)
			{
				waitingIndicator.Show();
			}
			else
			{
				waitingIndicator.Hide();
			}
		}

		/// <summary>
		/// With a trial card shown and three challenges, the list grows to four and the loop starts
		/// at index 1, so page 0, which is kept by UpdateTrialChallengeView, is never overwritten.
		/// Existing pages are cast to ChallengeView and refreshed in place. If there were six pages
		/// and the list now has four, pages 5 and then 4 are removed.
		/// </summary>
		public override void UpdateView(IEnumerable<ChallengeItem> challenges, TrialChallengeItem trialChallenge = null)
		{
			List<ChallengeItem> challengesList = challenges.ToList();

			var index = 0;
			if (UpdateTrialChallengeView(trialChallenge))
			{
				challengesList.Insert(0, trialChallenge);
				index++;
			}
			
			for (int i = index; i < challengesList.Count; i++)
			{
				ChallengeItem challenge = challengesList[i];
				if (i < PageView.PageCount)
				{
					((ChallengeView)PageView.GetPage(i)).UpdateView(challenge);
				}
				else
				{
					var view = UIRect.Create<ChallengeView>();
					view.UpdateView(challenge);
					view.RegisterButtonClicked = Controller.RegisterToChallenge;
					view.OpenDetailButtonClicked = Controller.OpenChallengeDetail;
					view.NextRideButtonClicked = async (int id) => await ShowNextRide(id);
					PageView.AddPage(view);
				}
			}

			while (PageView.PageCount > challengesList.Count)
			{
				PageView.RemovePage(PageView.PageCount - 1);
			}
			
			// The dot count follows the final page count, including a trial page.
			pageControl.PageCount = PageView.PageCount;

			freshlyUpdated = true;
			NeedsLayoutChildren = true;
			DataChanged?.Invoke();
		}
		
		/// <summary>
		/// Returns true only when page 0 holds a trial card after the call. When the page view is
		/// empty, it creates either the completed card or the in-progress card and switches the
		/// active dot color. A trial card is added only into an empty page view. If page 0 is a
		/// regular challenge, it returns false and leaves the pages untouched. An existing trial
		/// card is removed when there is no trial data or all tasks were completed at start. It is
		/// replaced by the completed card once all tasks are completed now.
		/// </summary>
		public override bool UpdateTrialChallengeView(TrialChallengeItem trialChallenge)
		{
			if (!Controller.ShouldDisplayTrialChallenge) return false;

			TrialChallengeViewBase view;
			if (PageView.PageCount == 0)
			{
				if (trialChallenge == null || Controller.TrialChallengesCompletedOnStart)
				{
					return false;
				}
				
				if (Controller.TrialChallengesCompleted)
				{
					view = CreateTrialChallengeCompletedView();
				}
				else
				{
					view = CreateTrialChallengeView();
				}
				
				pageControl.ActiveColor = Colors.Workouts.Jonquil;
			}
			else
			{
				if (PageView.GetPage(0) is TrialChallengeViewBase myView)
				{
					view = myView;
				}
				else
				{
					return false;
				}

				if (trialChallenge == null || Controller.TrialChallengesCompletedOnStart)
				{
					PageView.RemovePage(0);
					return false;
				}
				
				if (Controller.TrialChallengesCompleted && view is TrialChallengeView)
				{
					PageView.RemovePage(0);
					view = CreateTrialChallengeCompletedView();
				}
			}

			SetTrialChallengeView(view, trialChallenge);
			return true;
		}

		private UIButton SetButtonVisual(string name, string spriteLocation, UnityAction clickEvent)
		{
			var button = UIRect.Create<UIButton>(PageView.transform, name);
			button.AddComponent<MouseOverPointer>();

			// The image keeps 24x48 while the button grows 1.5x to 36x72, which gives a larger
			// clickable area around the icon.
			button.Size = new Vector2(24, 48);
			button.BackgroundColor = Colors.Clear;
			button.Image.Size = button.Size;
			button.Size *= 1.5f;
			button.Image.Sprite = Resources.Load<Sprite>(spriteLocation);
			button.Image.Color = Colors.Workouts.Light;
			button.CornerRadius = Vector4.one * 10;
			button.OnClick.AddListener(clickEvent);

			return button;
		}

		private TrialChallengeView CreateTrialChallengeView()
		{
			var view = UIRect.Create<TrialChallengeView, TrialChallengeViewController>();
			view.Controller.StartTrialTaskAction = StartTrialChallenge;
			view.Controller.OpenTrialTaskDetailAction = DetailTrialChallenge;
			// Inserted at page 0 so it comes before every challenge page.
			PageView.InsertPage(0, view);
			return view;
		}

		private TrialChallengeCompletedView CreateTrialChallengeCompletedView()
		{
			var view = UIRect.Create<TrialChallengeCompletedView>();
			PageView.InsertPage(0, view);
			return view;
		}

		private void OnPageViewScroll(Vector2 vector)
		{
			// A CurrentPage of -1 means no page is current, and the dots are left as they were.
			if (PageView.CurrentPage != -1)
			{
				pageControl.CurrentPage = PageView.CurrentPage;
			}

			SetVisibilityToButtons();
		}

		private void SetVisibilityToButtons()
		{
			var oldPreviousState = PreviousButton.Hidden;
			var oldNextState = NextButton.Hidden;
			
			// With a single page at index 0, both arrows are hidden.
			PreviousButton.Hidden = PageView.CurrentPage == 0;
			NextButton.Hidden = PageView.CurrentPage == PageView.PageCount - 1;

			if (oldPreviousState != PreviousButton.Hidden || oldNextState != NextButton.Hidden)
			{
				ButtonVisibilityChanged?.Invoke();
			}
		}
		
		private void InitAnalytics()
		{
			try
			{
				PreviousButton
					.GetAnalytics()
					.Init("ChallengesView_Previous", "ChallengesViewDesktop_PreviousButton")
					.WithCurrentPageFnc(GetCurrentPage_Analytics)
					.WithDisplayViewNameFnc(GetCurrentDisplayView_Analytics)
					.WithDisplayedContentIdFnc(GetDisplayedContent_Analytics);

				NextButton
					.GetAnalytics()
					.Init("ChallengesView_Next", "ChallengesViewDesktop_NextButton")
					.WithCurrentPageFnc(GetCurrentPage_Analytics)
					.WithDisplayViewNameFnc(GetCurrentDisplayView_Analytics)
					.WithDisplayedContentIdFnc(GetDisplayedContent_Analytics);
			}
			catch (Exception e)
			{
				log.Warn(e, "Analytics cannot be initialized");
			}
		}
		
		private object GetDisplayedContent_Analytics()
		{
			try
			{
				// The trial page is not a ChallengeView, so the cast throws there. This is caught
				// and reported as an empty string.
				var view = ((ChallengeView)PageView.GetCurrentPage());
				return view.ChallengeId.ToString();
			}
			catch (Exception e)
			{
				log.Warn(e, "Cannot obtain ChallengeId");
				return String.Empty;
			}
		}
		
		private object GetCurrentDisplayView_Analytics()
		{
			try
			{
				var view = PageView.GetCurrentPage();
				return view is TrialChallengeViewBase ? "TPCH" : "Challenge";
			}
			catch (Exception e)
			{
				log.Warn(e, "Cannot obtain ChallengeId for DisplayView attribute");
				return String.Empty;
			}
		}
		
		/// <summary>
		/// Reports pages 1-based: index 2 is reported as 3, while -1 passes through unchanged.
		/// </summary>
		private object GetCurrentPage_Analytics() => PageView.CurrentPage >= 0 ? PageView.CurrentPage + 1 : PageView.CurrentPage;
	}
}
