/*
 * Supplies a one-section list of TrainerFeature values to a UIListView and builds the row view for
 * each one. GetItem reuses a recycled FeatureView by its recycle id or creates one, then hands it
 * the feature and sets its background from the selection state and row parity. Each row shows the
 * feature's name on the left, its selected value on the right, and an arrow at the far right. The
 * view keeps the feature it was last given, so code that holds a row view can read back which
 * feature it shows.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Device.ClassicTrainers
{
	public class FeaturesListViewDataSource : IListViewDataSource
	{
		private const string RecycleId = "FeatureView";

		/// <summary>
		/// The row index goes straight into this list, so the row count reported to the list view
		/// is its Count.
		/// </summary>
		public List<TrainerFeature> Data = new List<TrainerFeature>();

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

		/// <summary>
		/// Recycled views keep their old feature until SetFeatureData runs, so the data is always
		/// assigned before the view is returned.
		/// </summary>
		public UIListViewItem GetItem(UIListView listView, int section, int row)
		{
			var feature = Data[row];

			var view = (FeatureView)listView.GetRecycledItem(RecycleId);
			if (view == null)
			{
				view = UIRect.Create<FeatureView>(listView.transform);
				view.RecycleId = RecycleId;
			}

			view.name = RecycleId + row;
			view.SetFeatureData(feature);
			// Selected rows are blue; unselected even rows are tinted and odd rows are clear, so
			// row 2 is tinted and row 5 is clear.
			view.BackgroundColor = listView.IsItemSelected(new ListViewPath(section, row)) ? Colors.Blue : (row % 2 == 1) ? Colors.Clear : Colors.Black25;

			return view;
		}

		public float GetItemHeight(UIListView listView, int section, int row)
		{
			return FeatureView.ViewHeight;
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

	public class FeatureView : UIListViewItem
	{
		/// <summary>
		/// Kept so the row view can report which feature it currently shows.
		/// </summary>
		public TrainerFeature Feature { get; private set; }

		private UILabel featureNameLabel;
		private UILabel featureSelectedValueLabel;

		private UIImage arrow;

		public const int ViewHeight = 45;

		protected override void Initialize()
		{
			base.Initialize();

			featureNameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
			featureNameLabel.Color = Colors.White;

			featureSelectedValueLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
			featureSelectedValueLabel.Color = Colors.White;

			arrow = UIRect.Create<UIImage>(transform);
			arrow.Sprite = Resources.Load<Sprite>("Images/Icons/arrow-right");
			arrow.Size = new Vector2(11, 22);
		}

		/// <summary>
		/// Both labels are trimmed after their text changes, and a layout pass is requested so
		/// their new widths are used.
		/// </summary>
		public void SetFeatureData(TrainerFeature feature)
		{
			Feature = feature;
			featureNameLabel.Text = feature.FeatureName;
			featureSelectedValueLabel.Text = feature.SelectedValue;

			featureNameLabel.TrimSize();
			featureSelectedValueLabel.TrimSize();

			NeedsLayoutChildren = true;
		}

		/// <summary>
		/// The value label's right inset of 53 clears the 11-wide arrow at inset 22: 22 + 11 = 33,
		/// which leaves a 20 gap.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			featureNameLabel.Layout(0f, 0.5f, 0f, 0.5f, 22, 0, 0, 0);

			featureSelectedValueLabel.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 53, 0);

			arrow.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 22, 0);
		}
	}
}
