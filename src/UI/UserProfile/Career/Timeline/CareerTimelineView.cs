/*
 * Builds a vertical career timeline of main levels, each of which can unfold to show its sublevel
 * rows. SetTimelineData destroys any previous views and derives completed, current and in-progress
 * flags from the manager's current level number. It then creates one view per main level and
 * unfolds the levels holding the current and the in-progress sublevels. Unfolding recreates a
 * level's sublevel views and folding destroys them, and each raises ItemsChanged. Height and
 * layout stack main rows at full width, with the sublevel rows of unfolded levels indented 120
 * units beneath them.
 */
using PeldaRia.UI;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Timeline
{
	public class CareerTimelineView : UIView
	{
		/// <summary>
		/// This model is shared by every step, holds the view references, and is emptied and
		/// rebuilt on each SetTimelineData.
		/// </summary>
		private readonly List<MainLevel> levels = new List<MainLevel>();

		/// <summary>
		/// Raised after every fold or unfold, so listeners can re-query the height or the
		/// navigation buttons.
		/// </summary>
		public Action ItemsChanged { get; set; }

		public void SetTimelineData(CareerManager careerManager)
		{
			// Order matters: old views are destroyed first, then the model is rebuilt, then main
			// views are created, and unfolding needs those views to exist.
			ClearLevels();
			PrepareData(careerManager);
			CreateMainLevelViews();
			for (int i = 0; i < levels.Count; i++)
			{
				MainLevel mainLevel = levels[i];
				// If the current and in-progress sublevels fall in the same main level, that level
				// is unfolded twice. The second pass destroys and recreates its sublevel views.
				if (mainLevel.IsCurrent || mainLevel.IsInProgress)
				{
					UnfoldLevel(i);
				}
			}
			NeedsLayoutChildren = true;
		}

		public void SetPreferredHeight()
		{
			Height = GetPreferredHeight();
			NeedsLayoutChildren = true;
		}

		/// <summary>
		/// Sums the same rows that LayoutChildren stacks: every main view, plus the sublevel views
		/// of unfolded levels.
		/// </summary>
		public float GetPreferredHeight()
		{
			float height = 0f;
			foreach (MainLevel level in levels)
			{
				if (!(level.View == null))
				{
					height += level.View.Height;
					if (!level.View.IsUnfolded)
					{
						continue;
					}
					foreach (Sublevel sublevel in level.Sublevels)
					{
						if (sublevel.View != null)
						{
							height += sublevel.View.Height;
						}
					}
				}
			}
			return height;
		}

		private void PrepareData(CareerManager careerManager)
		{
			careerManager.GetCurrentLevel(out int currentLevelNr);
			// A current level number of -1 leaves levels empty, so the timeline shows no rows.
			if (currentLevelNr == -1)
			{
				return;
			}
			List<CareerMainLevelData> mainLevels = careerManager.GetMainLevels()?.ToList();
			if (mainLevels == null)
			{
				return;
			}
			// sublevelNr is a running sublevel index across all main levels, compared with
			// currentLevelNr. For example, with currentLevelNr 4, sublevels 0 to 4 are completed,
			// 4 is current and 5 is in progress.
			int sublevelNr = 0;
			for (int i = 0; i < mainLevels.Count; i++)
			{
				MainLevel mainLevel = new MainLevel();
				CareerMainLevelData data = mainLevels[i];
				mainLevel.Data = data;
				mainLevel.CompletionData = careerManager.GetLevelHistory(data.Id);
				levels.Add(mainLevel);
				for (int j = 0; j < mainLevel.Data.Sublevels.Count; j++)
				{
					Sublevel sublevel = new Sublevel();
					CareerLevelData sublevelData = mainLevel.Data.Sublevels[j];
					sublevel.Data = sublevelData;
					sublevel.CompletionData = careerManager.GetLevelHistory(sublevelData.Id);
					sublevel.IsCompleted = sublevelNr <= currentLevelNr;
					sublevel.IsCurrent = sublevelNr == currentLevelNr;
					// The in-progress sublevel is the one right after the current one, and it can
					// belong to the next main level.
					sublevel.IsInProgress = sublevelNr == currentLevelNr + 1;
					mainLevel.Sublevels.Add(sublevel);
					sublevelNr++;
				}
			}
			// Second pass: a main level is completed only if all its sublevels are, so a level
			// with no sublevels counts as completed. It is current or in progress if any of its
			// sublevels is.
			for (int i = 0; i < levels.Count; i++)
			{
				MainLevel mainLevel = levels[i];
				MainLevel previousLevel = ((i > 0) ? levels[i - 1] : null);
				mainLevel.IsCompleted = true;
				mainLevel.IsCurrent = false;
				mainLevel.IsInProgress = false;
				mainLevel.IsNextLevel = false;
				for (int k = 0; k < mainLevel.Sublevels.Count; k++)
				{
					Sublevel sublevel = mainLevel.Sublevels[k];
					if (!sublevel.IsCompleted)
					{
						mainLevel.IsCompleted = false;
					}
					if (sublevel.IsCurrent)
					{
						mainLevel.IsCurrent = true;
					}
					if (sublevel.IsInProgress)
					{
						mainLevel.IsInProgress = true;
					}
				}
				// The level after the one holding the in-progress sublevel is marked as the next
				// level.
				if (previousLevel != null && previousLevel.IsInProgress)
				{
					mainLevel.IsNextLevel = true;
				}
			}
		}

		private void CreateMainLevelViews()
		{
			for (int i = 0; i < levels.Count; i++)
			{
				MainLevel mainLevel = levels[i];
				CareerTimelineMainLevelView mainLevelView = GetMainLevelView();
				SetMainLevelView(mainLevelView, i);
				mainLevel.View = mainLevelView;
			}
		}

		private void SetMainLevelView(CareerTimelineMainLevelView view, int index)
		{
			MainLevel mainLevel = levels[index];
			MainLevel nextLevel = ((index < levels.Count - 1) ? levels[index + 1] : null);
			// Only the first row draws a top separator.
			view.TopSeparatorHidden = index != 0;
			view.SetState(mainLevel.IsCompleted, mainLevel.IsCurrent, mainLevel.IsInProgress, mainLevel.IsNextLevel);
			view.SetLevelIcon(mainLevel.Data.BadgeData.Url);
			view.SetLevelName(mainLevel.Data.Title);
			// A completed level with a successor shows a points range from its own points to the
			// next level's points, and a date range when both have history. The last level and
			// incomplete levels show only their own points.
			if (mainLevel.IsCompleted && nextLevel != null)
			{
				view.SetCareerPoints(mainLevel.CareerPoints, nextLevel.CareerPoints);
				if (mainLevel.CompletionData != null && nextLevel.CompletionData != null)
				{
					view.SetDate(mainLevel.CompletionData.ReachedAt, nextLevel.CompletionData.ReachedAt);
				}
			}
			else
			{
				view.SetCareerPoints(mainLevel.CareerPoints);
			}
			// Only completed, non-current levels toggle on click. The current and in-progress
			// levels that SetTimelineData unfolds therefore stay open. Removing listeners first
			// keeps handlers from stacking.
			bool canFold = mainLevel.IsCompleted && !mainLevel.IsCurrent;
			if (canFold)
			{
				view.OnClick.RemoveAllListeners();
				view.OnClick.AddListener(delegate
				{
					if (view.IsUnfolded)
					{
						FoldLevel(index);
					}
					else
					{
						UnfoldLevel(index);
					}
				});
			}
			view.HasMouseOverPointer = canFold;
		}

		private void CreateSublevelViews(MainLevel mainLevel)
		{
			for (int i = 0; i < mainLevel.Sublevels.Count; i++)
			{
				Sublevel sublevel = mainLevel.Sublevels[i];
				CareerTimelineSublevelView sublevelView = GetSublevelView();
				SetSublevelView(sublevelView, sublevel, i);
				sublevel.View = sublevelView;
			}
		}

		private void SetSublevelView(CareerTimelineSublevelView view, Sublevel sublevel, int index)
		{
			view.TopSeparatorHidden = index != 0;
			view.SetState(sublevel.IsCompleted, sublevel.IsCurrent, sublevel.IsInProgress);
			view.SetLevelIcon(sublevel.Data.BadgeData.Url);
			view.SetCareerPoints(sublevel.Data.CareerPoints);
			if (sublevel.CompletionData != null)
			{
				// The cast truncates fractional days. For example, 1.9 days becomes 1, and
				// anything under a day becomes 0, which the row shows as "< 1".
				int days = (int)sublevel.CompletionData.Duration.TotalDays;
				view.SetDaysToComplete(days);
				view.SetGainedDate(sublevel.CompletionData.ReachedAt);
			}
		}

		private CareerTimelineMainLevelView GetMainLevelView()
		{
			return UIRect.Create<CareerTimelineMainLevelView>(this.transform);
		}

		private CareerTimelineSublevelView GetSublevelView()
		{
			return UIRect.Create<CareerTimelineSublevelView>(this.transform);
		}

		private void ClearLevels()
		{
			foreach (MainLevel level in levels)
			{
				ClearMainLevel(level);
			}
			levels.Clear();
		}

		private void ClearMainLevel(MainLevel level)
		{
			if (level.View != null)
			{
				// Unity destroys the object at the end of the frame. Clearing View at once makes
				// later loops treat the row as gone.
				UnityEngine.Object.Destroy(level.View.gameObject);
				level.View = null;
			}
			level.Data = null;
			level.IsCompleted = false;
			level.IsCurrent = false;
			level.IsInProgress = false;
			level.IsNextLevel = false;
			ClearSublevels(level);
		}

		private void ClearSublevels(MainLevel mainLevel)
		{
			foreach (Sublevel sublevel in mainLevel.Sublevels)
			{
				ClearSublevel(sublevel);
			}
			mainLevel.Sublevels.Clear();
		}

		private void ClearSublevel(Sublevel level)
		{
			if (level.View != null)
			{
				UnityEngine.Object.Destroy(level.View.gameObject);
				level.View = null;
			}
			level.Data = null;
			level.IsCompleted = false;
			level.IsCurrent = false;
			level.IsInProgress = false;
		}

		private void DestroySublevelViews(MainLevel mainLevel)
		{
			foreach (Sublevel sublevel in mainLevel.Sublevels)
			{
				if (sublevel.View != null)
				{
					UnityEngine.Object.Destroy(sublevel.View.gameObject);
					sublevel.View = null;
				}
			}
		}

		private void UnfoldLevel(int index)
		{
			if (index >= levels.Count)
			{
				return;
			}
			MainLevel mainLevel = levels[index];
			mainLevel.View.SetUnfolded(unfolded: true);
			// Destroying before creating keeps a repeated unfold from leaving duplicate sublevel
			// rows.
			DestroySublevelViews(mainLevel);
			CreateSublevelViews(mainLevel);
			NeedsLayoutChildren = true;
			if (ItemsChanged != null)
			{
				ItemsChanged();
			}
		}

		private void FoldLevel(int index)
		{
			if (index < levels.Count)
			{
				MainLevel mainLevel = levels[index];
				mainLevel.View.SetUnfolded(unfolded: false);
				DestroySublevelViews(mainLevel);
				NeedsLayoutChildren = true;
				if (ItemsChanged != null)
				{
					ItemsChanged();
				}
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			foreach (MainLevel level in levels)
			{
				if (level.View != null)
				{
					// Every main view gets its width before GetMainLevelCareerPointsViewRigth
					// reads each view's preferred points position.
					level.View.Width = base.Width;
				}
			}
			float mainLevelCareerPointsViewRigth = GetMainLevelCareerPointsViewRigth();
			float top = 0f;
			foreach (MainLevel level in levels)
			{
				CareerTimelineMainLevelView view = level.View;
				if (!(view == null))
				{
					view.Width = base.Width;
					view.Position = new Vector2(0f, top);
					view.SetCareerPointsViewRight(mainLevelCareerPointsViewRigth);
					top = view.Bottom;
					if (!view.IsUnfolded)
					{
						continue;
					}
					foreach (Sublevel sublevel in level.Sublevels)
					{
						CareerTimelineSublevelView sublevelView = sublevel.View;
						if (!(sublevelView == null))
						{
							// Sublevel rows are shifted right by 120 and made 120 narrower, so
							// their right edges line up with the main rows.
							sublevelView.Width = base.Width - 120f;
							sublevelView.Position = new Vector2(120f, top);
							top = sublevelView.Bottom;
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes the smallest preferred right edge across main views so all points columns align.
		/// It returns float.MaxValue when there are no views.
		/// </summary>
		private float GetMainLevelCareerPointsViewRigth()
		{
			float right = float.MaxValue;
			foreach (MainLevel level in levels)
			{
				if (level.View != null)
				{
					right = Mathf.Min(level.View.GetPreferredCareerPointsViewRight(), right);
				}
			}
			return right;
		}

		/// <summary>
		/// Buttons follow the visual order: each main row's button, then the buttons of its visible
		/// sublevel rows.
		/// </summary>
		public List<UnityEngine.UI.Button> GetNavigationButtons()
		{
			List<UnityEngine.UI.Button> buttons = new List<UnityEngine.UI.Button>();
			foreach (MainLevel level in levels)
			{
				buttons.Add(level.View.ButtonComponent);
				if (level.Sublevels.Count > 0)
				{
					buttons.AddRange((from l in level.Sublevels
						where l.View != null
						select l.View.ButtonComponent).ToList());
				}
			}
			return buttons;
		}

		private class MainLevel : BaseLevel
		{
			public CareerMainLevelData Data;

			public CareerTimelineMainLevelView View;

			public bool IsNextLevel;

			/// <summary>
			/// A main level's points are those of its first sublevel, or 0 when it has none.
			/// </summary>
			public int CareerPoints
			{
				get
				{
					if (Sublevels.Count <= 0)
					{
						return 0;
					}
					return Sublevels[0].Data.CareerPoints;
				}
			}

			public readonly List<Sublevel> Sublevels = new List<Sublevel>();
		}

		private class Sublevel : BaseLevel
		{
			public CareerLevelData Data;

			public CareerTimelineSublevelView View;
		}

		/// <summary>
		/// State flags and history data shared by main levels and sublevels. PrepareData sets them,
		/// and the clear methods reset them.
		/// </summary>
		private class BaseLevel
		{
			public bool IsCompleted;

			public bool IsCurrent;

			public bool IsInProgress;

			public CareerLevelCompletionData CompletionData;
		}
	}
}
