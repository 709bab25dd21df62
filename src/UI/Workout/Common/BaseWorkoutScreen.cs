/*
 * Base for workout screens: it adds a background image, an optional top bar, an on-demand
 * full-screen loading indicator and a darker dialog overlay. The activity-indicator, refresh and
 * loading-message methods do nothing when their view is absent, so callers may use them before the
 * view exists or after it is hidden. ShowLoadingIndicator creates the indicator lazily and flags
 * layout so LayoutChildren stretches it over the screen. HideLoadingIndicator destroys it.
 * FromReferenceWidth scales lengths designed for a 1920-wide layout to the current width.
 */
using System;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common.LoadingIndicator;
using Sydenor.UI.Workout.Common.TopBar;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
	public class BaseWorkoutScreen : BaseScreen
	{
		public const string BackButtonPath = "Images/Workouts/Icons/icon-back";
		protected const float ReferenceWidth = 1920;
		protected const float SideInset = 160;
		
		public virtual float VerticallScrollOffsetTop { get; } = 100;
		public virtual float VerticallScrollOffsetBottom { get; } = 100;
		protected TopBarView topBar;
		protected FullScreenLoadingIndicatorView loadingIndicatorView;
		public virtual BreadCrumbNavigationMode BreadCrumbNavigationMode => BreadCrumbNavigationMode.History;

		protected virtual bool CreateTopBarOnInitialize => true; // By default BaseWorkoutScreen will create TopBarView in Initialize method, to overwrite this behavior, override this property and return false
		public virtual UIScrollView GetMainScrollView() =>
			null; // Returns main ScrollView of the screen.

		protected override void Initialize()
		{
			base.Initialize();
			CreateBackgroundImage();
			if (CreateTopBarOnInitialize)
				CreateTopBar();
		}

		public void ShowActivityIndicator()
		{
			if (topBar != null)
				topBar.ShowActivityIndicator();
		}
		
		public void HideActivityIndicator()
		{
			if (topBar != null)
				topBar.HideActivityIndicator();
		}

		public virtual void ShowLoadingIndicator(string message = null, Action cancelAction = null)
		{
			// Creating the indicator only when absent keeps a single instance; repeated calls just
			// replace its message and cancel action, and a null argument is forwarded as null.
			if (loadingIndicatorView == null)
			{
				loadingIndicatorView = UIRect.Create<FullScreenLoadingIndicatorView>(transform);
				loadingIndicatorView.name = "loadingIndicatorView";
				// Requests layout so LayoutChildren sizes the new indicator to the whole screen.
				NeedsLayoutChildren = true;
			}

			SetLoadingIndicatorMessage(message);
			SetLoadingIndicatorCancelAction(cancelAction);
		}

		public virtual void HideLoadingIndicator()
		{
			if (loadingIndicatorView != null)
			{
				Destroy(loadingIndicatorView.gameObject);
				// Clearing the field lets a later Show create a fresh indicator, and it turns the
				// message and cancel setters into no-ops until then.
				loadingIndicatorView = null;
			}
		}

		public void SetLoadingIndicatorMessage(string text)
		{
			if (loadingIndicatorView != null)
				loadingIndicatorView.SetMessage(text);
		}

		public void SetLoadingIndicatorCancelAction(Action action)
		{
			if (loadingIndicatorView != null)
				loadingIndicatorView.SetCancelAction(action);
		}

		public void RefreshTopBar()
		{
			if (topBar != null)
				topBar.Refresh();
		}

		private void CreateTopBar()
		{
			topBar = UIRect.Create<TopBarView>(transform);
			topBar.name = "topBar";
		}

		protected override UIDialogsView CreateDialogsView()
		{
			var dialogsView = base.CreateDialogsView();
			dialogsView.ModalOverlayColor = Colors.Workouts.Black80;
			return dialogsView;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			if (topBar != null)
			{
				// Only position and width are set; the top bar's height comes from the view
				// itself.
				topBar.Position = new Vector2(0, 0);
				topBar.Width = Width;
			}

			if (loadingIndicatorView != null)
			{
				loadingIndicatorView.Position = new Vector2(0, 0);
				loadingIndicatorView.Size = Size;
			}
		}

		/// <summary>
		/// Scales a reference length by the ratio of content widths, with 160 side insets excluded
		/// from both. Width 1280 gives (1280-320)/(1920-320)=0.6, so 500 becomes 300. Width 1920
		/// returns the input unchanged, and widths of 320 or less return 0.
		/// </summary>
		protected float FromReferenceWidth(float referenceWidth)
		{
			var currentWidth = Width;
			if (currentWidth == ReferenceWidth)
			{
				return referenceWidth;
			}

			var currentWidthWithoutContentPadding = currentWidth - SideInset * 2;
			var referenceWidthWithoutContentPadding = ReferenceWidth - SideInset * 2;
			var ratio = currentWidthWithoutContentPadding / referenceWidthWithoutContentPadding;

			if (ratio <= 0)
			{
				return 0;
			}

			return ratio * referenceWidth;
		}
	}
}
