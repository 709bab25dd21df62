/*
 * Shared base of the settings screens. Awake attaches a SettingsScreenController, and Initialize
 * builds the title, a vertical-only scroll view holding the settings view, and a dialogs layer.
 * Subclasses supply the title and settings views and size the scroll view. Their LayoutChildren
 * then start LayoutInNextFrame, which sizes the scroll content once the settings view has been
 * laid out.
 */
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using System.Collections;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
	public abstract class SettingsScreenBase : BaseScreen
	{
		protected UIScrollView settingsScrollView;
		protected TitleViewBase titleView;
		protected SettingsViewBase settingsView;
		protected DialogsView dialogsView;

		public SettingsScreenController Controller { get; private set; } 

		public override float ScreenScale => UserSettingsLocal.UIScale;

		protected override void Awake()
		{
			base.Awake();
			Controller = AddComponent<SettingsScreenController>();
		}

		public static SettingsScreenBase CreateScreen()
		{
			// The desktop screen fills the last slot as well as the desktop slot.
			return UIScreen.CreateScreen<
				SettingsScreenBase,
				SettingsScreenDesktop,
				SettingsScreenMobile,
				SettingsScreenDesktop>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			CreateBackgroundImage();

			CloseOnEscape = true;

			titleView = CreateTitleView();
			titleView.SetTitle(I18n.Other.Get("menuInRideSettings"));
			titleView.CloseButtonAction = Close;

			settingsScrollView = ScrollViewFactory.Create(transform);
			settingsScrollView.name = "settingsScrollView";
			settingsScrollView.SetCornerRadius(16f);
			settingsScrollView.MaskChildren = true;
			settingsScrollView.BackgroundColor = Colors.White15;

			// This must follow the scroll view's creation, since subclasses parent the settings
			// view to its content; afterwards the view's controller is linked to this screen's
			// controller.
			settingsView = CreateSettingsView();
			settingsView.Controller.ScreenController = Controller;

			settingsScrollView.Horizontal = false;
			Destroy(settingsScrollView.HorizontalScrollBar.gameObject);

			// Created last, so it is the latest child of the screen.
			dialogsView = UIRect.Create<DialogsView>(transform);
		}

		public LanguageChangeTwoButtonDialog ShowLanguageDialog()
		{
			return dialogsView.ShowDialog<LanguageChangeTwoButtonDialog>();
		}

		public virtual void HideRealityLevelSettings()
		{
			settingsView.HideRealityLevelSettings();
		}

		public virtual void HideVideoPlayersSettings()
		{
			settingsView.HideVideoPlayerSettings();
		}

		public virtual void HideGhostRidersSettings()
		{
			settingsView.HideGhostRidersSettings();
		}

		public void SetWorkoutSpecificSettings()
		{
			// Desktop layout and navigation read this flag to switch to the shorter workout list
			// and the fixed list height.
			Controller.Workout = true;
			settingsView.SetWorkoutSpecificSettings();
		}

		public virtual void HideLanguage()
		{
			settingsView.HideLanguage();
		}

		#region Base

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleView.Width = Width;
			titleView.Layout(0.5f, 0, 0.5f, 0);

			dialogsView.Size = Size;
			dialogsView.Layout(0.5f, 0.5f, 0.5f, 0.5f);
		}

		protected IEnumerator LayoutInNextFrame()
		{
			// Waits until the end of the frame, then sizes the scroll content to the settings
			// view's height so every row can be scrolled to, and matches the scroll bar to the
			// view's height.
			yield return new WaitForEndOfFrame();

			settingsView.Layout(0.5f, 0, 0.5f, 0);
			settingsScrollView.Content.Height = settingsView.Height;
			settingsScrollView.VerticalScrollBar.Height = settingsScrollView.Height;
		}

		#endregion

		#region Abstract methods

		protected abstract TitleViewBase CreateTitleView();
		protected abstract SettingsViewBase CreateSettingsView();

		#endregion
	}
}
