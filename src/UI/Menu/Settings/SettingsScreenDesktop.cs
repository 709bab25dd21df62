/*
 * Desktop settings screen that fixes the scroll view size and builds a directional focus graph
 * over the settings controls with UINavigation. UpdateNavigation rebuilds that graph from scratch.
 * It is triggered by the settings view's NavigationInit callback, by changes in the number of open
 * dialogs, and after the reality level row is hidden. While a dialog is shown, only the dialog
 * buttons are wired. Otherwise each row links to its neighbours and right to the close button, and
 * the list wraps through the close button at both ends.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
	public class SettingsScreenDesktop : SettingsScreenBase
	{
		/// <summary>
		/// Created in Initialize; UpdateNavigation does nothing while this component is disabled.
		/// </summary>
		private UINavigation navigation;

		#region Base

		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewDesktop>(transform);
		}

		protected override SettingsViewBase CreateSettingsView()
		{
			return UIRect.Create<SettingsViewDesktop>(settingsScrollView.Content.transform);
		}

		protected override void Initialize()
		{
			base.Initialize();

			navigation = AddComponent<UINavigation>();
			// Values passed to UINavigation for moving past the list ends: -128 on the left/up
			// side and 80 on the right/down side.
			navigation.ListLeftUpOverScroll = new Vector2(-128, -128);
			navigation.ListRightDownOverScroll = new Vector2(80, 80);

			// The settings view calls this back to build the graph, and the dialogs view calls it
			// when the dialog count changes, so focus follows what is on screen.
			settingsView.Controller.NavigationInit = UpdateNavigation;
			// Moves the dialogs layer to the end of the sibling order, after the other views of
			// the screen.
			dialogsView.SetAsLastSibling();
			dialogsView.NumberOfDialogsChanged = UpdateNavigation;
		}

		public override void HideRealityLevelSettings()
		{
			base.HideRealityLevelSettings();

			// Rebuilds the graph so it reflects the settings view once the reality level row is
			// hidden.
			UpdateNavigation();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// The scroll view is 500 wide. Outside a workout its height leaves 192 of the screen
			// for the rest, so a 1080-high screen gets an 888-high list.
			settingsScrollView.Width = 500;
			// ride-specific settings have fewer options, fit them into view without scrolling
			settingsScrollView.Height = Controller.Workout ? 356f : Height - 192f;
			settingsScrollView.Layout(0.5f, 0.5f, 0.5f, 0.5f);
			settingsScrollView.Content.Width = settingsScrollView.Width;

			// Content height is set a frame later, by LayoutInNextFrame.
			StartCoroutine(LayoutInNextFrame());
		}

		#endregion

		private void UpdateNavigation()
		{
			// Returns early when the navigation component is disabled, leaving the previous graph
			// untouched.
			if (!navigation.enabled)
				return;

			// Each call starts from an empty graph, so every link below is recreated.
			navigation.Clear();

			if (dialogsView.IsAnyDialogDisplayed)
			{
				// Only the main buttons of the first and last dialogs are added, and with one
				// dialog both come from index 0. The factory wires dialog navigation between them,
				// and the early return keeps the settings rows out of the graph while dialogs are
				// up.
				Node firstDialogButtonNode = navigation.Add(dialogsView.GetDialog(0).MainButton.ButtonComponent);
				Node lastDialogButtonNode = navigation.Add(dialogsView.GetDialog(dialogsView.GetDialogsCount() - 1).MainButton.ButtonComponent);
				NavigationNodesFactory.CreateDialogsNavigation(navigation, dialogsView, firstDialogButtonNode, lastDialogButtonNode, null, null);

				navigation.UpdateTopology();
				return;
			}

			// Both branches set these. The close button becomes the graph's default, and Up from
			// it lands on lastNodeInList, closing the loop.
			Node closeButtonNode, lastNodeInList;

			// The full list is built outside a workout; workouts get the shorter list in the else
			// branch.
			if (!Controller.Workout)
			{
				closeButtonNode = navigation.Add(titleView.CloseButton.ButtonComponent);
				Node powerUnitButtonNode = navigation.Add(settingsView.PowerUnitDropdown.ButtonComponent);
				Node autoPauseButtonNode = navigation.Add(settingsView.AutoPauseToggle.ToggleComponent);
				Node saveCooldownButtonNode = navigation.Add(settingsView.SaveWarmupCooldownToggle.ToggleComponent);
				Node cameraDistanceButtonNode = navigation.Add(settingsView.RiderCameraDistanceDropdown.ButtonComponent);
				Node graphicQualityButtonNode = navigation.Add(settingsView.GraphicsQualityDropdown.ButtonComponent);
				// Rows whose control may be absent get a null node, and the links below skip them
				// with ?? chains. For example, with no video player dropdown, graphics quality
				// links Down straight to video quality, and video quality links Up back to
				// graphics quality.
				Node videoPlayerButtonNode = settingsView.videoPlayerDropdown != null ? navigation.Add(settingsView.videoPlayerDropdown.ButtonComponent) : null;
				Node videoQualityButtonNode = navigation.Add(settingsView.VideoQualityDropdown.ButtonComponent);
				Node draftingButtonNode = navigation.Add(settingsView.DraftingDropdown.ButtonComponent);
				Node hideTrainingRoutesButtonNode = navigation.Add(settingsView.HideNetRidesToggle.ToggleComponent);
				Node showRiderLabelsButtonNode = navigation.Add(settingsView.ShowRiderLabelsToggle.ToggleComponent);
				Node showDetailAltitudeChartButtonNode = navigation.Add(settingsView.ShowDetailAltitudeChartToggle.ToggleComponent);
				Node showNearbyListButtonNode = navigation.Add(settingsView.ShowNearbyListToggle.ToggleComponent);
				Node showSplitInfoButtonNode = navigation.Add(settingsView.ShowSplitInfoToggle.ToggleComponent);
				Node soundsButtonNode = navigation.Add(settingsView.EnableSoundsToggle.ToggleComponent);
				Node allowPanoramaButtonNode = navigation.Add(settingsView.AllowPanoramaToggle.ToggleComponent);
				Node liveSegmentsButtonNode = navigation.Add(settingsView.EnableLiveSegmentsToggle.ToggleComponent);
				Node autoCameraModeSwitchButtonNode = navigation.Add(settingsView.EnableAutoCameraModeSwitchToggle.ToggleComponent);
				Node languageButtonNode = settingsView.LanguageDropdown != null ? navigation.Add(settingsView.LanguageDropdown.ButtonComponent) : null;
				Node uiScaleButtonNode = navigation.Add(settingsView.UIScaleDropdown.ButtonComponent);
				Node realityLevelButtonNode = settingsView.RealityLevelDropdown != null ? navigation.Add(settingsView.RealityLevelDropdown.ButtonComponent) : null;
				// These rows depend on controller capability flags rather than a null check. The
				// three simulator rows come and go together under CanUseSimulators.
				Node useGlobalBikeButtonNode = settingsView.Controller.CanChangeBikeSource ? navigation.Add(settingsView.UseGlobalBikeToggle.ToggleComponent) : null;
				Node ghostRiderCountButtonNode = settingsView.GhostRiderCountDropdown != null ? navigation.Add(settingsView.GhostRiderCountDropdown.ButtonComponent) : null;
				Node simulatorEnabledButtonNode = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorEnabledToggle.ToggleComponent) : null;
				Node simulatorPowerButtonNode = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorPowerDropdown.ButtonComponent) : null;
				Node simulatorConstantPowerButtonNode = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorConstantPowerToggle.ToggleComponent) : null;
				Node showRouteHashButtonNode = settingsView.Controller.CanShowRouteHash ? navigation.Add(settingsView.ShowRouteHashToggle.ToggleComponent) : null;
				Node enableRideNextButtonNode = navigation.Add(settingsView.EnableRideNextToggle.ToggleComponent);

				// First non-null node of the chain; Up from the close button goes here.
				lastNodeInList = enableRideNextButtonNode ?? showRouteHashButtonNode ?? useGlobalBikeButtonNode ?? realityLevelButtonNode ?? uiScaleButtonNode;

				// Close links Left and Down to the first row and Up to the last row, so moving
				// past either end of the list passes through close.
				closeButtonNode.Left(powerUnitButtonNode ?? autoPauseButtonNode).Down(powerUnitButtonNode ?? autoPauseButtonNode).Up(lastNodeInList);
				// From here on, each row links Right to close and Up and Down to neighbouring
				// rows, with ?? chains falling back past absent optional rows; rows that may be
				// missing are wired through ?. only.
				powerUnitButtonNode?.Right(closeButtonNode).Down(autoPauseButtonNode).Up(closeButtonNode);
				autoPauseButtonNode.Right(closeButtonNode).Down(saveCooldownButtonNode).Up(powerUnitButtonNode ?? closeButtonNode);
				saveCooldownButtonNode.Right(closeButtonNode).Down(cameraDistanceButtonNode).Up(autoPauseButtonNode);
				cameraDistanceButtonNode.Right(closeButtonNode).Down(graphicQualityButtonNode).Up(saveCooldownButtonNode);
				graphicQualityButtonNode.Right(closeButtonNode).Down(videoPlayerButtonNode ?? videoQualityButtonNode).Up(cameraDistanceButtonNode);
				videoPlayerButtonNode?.Right(closeButtonNode).Down(videoQualityButtonNode).Up(graphicQualityButtonNode);
				videoQualityButtonNode.Right(closeButtonNode).Down(draftingButtonNode ?? hideTrainingRoutesButtonNode).Up(videoPlayerButtonNode ?? graphicQualityButtonNode);
				draftingButtonNode?.Right(closeButtonNode).Down(hideTrainingRoutesButtonNode).Up(videoQualityButtonNode);
				hideTrainingRoutesButtonNode?.Right(closeButtonNode).Down(showRiderLabelsButtonNode).Up(draftingButtonNode ?? videoQualityButtonNode);
				showRiderLabelsButtonNode.Right(closeButtonNode).Down(showDetailAltitudeChartButtonNode).Up(hideTrainingRoutesButtonNode);
				showDetailAltitudeChartButtonNode.Right(closeButtonNode).Down(showNearbyListButtonNode).Up(showRiderLabelsButtonNode);
				showNearbyListButtonNode.Right(closeButtonNode).Down(showSplitInfoButtonNode).Up(showDetailAltitudeChartButtonNode);
				showSplitInfoButtonNode.Right(closeButtonNode).Down(soundsButtonNode).Up(showNearbyListButtonNode);
				soundsButtonNode.Right(closeButtonNode).Down(allowPanoramaButtonNode).Up(showSplitInfoButtonNode);
				allowPanoramaButtonNode.Right(closeButtonNode).Down(liveSegmentsButtonNode ?? autoCameraModeSwitchButtonNode).Up(soundsButtonNode);
				liveSegmentsButtonNode?.Right(closeButtonNode).Down(autoCameraModeSwitchButtonNode).Up(allowPanoramaButtonNode);
				// Down goes to language when it exists, otherwise straight to UI scale.
				autoCameraModeSwitchButtonNode.Right(closeButtonNode).Down(languageButtonNode ?? uiScaleButtonNode).Up(liveSegmentsButtonNode ?? allowPanoramaButtonNode);
				languageButtonNode?.Right(closeButtonNode).Down(uiScaleButtonNode).Up(autoCameraModeSwitchButtonNode);
				// Below UI scale the next row is the first present of reality level, global bike,
				// ghost riders, simulator or the rows after them, ending at close.
				uiScaleButtonNode.Right(closeButtonNode).Down(realityLevelButtonNode ?? useGlobalBikeButtonNode ?? ghostRiderCountButtonNode ?? simulatorEnabledButtonNode ?? simulatorPowerButtonNode ?? showRouteHashButtonNode ?? enableRideNextButtonNode ?? closeButtonNode).Up(languageButtonNode ?? autoCameraModeSwitchButtonNode);
				realityLevelButtonNode?.Right(closeButtonNode).Down(useGlobalBikeButtonNode ?? ghostRiderCountButtonNode ?? simulatorEnabledButtonNode ?? simulatorPowerButtonNode ?? showRouteHashButtonNode ?? enableRideNextButtonNode ?? closeButtonNode).Up(uiScaleButtonNode);
				useGlobalBikeButtonNode?.Right(closeButtonNode).Down(ghostRiderCountButtonNode ?? simulatorEnabledButtonNode ?? simulatorPowerButtonNode ?? showRouteHashButtonNode ?? enableRideNextButtonNode ?? closeButtonNode).Up(realityLevelButtonNode ?? uiScaleButtonNode);
				ghostRiderCountButtonNode?.Right(closeButtonNode).Down(simulatorEnabledButtonNode ?? simulatorPowerButtonNode ?? showRouteHashButtonNode ?? enableRideNextButtonNode ?? closeButtonNode).Up(useGlobalBikeButtonNode ?? realityLevelButtonNode ?? uiScaleButtonNode);
				simulatorEnabledButtonNode?.Right(closeButtonNode).Down(simulatorPowerButtonNode ?? showRouteHashButtonNode ?? enableRideNextButtonNode ?? closeButtonNode).Up(ghostRiderCountButtonNode ?? useGlobalBikeButtonNode ?? realityLevelButtonNode ?? uiScaleButtonNode);
				// Constant power is linked only after simulator power, since both exist exactly
				// when simulators can be used.
				simulatorPowerButtonNode?.Right(closeButtonNode).Down(simulatorConstantPowerButtonNode).Up(simulatorEnabledButtonNode ?? ghostRiderCountButtonNode ?? useGlobalBikeButtonNode ?? realityLevelButtonNode ?? uiScaleButtonNode);
				simulatorConstantPowerButtonNode?.Right(closeButtonNode).Down(showRouteHashButtonNode ?? enableRideNextButtonNode ?? closeButtonNode).Up(simulatorPowerButtonNode);
				showRouteHashButtonNode?.Right(closeButtonNode).Down(enableRideNextButtonNode ?? closeButtonNode).Up(simulatorConstantPowerButtonNode ?? simulatorEnabledButtonNode ?? ghostRiderCountButtonNode ?? useGlobalBikeButtonNode ?? realityLevelButtonNode ?? uiScaleButtonNode);
				// The last row links Down back to close, completing the wrap.
				enableRideNextButtonNode?.Right(closeButtonNode).Down(closeButtonNode).Up(showRouteHashButtonNode ?? simulatorPowerButtonNode ?? simulatorEnabledButtonNode ?? ghostRiderCountButtonNode ?? useGlobalBikeButtonNode ?? realityLevelButtonNode ?? uiScaleButtonNode);
			}
			else
			{
				// Workout branch, using the same pattern over the rows a workout keeps, with auto
				// pause as the first row.
				closeButtonNode = navigation.Add(titleView.CloseButton.ButtonComponent);
				Node autoPauseButtonNode = navigation.Add(settingsView.AutoPauseToggle.ToggleComponent);
				Node cameraDistanceButtonNode = navigation.Add(settingsView.RiderCameraDistanceDropdown.ButtonComponent);
				Node graphicQualityButtonNode = navigation.Add(settingsView.GraphicsQualityDropdown.ButtonComponent);
				Node videoQualityButtonNode = navigation.Add(settingsView.VideoQualityDropdown.ButtonComponent);
				Node showRiderLabelsButtonNode = navigation.Add(settingsView.ShowRiderLabelsToggle.ToggleComponent);
				Node allowPanoramaButtonNode = navigation.Add(settingsView.AllowPanoramaToggle.ToggleComponent);
				Node ghostRiderCountButtonNode = settingsView.GhostRiderCountDropdown != null ? navigation.Add(settingsView.GhostRiderCountDropdown.ButtonComponent) : null;
				Node simulatorEnabledButtonNode = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorEnabledToggle.ToggleComponent) : null;
				Node simulatorPowerButtonNode = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorPowerDropdown.ButtonComponent) : null;
				Node simulatorConstantPowerButtonNode = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorConstantPowerToggle.ToggleComponent) : null;
				Node showRouteHashButtonNode = settingsView.Controller.CanShowRouteHash ? navigation.Add(settingsView.ShowRouteHashToggle.ToggleComponent) : null;

				// For example, with neither simulators nor route hash available, this is the ghost
				// rider row if present, else allow panorama.
				lastNodeInList = showRouteHashButtonNode ?? simulatorPowerButtonNode ?? simulatorEnabledButtonNode ?? ghostRiderCountButtonNode ?? allowPanoramaButtonNode;

				closeButtonNode.Left(autoPauseButtonNode).Down(autoPauseButtonNode).Up(lastNodeInList);
				autoPauseButtonNode.Right(closeButtonNode).Up(closeButtonNode).Down(cameraDistanceButtonNode);
				cameraDistanceButtonNode.Right(closeButtonNode).Up(autoPauseButtonNode).Down(graphicQualityButtonNode);
				graphicQualityButtonNode.Right(closeButtonNode).Up(cameraDistanceButtonNode).Down(videoQualityButtonNode);
				videoQualityButtonNode.Right(closeButtonNode).Up(graphicQualityButtonNode).Down(showRiderLabelsButtonNode);
				showRiderLabelsButtonNode.Right(closeButtonNode).Up(videoQualityButtonNode).Down(allowPanoramaButtonNode);
				// Below allow panorama the chain falls through absent optional rows; with none of
				// them present, Down goes to close.
				allowPanoramaButtonNode.Right(closeButtonNode).Up(showRiderLabelsButtonNode).Down(ghostRiderCountButtonNode ?? simulatorEnabledButtonNode ?? simulatorPowerButtonNode ?? showRouteHashButtonNode ?? closeButtonNode);
				ghostRiderCountButtonNode?.Right(closeButtonNode).Up(allowPanoramaButtonNode).Down(simulatorEnabledButtonNode ?? simulatorPowerButtonNode ?? showRouteHashButtonNode ?? closeButtonNode);
				simulatorEnabledButtonNode?.Right(closeButtonNode).Down(simulatorPowerButtonNode ?? showRouteHashButtonNode ?? closeButtonNode).Up(ghostRiderCountButtonNode ?? allowPanoramaButtonNode);
				simulatorPowerButtonNode?.Right(closeButtonNode).Down(simulatorConstantPowerButtonNode).Up(simulatorEnabledButtonNode ?? ghostRiderCountButtonNode ?? allowPanoramaButtonNode);
				simulatorConstantPowerButtonNode?.Right(closeButtonNode).Down(showRouteHashButtonNode ?? closeButtonNode).Up(simulatorPowerButtonNode);
				// Route hash, when present, is the last row and links Down to close.
				showRouteHashButtonNode?.Right(closeButtonNode).Down(closeButtonNode).Up(simulatorConstantPowerButtonNode ?? simulatorEnabledButtonNode ?? ghostRiderCountButtonNode ?? allowPanoramaButtonNode);
			}

			// Focus starts on the close button after each rebuild.
			navigation.Default = closeButtonNode;
			// Called once all links are set; the dialog branch does the same before returning.
			navigation.UpdateTopology();
		}
	}
}
