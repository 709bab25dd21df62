/*
 * Builds a "what's new" screen with one sidebar button per feature and a content panel for the
 * selected feature's image, title, description and an optional try button. Set creates the buttons
 * from a feature list. It wires each button so a click marks that button selected and shows its
 * feature, then selects the first entry. SetFeature fills the panel and rewires the try button to
 * pass the feature's deeplink to the controller that Awake attaches. LayoutChildren stacks the
 * feature buttons under the sidebar title and places the panel widgets. Subclasses can extend Set
 * and SetFeature.
 */
using Sydenor.Backend.Updater;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Update.New.Temp;
using PeldaRia.UI;
using PeldaRia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Update.New
{
	public class AppUpdatedScreenBase : BaseUpdateScreen
	{
		public AppUpdatedScreenController Controller { get; private set; }
		public override string DisplayName => I18n.General.Get("whatsNew").ToUpper();

		private UICachedRawImageView featureImage;
		private UILabel featureTitleLabel;
		private UILabel featureDescriptionLabel;
		protected UIButton tryButton;

		protected override void Awake()
		{
			base.Awake();
			// The try button listener added in SetFeature calls Controller.ProcessDeepLink, so the
			// controller component is attached here on the same GameObject.
			Controller = AddComponent<AppUpdatedScreenController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			featureImage = UIRect.Create<UICachedRawImageView>(contentBackground.transform);
			featureImage.name = "featureImage";

			featureTitleLabel = UIRect.Create<UILabel>(contentBackground.transform);
			featureTitleLabel.name = "featureTitleLabel";
			featureTitleLabel.SetLargeStyle();

			featureDescriptionLabel = UIRect.Create<UILabel>(contentBackground.transform);
			featureDescriptionLabel.name = "featureDescriptionLabel";
			featureDescriptionLabel.SetMediumStyle();
			featureDescriptionLabel.Alignment = TextAnchor.UpperLeft;

			// The try button is created with a null handler; SetFeature attaches a listener for
			// each feature.
			tryButton = TempButtonFactory.CreateJonquil(contentBackground.transform, I18n.General.Get("tryNowButton").ToUpper(),
				null, ButtonSize.Large, ButtonStyle.Plain, IconPosition.Left);
			tryButton.name = nameof(tryButton);
			tryButton.GetAnalytics().Init("AppUpdated_TryFeature", "AppUpdatedScreen_TryFeatureButton");
		}

		public virtual void Set(List<FeatureInfo> features)
		{
			// A null or empty list creates no buttons and leaves the content labels unchanged.
			if (features.IsNullOrEmpty())
			{
				return;
			}

			// Buttons are appended to featureButtons and are never removed in this class.
			foreach (var feature in features)
			{
				var button = CreateFeatureButton(feature.Name);
				// Each closure captures its own iteration's button and feature, so a click selects
				// that row and shows that row's feature.
				button.ClickAction = () =>
				{
					FeatureButtonSelected(button);
					SetFeature(feature);
				};
			}

			// featureButtons.First() corresponds to features.First() only when featureButtons was
			// empty before this call.
			FeatureButtonSelected(featureButtons.First());
			SetFeature(features.First());
		}

		protected virtual void SetFeature(FeatureInfo feature)
		{
			featureTitleLabel.Text = feature.Name;
			featureDescriptionLabel.Text = feature.Description;
			featureImage.Url = feature.ImageUrl;

			// Clearing all listeners drops the previous feature's deeplink handler, so a click
			// opens only the current feature.
			tryButton.OnClick.RemoveAllListeners();
			// A null or empty deeplink hides the try button instead of leaving it clickable with
			// nothing to do.
			if (string.IsNullOrEmpty(feature.DeeplinkUrl))
			{
				tryButton.Active = false;
			}
			else
			{
				tryButton.Active = true;
				tryButton.OnClick.AddListener(() => Controller.ProcessDeepLink(feature.DeeplinkUrl));
			}

			// Layout runs now so the new texts are sized at once, and the flag requests another
			// pass on the next layout cycle.
			LayoutChildren();
			NeedsLayoutChildren = true;
		}

		private void FeatureButtonSelected(FeatureButton selectedButton)
		{
			featureButtons.ForEach(fb => fb.Selected = false);
			// Matching is by GameObject name ("button" + feature name). If two features share a
			// name, First returns the earlier of the equally named buttons.
			featureButtons.First(fb => fb.name == selectedButton.name).Selected = true;
		}

		private FeatureButton CreateFeatureButton(string featureName)
		{
			var featureButton = UIRect.Create<FeatureButton>(sideBarBackground.transform);
			featureButton.name = "button" + featureName;
			featureButton.Label.Text = featureName;
			featureButton.NeedsLayoutChildren = true;
			featureButtons.Add(featureButton);
			return featureButton;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Rows start 64 px below the title and stack without gaps at 88 px each. For example,
			// with b = whatsNewTitle.Bottom + 64, three rows get Top b, b+88 and b+176.
			var buttonsTop = whatsNewTitle.Bottom + 64;
			foreach (var featureButton in featureButtons)
			{
				featureButton.Width = sideBarBackground.Width;
				featureButton.Height = 88;
				featureButton.Top = buttonsTop;
				featureButton.Left = 0;

				buttonsTop = featureButton.Bottom;
			}

			// In the 960 px content panel, the 864 px image centered at 480 leaves 48 px on each
			// side. The description's width of Width - 96 = 864 matches it.
			featureImage.Size = new Vector2(864, 460);
			featureImage.CenterX = contentBackground.Width / 2;
			featureImage.Top = 48;

			featureTitleLabel.TrimSize();
			featureTitleLabel.Left = featureImage.Left;
			featureTitleLabel.Top = featureImage.Bottom + 48;
			featureDescriptionLabel.TrimSize(contentBackground.Width - 96);
			featureDescriptionLabel.Left = featureTitleLabel.Left;
			featureDescriptionLabel.Top = featureTitleLabel.Bottom + 8;

			tryButton.SetPreferredWidth();
			tryButton.Top = featureDescriptionLabel.Bottom + 48;
			tryButton.Left = featureDescriptionLabel.Left;
		}

		/// <summary>
		/// The list keeps creation order, which is the order of the feature list; the desktop
		/// subclass reads it to build navigation.
		/// </summary>
		protected List<FeatureButton> featureButtons = new List<FeatureButton>();

		/// <summary>
		/// A sidebar row holding a label; a click runs ClickAction, and Selected toggles the
		/// highlight background.
		/// </summary>
		protected class FeatureButton : UIView
		{
			public UILabel Label { get; private set; }
			public Button ButtonComponent { get; private set; }
			public Action ClickAction { get; set; }

			private bool selected;

			public bool Selected
			{
				get => selected;
				set
				{
					// Assigning the current value again skips the background change.
					if (selected == value)
					{
						return;
					}
					selected = value;
					BackgroundColor = selected
						? Colors.Temp.BackgroundInvertedNeutral2
						: Colors.Clear;
				}
			}

			protected override void Initialize()
			{
				base.Initialize();

				Label = UIRect.Create<UILabel>(transform);
				Label.name = nameof(Label);
				Label.SetMediumStyle();
				this.AddComponent<Common.MouseOverPointer>();
				ButtonComponent = AddComponent<Button>();
				// The null-conditional call makes a click do nothing until ClickAction is
				// assigned.
				ButtonComponent.onClick.AddListener(() => ClickAction?.Invoke());
			}

			protected override void LayoutChildren()
			{
				base.LayoutChildren();
				Label.TrimSize();
				Label.CenterY = Height / 2;
				Label.Left = 40;
			}
		}
	}
}
