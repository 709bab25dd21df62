/*
 * Shows challenges on mobile as fixed 447x249 cards side by side, as direct children of this
 * transform, arranged by a horizontal layout group with 40-unit spacing and sized to their
 * preferred size. Child index matches list index, with a trial card at index 0 when one is shown.
 * UpdateView refreshes existing children in place, creates missing cards wired to the controller,
 * and destroys any children past the list's end. A single waiting indicator is created lazily and
 * moved onto whichever card is registering.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.UI.Dashboard.Challenge
{
	public class ChallengesViewMobile : ChallengesViewBase
	{
		protected override void Initialize()
		{
			base.Initialize();
			
			var listLayout = this.AddComponent<HorizontalLayoutGroup>();
			listLayout.spacing = 40;
			listLayout.childControlWidth = false;
			listLayout.childControlHeight = false;
			listLayout.childForceExpandWidth = false;
			listLayout.childForceExpandHeight = false;

			var sizeFitter = this.AddComponent<ContentSizeFitter>();
			sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		}

		public override void SetWaitingIndicator(bool waiting, int challengeId)
		{
			// Nothing is shown when no card carries this id.
			ChallengeView challengeView = GetChallengeView(challengeId);
			if (challengeView == null)
			{
				return;
			}
			
			// Recreated if it was never made or has since been destroyed, then re-targeted on
			// every call so it covers the card for this id.
			if (waitingIndicator == null || waitingIndicator.IsDestroyed())
			{
				waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
			}
			
			waitingIndicator.SetTarget(challengeView);
			
			if (waiting)
			{
				waitingIndicator.Show();
			}
			else
			{
				waitingIndicator.Hide();
			}
		}

		public ChallengeView GetFirstChallengeView()
		{
			if (transform.childCount == 0) return null;
			
			// Returns null when there are no children, and also when the first child has no
			// ChallengeView component.
			return transform.GetChild(0).GetComponent<ChallengeView>();
		}

		private ChallengeView GetChallengeView(int challengeId)
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				// Children without a ChallengeView component are skipped rather than failing the
				// search.
				var challengeView = transform.GetChild(i).GetComponent<ChallengeView>();
				if (challengeView != null && challengeView.ChallengeId == challengeId)
				{
					return challengeView;
				}
			}

			return null;
		}

		public override void UpdateView(IEnumerable<ChallengeItem> challenges, TrialChallengeItem trialChallenge = null)
		{
			List<ChallengeItem> challengesList = challenges.ToList();

			// The index starts at 1 when a trial card is shown, so child 0 is left to
			// UpdateTrialChallengeView and each challenge maps to the child at the same index.
			var index = 0;
			if (UpdateTrialChallengeView(trialChallenge))
			{
				challengesList.Insert(0, trialChallenge);
				index++;
			}
			
			for (int i = index; i < challengesList.Count; i++)
			{
				ChallengeItem challenge = challengesList[i];
				if (i < transform.childCount)
				{
					transform.GetChild(i).GetComponent<ChallengeView>().UpdateView(challenge);
				}
				else
				{
					var view = UIRect.Create<ChallengeView>(transform);
					view.Size = new Vector2(447, 249);
					view.SetCornerRadius(16);
					view.UpdateView(challenge);
					view.RegisterButtonClicked = Controller.RegisterToChallenge;
					view.OpenDetailButtonClicked = Controller.OpenChallengeDetail;
					view.NextRideButtonClicked = async (int id) => await ShowNextRide(id);
				}
			}
			
			// Extra children are collected first and destroyed afterwards. Because Destroy is
			// deferred, childCount does not drop during this frame.
			List<GameObject> remainingChildren = new List<GameObject>();
			for (int i = challengesList.Count; i < transform.childCount; i++)
			{
				remainingChildren.Add(transform.GetChild(i).gameObject);
			}
			foreach (GameObject child in remainingChildren)
			{
				Destroy(child);
			}

			NeedsLayoutChildren = true;
			DataChanged?.Invoke();
		}

		public override bool UpdateTrialChallengeView(TrialChallengeItem trialChallenge)
		{
			// Follows the same cases as the desktop version, but works on child objects, and
			// destroyed cards are detached first.
			if (!Controller.ShouldDisplayTrialChallenge) return false;

			TrialChallengeViewBase view;

			if (transform.childCount == 0)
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
					// With no children, the new card lands at index 0 as the first child.
					view = CreateTrialChallengeView();
				}
			}
			else
			{
				view = transform.GetChild(0).GetComponent<TrialChallengeViewBase>();

				if (view == null)
				{
					return false;
				}

				if (trialChallenge == null || Controller.TrialChallengesCompletedOnStart)
				{
					// Destroy takes effect at the end of the frame, so the card is detached first
					// to keep it out of the update that follows.
					view.Parent = null;
					Destroy(view.gameObject);
					return false;
				}
				
				if (Controller.TrialChallengesCompleted && view is TrialChallengeView)
				{
					// The new card is created as the last child, so the old slot is saved and
					// restored to keep the trial card first.
					var index = view.transform.GetSiblingIndex();
					view.Parent = null;
					Destroy(view.gameObject);
					view = CreateTrialChallengeCompletedView();
					view.transform.SetSiblingIndex(index);
				}
			}

			SetTrialChallengeView(view, trialChallenge);
			return true;
		}
		
		private TrialChallengeView CreateTrialChallengeView()
		{
			var view = UIRect.Create<TrialChallengeView, TrialChallengeViewController>(transform);
			view.Controller.StartTrialTaskAction = StartTrialChallenge;
			view.Controller.OpenTrialTaskDetailAction = DetailTrialChallenge;
			view.Size = new Vector2(447, 249);
			view.SetCornerRadius(16);
			return view;
		}

		private TrialChallengeCompletedView CreateTrialChallengeCompletedView()
		{
			var view = UIRect.Create<TrialChallengeCompletedView>(transform);
			view.Size = new Vector2(447, 249);
			view.SetCornerRadius(16);
			return view;
		}
		
		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			// GetComponentsInChildren searches the whole hierarchy, so every active card below
			// this view is flagged for its own layout pass.
			foreach (var challenge in GetComponentsInChildren<ChallengeView>())
			{
				challenge.NeedsLayoutChildren = true;
			}
		}
	}
}
