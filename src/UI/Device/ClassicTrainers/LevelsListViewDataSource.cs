/*
 * Supplies a one-section list of level names to a UIListView, with rows that show the chosen level
 * differently. GetItem reuses or creates a LevelView, sets the alternating background, then calls
 * SetLevel with the row's selection state. SetLevel turns the background blue for the selected row
 * and swaps the select button for a "selected" label. Both controls share the same right-hand
 * slot, and only one of them is active at a time.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using System.Collections.Generic;

namespace Sydenor.UI.Device.ClassicTrainers
{
	public class LevelsListViewDataSource : IListViewDataSource
	{
		private const string RecycleId = "LevelView";

		public List<string> Data = new List<string>();

		#region IListViewDataSource implementation

		public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
		{
			autoDestroy = true;
			return null;
		}

		public float GetHeaderHeight(UIListView listView, int section)
		{
			return 0f;
		}

		public UIListViewItem GetItem(UIListView listView, int section, int row)
		{
			var levelName = Data[row];

			var view = (LevelView)listView.GetRecycledItem(RecycleId);
			if (view == null)
			{
				view = UIRect.Create<LevelView>(listView.transform);
				view.RecycleId = RecycleId;
			}

			// This must run before SetLevel, because SetLevel overrides the color with blue for
			// the selected row.
			view.BackgroundColor = (row % 2 == 1) ? Colors.Clear : Colors.Black25;

			view.SetLevel(levelName, listView.IsItemSelected(new ListViewPath(section, row)));

			return view;
		}

		public float GetItemHeight(UIListView listView, int section, int row)
		{
			return LevelView.ViewHeight;
		}

		public int GetRowCount(UIListView listView, int section)
		{
			return Data.Count;
		}

		public int GetSectionCount(UIListView listView)
		{
			return 1;
		}

		public void UpdateItem(UIListView listView, int section, int row)
		{
		}

		#endregion
	}

	public class LevelView : UIListViewItem
	{
		public UILabel LevelNameLabel;

		private UIButton selectButton;
		private UILabel selectedLabel;

		public const int ViewHeight = 45;

		protected override void Initialize()
		{
			base.Initialize();

			LevelNameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
			LevelNameLabel.Color = Colors.White;

			// The button's width stays between 73 and 150, and SetPreferredWidth fits the
			// translated text within that range.
			selectButton = ButtonFactory.CreateGreen(transform, I18n.General.Get("selectButton").ToUpper(), null, ButtonSize.Small, ButtonStyle.Plain);
			selectButton.Width = 73;
			selectButton.MinWidth = 73;
			selectButton.MaxWidth = 150;
			selectButton.SetPreferredWidth();
			// The button press is routed through the item's own pointer-click handling, so it acts
			// like tapping the row.
			selectButton.OnClick.AddListener(() =>
			{
				OnPointerClick(null);
			});

			selectedLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
			selectedLabel.Color = Colors.White;
			selectedLabel.Text = I18n.General.Get("selectedLabel").ToUpper();
			selectedLabel.TrimSize();
			// Hidden at first; SetLevel decides which of the label and the button is shown.
			selectedLabel.Active = false;
		}

		/// <summary>
		/// Because a view can be recycled, both controls are switched on every call. Only the
		/// selected case touches the background, which leaves the color set by the caller for the
		/// other rows.
		/// </summary>
		public void SetLevel(string level, bool selected)
		{
			LevelNameLabel.Text = level;
			LevelNameLabel.TrimSize();

			selectedLabel.Active = selected;
			selectButton.Active = !selected;

			if (selected)
			{
				BackgroundColor = Colors.Blue;
			}

			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			LevelNameLabel.Layout(0f, 0.5f, 0f, 0.5f, 22, 0, 0, 0);
			selectButton.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 22, 0);
			// The button and the label get identical layout, so they occupy the same spot and only
			// their active state differs.
			selectedLabel.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 22, 0);
		}
	}
}
