/*
 * Desktop variant that adds a UINavigation graph linking the close button, the feature rows and
 * the try button for directional focus movement. The graph is rebuilt from scratch after Set and
 * after each SetFeature, because the selected row and the try button's visibility change the
 * links.
 */
using Sydenor.Backend.Updater;
using Sydenor.UI.Common.Navigation;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Update.New
{
	public class AppUpdatedScreenDesktop : AppUpdatedScreenBase
	{
		private UINavigation navigation;

		protected override void Initialize()
		{
			base.Initialize();
			navigation = AddComponent<UINavigation>();
		}

		public override void Set(List<FeatureInfo> features)
		{
			base.Set(features);
			UpdateNavigation();
		}

		protected override void SetFeature(FeatureInfo feature)
		{
			base.SetFeature(feature);
			UpdateNavigation();
		}

		private void UpdateNavigation()
		{
			// The graph is cleared before rebuilding so nodes from the previous selection are
			// dropped; the close button is re-added as the default focus.
			navigation.Clear();

			var upButton = navigation.Add(closeButton.ButtonComponent);
			navigation.Default = upButton;

			var featureNodeList = new List<Node>();
			foreach (var featureButton in featureButtons)
			{
				featureNodeList.Add(navigation.Add(featureButton.ButtonComponent));
			}
			// With no feature rows, or none selected, only the close button node is added.
			if (featureNodeList.Count == 0)
			{
				navigation.UpdateTopology();
				return;
			}
			var selectedFeatureIndex = featureButtons.IndexOf(featureButtons.FirstOrDefault(fb => fb.Selected));
			if (selectedFeatureIndex < 0)
			{
				navigation.UpdateTopology();
				return;
			}

			// From the close button, Down leads to the first row and Left leads to the selected
			// row.
			upButton.Down(featureNodeList.First())
				.Left(featureNodeList[selectedFeatureIndex]);

			// The try button becomes a node only while it is visible; otherwise each row's Right
			// goes to the close button.
			var tryButtonNode = tryButton.Active
				? navigation.Add(tryButton.ButtonComponent)
				: null;

			// For example, with three rows: row 0 goes Up to the close button, row 2 has no Down
			// neighbour, and rows 1 and 2 go Up to the row above.
			for (int index = 0; index < featureNodeList.Count; index++)
			{
				featureNodeList[index]
					.Up(index == 0 ? upButton : featureNodeList[index - 1])
					.Right(tryButtonNode ?? upButton)
					.Down(index == featureNodeList.Count - 1 ? null : featureNodeList[index + 1]);
			}
			if (tryButtonNode != null)
			{
				// From the try button, Left returns to the selected row, and Up and Right both
				// reach the close button.
				tryButtonNode
					.Left(featureNodeList[selectedFeatureIndex])
					.Up(upButton)
					.Right(upButton);
			}

			navigation.UpdateTopology();
		}
	}
}
