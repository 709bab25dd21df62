using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.DebugBar.Memory
{
	/// <summary>
	/// </summary>
	public abstract class MemoryScreenBase : OverlayScreen
	{
		//===============================================================================
		// - PRIVATE AND PROTECTED VARIABLES
		//===============================================================================

		TitleViewBase titleView;

		MemoryScreenController controller;

		//===============================================================================
		// - PROTECTED METHODS
		//===============================================================================

		/// <summary>
		/// Creates the title.
		/// </summary>
		/// <returns>The title.</returns>
		public abstract TitleViewBase CreateTitle();

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			// Added in Awake so the controller's own Awake can find this screen with GetComponent.
			controller = AddComponent<MemoryScreenController>();
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			// Title only; this screen has no other content.
			this.titleView = CreateTitle();
			this.titleView.CloseButtonAction = () => this.Close();
			this.titleView.SetTitle("Memory");
		}

		/// <summary>
		/// Lays the children out.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Title spans the full screen width at the top-left origin.
			this.titleView.Width = Width;
			this.titleView.Position = new Vector2(0, 0);
		}

		//===============================================================================
		// - STATIC METHODS
		//===============================================================================

		/// <summary>
		/// Creates the screen.
		/// </summary>
		/// <returns>The screen.</returns>
		public static MemoryScreenBase CreateScreen()
		{
			// Only the desktop variant is concrete; the other type slots fall back to the abstract
			// base.
			return UIScreen.CreateScreen<MemoryScreenBase,
				MemoryScreenDesktop,
				MemoryScreenBase,
				MemoryScreenBase>();
		}
	}
}
