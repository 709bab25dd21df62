/*
 * Builds the preset variant of the avatar part setup screen. It creates a
 * SelectPresetScreenController and adds a restore-defaults button on top of the avatar view.
 * Picking a row hands the preset to the controller's SetPreset. The restore button calls
 * RestorePreset, and the controller shows or hides that button through UpdateRestoreButton.
 */
using System.Linq;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine.Events;

namespace Sydenor.UI.UserProfile.AvatarSetup.Preset
{
	public class SelectPresetScreenBase : BaseAvatarPartSetupScreen<AvatarPresetData>
	{
		protected UIButton restoreButton;

		protected override BaseAvatarPartSetupScreenController<AvatarPresetData> CreateController()
		{
			return AddComponent<SelectPresetScreenController>();
		}

		/// <summary>
		/// Yields null if the base controller is of another type; CreateController makes it a
		/// SelectPresetScreenController.
		/// </summary>
		public SelectPresetScreenController Controller => base.Controller as SelectPresetScreenController;

		public override string DisplayName => I18n.Other.Get("userProfileModelSetupPresetTitle").ToUpper();

		protected override string SelectedItemText => I18n.Other.Get("avatarSetupLabelWearing").ToUpper();

		protected override AnalyticsComponentButtonId GetListAnalyticsId()
		{
			return new AnalyticsComponentButtonId("SelectPreset_SelectItem", "SelectPresetScreenBase_ContentListView");
		}

		/// <summary>
		/// Returns an empty string for a null list, an out-of-range row or a null item; the section
		/// is ignored.
		/// </summary>
		protected override string GetSelectedItemContentId(int section, int rowIndex)
		{
			if (Data == null || Data.Count <= rowIndex)
			{
				return string.Empty;
			}

			return Data[rowIndex]?.Id ?? string.Empty;
		}

		protected override void Initialize()
		{
			base.Initialize();

			// Parented to the avatar view, so LayoutChildren places it using the avatar view's own
			// width and height.
			restoreButton = ButtonFactory.Workouts.CreateBlack(avatarView.transform, I18n.Other.Get("presetRestoreDefaultsButton"), null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain);
			restoreButton.name = nameof(restoreButton);
			restoreButton.OnClick.AddListener(Controller.RestorePreset);
			InitListViewAnalytics().WithDisplayedViewName("preset");
		}
		
		protected override void OnTryAgainButtonClick()
		{
			base.OnTryAgainButtonClick();
		}

		public void UpdateRestoreButton(bool show)
		{
			// Does nothing if called before Initialize has created the button.
			if (restoreButton == null)
			{
				return;
			}

			restoreButton.Active = show;
		}

		public override void OnItemSelected(int section, int row)
		{
			base.OnItemSelected(section, row);

			if (Data != null)
			{
				// The row is used directly as the list index; the section is not consulted.
				var preset = Data[row];
				Controller.SetPreset(preset);
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			restoreButton.SetPreferredWidth();
			restoreButton.CenterX = avatarView.Width / 2;
			// Horizontally centred, with its bottom 40 above the bottom edge of the avatar view.
			restoreButton.Bottom = avatarView.Height - 40f;
		}
	}
}
