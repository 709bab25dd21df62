/*
 * Adds directional focus navigation to the preset screen for desktop and uses the Apple TV colour
 * slider. UpdateNavigation clears the UINavigation graph and rebuilds it from scratch. It runs
 * after visible list items change, the number of dialogs changes, the screen starts, full-screen
 * mode toggles, or the loading indicator or error view is shown or hidden.
 * AvatarSetupNavigationFactory builds the shared graph. In the plain state the restore button,
 * when it is active, is linked between the top list items and the back button.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.UserProfile.AvatarSetup.Navigation;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.Preset
{
	public class SelectPresetScreenDesktop : SelectPresetScreenBase
	{
		private UINavigation navigation;

		protected override UIColorSlider CreateColorSlider()
		{
			return UIRect.Create<UIColorSliderAppleTv>(transform);
		}

		protected override void Initialize()
		{
			base.Initialize();

			navigation = AddComponent<UINavigation>();

			ListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
			NumberOfDialogsChanged = UpdateNavigation;
		}

		protected override void Start()
		{
			base.Start();

			UpdateNavigation();
		}

		public override void SetFullScreenAvatarView(bool fullScreen)
		{
			base.SetFullScreenAvatarView(fullScreen);
			UpdateNavigation();
		}
		
		public override void ShowLoadingIndicator(string message = null, System.Action cancelAction = null)
		{
			base.ShowLoadingIndicator(message, cancelAction);
			UpdateNavigation();
		}
		
		public override void HideLoadingIndicator()
		{
			base.HideLoadingIndicator();
			UpdateNavigation();
		}
		
		protected override void ShowErrorView()
		{
			base.ShowErrorView();
			UpdateNavigation();
		}
		
		protected override void HideErrorView()
		{
			base.HideErrorView();
			UpdateNavigation();
		}

		private void UpdateNavigation()
		{
			// The graph is cleared first so no links from an earlier state remain.
			navigation.Clear();

			(Node backButton, Node, Node, Node listTopLeft, Node listTopRight) nodes = AvatarSetupNavigationFactory.SetupNavigation(
				navigation,
				backButton.ButtonComponent, colorSlider, avatarView.FullScreenButton.ButtonComponent, closeFullScreenButton.ButtonComponent,
				null,
				null,
				null,
				ListView,
				isFullScreenAvatarView,
			    loadingIndicatorView, errorView);

			// While the error view or loading indicator field is set, or the avatar is
			// full-screen, only the factory's graph is used and the restore button is left out.
			if (errorView != null || loadingIndicatorView != null || isFullScreenAvatarView)
			{
				navigation.UpdateTopology();
				return;
			}
			
			// The restore button gets a node only when it exists and is active.
			Node restoreNode = restoreButton != null && restoreButton.IsActive() ? navigation.Add(restoreButton.ButtonComponent) : null;

			// Moving down from the top-left list item goes to the restore button, or to the
			// top-right item when there is none.
			nodes.listTopLeft.Down(restoreNode ?? nodes.listTopRight);

			// From the restore button, up leads to the top-left item, right to the top-right item
			// and left to the back button.
			restoreNode?
				.Up(nodes.listTopLeft)
				.Right(nodes.listTopRight)
				.Left(nodes.backButton);
			
			// The topology is updated on both paths, after all links are set.
			navigation.UpdateTopology();
		}
	}
}
