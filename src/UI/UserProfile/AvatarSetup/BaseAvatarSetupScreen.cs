/*
 * Lays out an abstract two-column avatar setup screen: the avatar preview sits on the left with
 * the title and back button above it, and a subclass-supplied scroll view fills the right column.
 * A full-screen mode stretches the avatar over the whole screen, hides the column content and
 * shows a separate title and close button. SetFullScreenAvatarView switches which controls are
 * visible and flags a relayout, and LayoutChildren then positions everything for the current mode.
 * Close leaves full-screen mode first and closes the screen only on a later call. The file also
 * declares two message classes, one carrying refreshed category data and one carrying the outcome
 * of saving an avatar setup.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.UserProfile.Career;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
	/// <summary>
	/// Subclasses supply the right-column view through CreateContentView, which Initialize calls
	/// before it creates the avatar view, title and buttons.
	/// </summary>
	public abstract class BaseAvatarSetupScreen : BaseWorkoutScreen
	{
		public const string CloseButtonPath = "Images/Workouts/Icons/icon-close";
		
		/// <summary>
		/// Gap between the bottom of the top bar and the top of the avatar in column mode.
		/// </summary>
		protected const int AvatarTopInset = 208;
		
		/// <summary>
		/// Reference widths passed to FromReferenceWidth to get the left column (title, avatar) and
		/// right column (content) widths.
		/// </summary>
		private const int LeftColumnReferenceWidth = 544;
		private const int RightColumnReferenceWidth = 976;
		
		protected UILabel titleLabel;
		private UILabel titleFullScreenLabel;

		protected UIScrollView contentScrollView;

		protected UIIconButton backButton;
		protected UIIconButton closeFullScreenButton;

		protected AvatarView avatarView;
		/// <summary>
		/// True while the avatar is full-screen; Close, LayoutChildren and subclasses branch on it.
		/// </summary>
		protected bool isFullScreenAvatarView;
		
		public override float VerticallScrollOffsetTop => 340;

		protected abstract UIScrollView CreateContentView();

		protected override void Initialize()
		{
			base.Initialize();

			CloseOnEscape = true;

			contentScrollView = CreateContentView();

			avatarView = UIRect.Create<AvatarView>(transform);
			avatarView.name = nameof(avatarView);
			avatarView.MaskChildren = true;
			avatarView.ShowAvatarCustomizationButton(false);
			avatarView.KeepCustomizationButtonOffset = true;
			avatarView.ShowFullScreenButton(true);
			// Only this button enters full-screen; leaving it goes through Close, which the close
			// button and Escape both reach.
			avatarView.FullScreenButtonClicked = () => SetFullScreenAvatarView(true);
		
			titleLabel = LabelFactory.Create(transform, Sizes.TitleLabel_PreferredHeight, Fonts.Workouts.BarlowCondensed600);
			titleLabel.name = nameof(titleLabel);

			titleLabel.Text = DisplayName;
			titleLabel.Color = Colors.Workouts.White;
			titleLabel.EnableAutoSizing = true;
			// Auto-sizing lets the title shrink to 80% of the preferred height, but never grow
			// past its initial font size.
			titleLabel.FontSizeMin = Sizes.TitleLabel_PreferredHeight * 0.8f;
			titleLabel.FontSizeMax = titleLabel.FontSize;
			titleLabel.Alignment = TextAnchor.MiddleLeft;

			titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
		
			backButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(BackButtonPath));

			backButton.name = nameof(backButton);
			backButton.OnClick.AddListener(Close);
			

			// The full-screen title and close button start hidden; SetFullScreenAvatarView swaps
			// them with the normal title and back button.
			titleFullScreenLabel = LabelFactory.Create(transform, 80, Fonts.Workouts.BarlowCondensed600);
			titleFullScreenLabel.name = nameof(titleFullScreenLabel);
			titleFullScreenLabel.Color = Colors.Workouts.White;
			titleFullScreenLabel.Alignment = TextAnchor.MiddleLeft;
			titleFullScreenLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			titleFullScreenLabel.VerticalOverflow = VerticalWrapMode.Truncate;
			titleFullScreenLabel.Text = I18n.Other.Get("avatarPreview").ToUpper();
			titleFullScreenLabel.Hidden = true;
			
			closeFullScreenButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(CloseButtonPath));

			closeFullScreenButton.name = nameof(closeFullScreenButton);
			// Routed through Close, so in full-screen mode this button only returns to the column
			// layout.
			closeFullScreenButton.OnClick.AddListener(Close);
			closeFullScreenButton.Hidden = true;
		}

		public override UIScrollView GetMainScrollView()
		{
			return contentScrollView;
		}

		/// <summary>
		/// With CloseOnEscape set, a first Escape in full-screen restores the column layout and a
		/// second one closes the screen.
		/// </summary>
		public override void Close()
		{
			if (isFullScreenAvatarView)
			{
				SetFullScreenAvatarView(false);
			}
			else
			{
				base.Close();
			}
		}

		public virtual void SetFullScreenAvatarView(bool fullScreen)
		{
			isFullScreenAvatarView = fullScreen;
			
			if (fullScreen)
			{
				// Without a top bar, vertical offsets are measured from 0.
				float topBarBottom = topBar != null ? topBar.Bottom : 0;
				
				avatarView.ModelViewInsets = new Insets(0f, topBarBottom + 100f, 0f, 0f);
				
				// Each call moves an element after the previous one, giving the order avatar,
				// full-screen title, close button, then top bar last.
				avatarView.SetAsLastSibling();
				titleFullScreenLabel.SetAsLastSibling();
				closeFullScreenButton.SetAsLastSibling();

				if (topBar != null)
				{
					topBar.SetAsLastSibling();
				}
			}
			else
			{
				avatarView.ModelViewInsets = Insets.zero;
			}

			avatarView.ShowFullScreenButton(!fullScreen);
			avatarView.KeepCustomizationButtonOffset = !fullScreen;
			avatarView.ShowFullScreenBackground(fullScreen);
			contentScrollView.Hidden = fullScreen;
			backButton.Hidden = fullScreen;
			titleLabel.Hidden = fullScreen;
			closeFullScreenButton.Hidden = !fullScreen;
			titleFullScreenLabel.Hidden = !fullScreen;
			
			// Positions are not changed here; the flag makes LayoutChildren run later for the new
			// mode.
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			float topBarBottom = topBar != null ? topBar.Bottom : 0;
			
			if (isFullScreenAvatarView)
			{
				// The button is centred inside the left safe-area inset, 120 below the top bar,
				// and the title is vertically centred on it.
				closeFullScreenButton.CenterX = Sizes.ScreenSafeArea_SideInsetUi / 2f;
				closeFullScreenButton.CenterY = topBarBottom + 120f;
				
				titleFullScreenLabel.TrimSize();
				titleFullScreenLabel.Width = Width - Sizes.ScreenSafeArea_SideInsetUi * 2;
				titleFullScreenLabel.Left = Sizes.ScreenSafeArea_SideInsetUi;
				titleFullScreenLabel.CenterY = closeFullScreenButton.CenterY;
				
				avatarView.Width = Width;
				avatarView.Height = Height;
				avatarView.Left = 0;
				avatarView.Top = 0;

				return;
			}

			float leftColumnWidth = FromReferenceWidth(LeftColumnReferenceWidth);
			float rightColumnWidth = FromReferenceWidth(RightColumnReferenceWidth);
			
			backButton.CenterX = Sizes.ScreenSafeArea_SideInsetUi / 2f;
			backButton.CenterY = topBarBottom + 120f;
			
			titleLabel.TrimSize();
			titleLabel.Width = leftColumnWidth;
			titleLabel.Left = Sizes.ScreenSafeArea_SideInsetUi;
			titleLabel.CenterY = backButton.CenterY;

			avatarView.Width = leftColumnWidth;
			// Height is derived from the width by a fixed ratio, e.g. a width of 544 gives a
			// height of about 696.
			avatarView.Height = avatarView.Width / 0.7816092f;
			avatarView.Left = Sizes.ScreenSafeArea_SideInsetUi;
			avatarView.Top = topBarBottom + AvatarTopInset;
			
			// Keeps a 24 margin under the avatar, e.g. with Height 900, Top 300 and height 696 the
			// bottom would be 996, so the height becomes 900 - 300 - 24 = 576 and no longer
			// follows the ratio.
			if (Height < avatarView.Bottom + 24f)
			{
				avatarView.Height = Height - avatarView.Top - 24f;
			}

			// The content column runs from the top bar to the screen bottom and is right-aligned
			// to the safe-area inset.
			contentScrollView.Width = rightColumnWidth;
			contentScrollView.Height = Height - topBarBottom;
			contentScrollView.Top = topBarBottom;
			contentScrollView.Right = Width - Sizes.ScreenSafeArea_SideInsetUi;
		}
	}

	/// <summary>
	/// Stores the given sequence references as they are.
	/// </summary>
	public class CategoriesRefreshedMessage
	{
		public IEnumerable<AvatarCategoryTypeData> CategoryTypes { get; }
		public IEnumerable<AvatarCategoryData> Categories { get; }

		public CategoriesRefreshedMessage(IEnumerable<AvatarCategoryTypeData> types, IEnumerable<AvatarCategoryData> categories)
		{
			CategoryTypes = types;
			Categories = categories;
		}
	}

	/// <summary>
	/// Pairs the new and initial avatar setups with the status of the attempt to save them.
	/// </summary>
	public class UserAvatarSetupChangedMessage
	{
		public enum Status
		{
			Started, Failed, Skipped, Done,
			/// <summary>
			/// Not saved, because the selected part is not owned and saving was not forced.
			/// </summary>
			NotReady
		}
		
		public UserAvatarSetup NewAvatarSetup { get; }
		public UserAvatarSetup InitialAvatarSetup { get; }
		public Status SavingStatus { get; }

		public UserAvatarSetupChangedMessage(UserAvatarSetup newAvatarSetup, UserAvatarSetup initialAvatarSetup, Status savingStatus)
		{
			NewAvatarSetup = newAvatarSetup;
			InitialAvatarSetup = initialAvatarSetup;
			SavingStatus = savingStatus;
		}
	}
}
