using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.DebugBar.Quality
{
	/// <summary>
	/// </summary>
	public class QualityScreenController : AppScreenController
	{
		//===============================================================================
		// - PRIVATE AND PROTECTED VARIABLES
		//===============================================================================

		QualityScreenBase screen;

		GraphicsQualityController graphicsQualityController;

		/// <summary>
		/// Frame number at which to refresh the resolution text; -1 means no refresh pending.
		/// </summary>
		int frameToUpdateActualGraphicsResolutionText = -1;

		//===============================================================================
		// - PROTECTED METHODS
		//===============================================================================

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			this.screen = GetComponent<QualityScreenBase>();

			// Searched up the parent chain including inactive objects; every handler and UpdateUI
			// dereference it without a null check.
			this.graphicsQualityController = this.gameObject.GetComponentInParent<GraphicsQualityController>(true);

			// Items must be set before the selected index of each dropdown, so the index refers to
			// the new list.
			UpdateUI();
			UpdateActualGraphicsResolutionTextNextFrame();
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		protected void Update()
		{
			// Fires on the target frame or any later one, so a skipped frame still triggers the
			// refresh once.
			if (this.frameToUpdateActualGraphicsResolutionText != -1 && UnityEngine.Time.frameCount - this.frameToUpdateActualGraphicsResolutionText >= 0)
			{
				this.UpdateActualGraphicsResolutionText();
				// Reset to -1 so the refresh runs once per request.
				this.frameToUpdateActualGraphicsResolutionText = -1;
			}
		}

		/// <summary>
		/// Updates the user interface.
		/// </summary>
		protected void UpdateUI()
		{
			this.screen.SetQualityDebugSwitch(this.graphicsQualityController.QualityMode == GraphicsQualityController.QualityModeEnum.DebugQuality);
			this.screen.SetForceLargeResolutionSwitch(this.graphicsQualityController.DebugForceLargeResolutionEnabled);
			this.screen.SetGraphicsResolutionDropdownItems(this.graphicsQualityController.DebugResolutionItems);
			this.screen.SetGraphicsResolutionDropdownSelectedItem(this.graphicsQualityController.DebugResolutionIndex);
			this.screen.SetTextureQualityDropdownItems(this.graphicsQualityController.DebugTextureQualityItems);
			this.screen.SetTextureQualityDropdownSelectedItem(this.graphicsQualityController.DebugTextureQualityIndex);
			this.screen.SetShadowsQualityDropdownItems(this.graphicsQualityController.DebugShadowsQualityItems);
			this.screen.SetShadowsQualityDropdownSelectedItem(this.graphicsQualityController.DebugShadowsQualityIndex);
			this.screen.SetLodBiasDropdownItems(this.graphicsQualityController.DebugLodBiasItems);
			this.screen.SetLodBiasDropdownSelectedItem(this.graphicsQualityController.DebugLodBiasIndex);
			this.screen.SetAntialiasingDropdownItems(this.graphicsQualityController.DebugAntialiasingItems);
			this.screen.SetAntialiasingDropdownSelectedItem(this.graphicsQualityController.DebugAntialiasingIndex);
			this.screen.SetVsyncSwitch(this.graphicsQualityController.DebugIsVsyncEnabled);
			this.screen.SetAnisotropicSwitch(this.graphicsQualityController.DebugIsAnisotropicEnabled);
		}

		//===============================================================================
		// - PUBLIC METHODS
		//===============================================================================

		/// <summary>
		/// Updates the actual graphics resolution text next frame.
		/// </summary>
		public void UpdateActualGraphicsResolutionTextNextFrame()
		{
			// Delayed one frame so Screen.width and Screen.height reflect a resolution change made
			// this frame; repeated calls just move the target.
			this.frameToUpdateActualGraphicsResolutionText = UnityEngine.Time.frameCount + 1;
		}

		/// <summary>
		/// Updates the actual graphics resolution text.
		/// </summary>
		public void UpdateActualGraphicsResolutionText()
		{
			// Shows the resolution Unity currently reports, which can differ from the last
			// requested one shown on the next row.
			this.screen.SetActualGraphicsResolutionText(string.Format("{0} x {1}", UnityEngine.Screen.width, UnityEngine.Screen.height));
			UnityEngine.Vector2Int lastResolutionAttempt = this.graphicsQualityController.LastResolutionAttempt;
			string lastResolutionAttemptReason = this.graphicsQualityController.LastResolutionAttemptReason;
			this.screen.SetActualGraphicsResolutionInfoText(string.Format("Try to set the resolution to {0} x {1} REASON: {2}", lastResolutionAttempt.x, lastResolutionAttempt.y, lastResolutionAttemptReason));
		}

		/// <summary>
		/// Qualities the debug switch value changed.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void QualityDebugSwitchValueChanged(bool value)
		{
			this.graphicsQualityController.SetDebugQuality(value);
			// Toggling debug quality can change resolution, so the actual-resolution rows are
			// refreshed next frame.
			this.UpdateActualGraphicsResolutionTextNextFrame();
		}

		/// <summary>
		/// Forces the large resolution switch value changed.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void ForceLargeResolutionSwitchValueChanged(bool value)
		{
			this.graphicsQualityController.DebugForceLargeResolutionEnabled = value;
			this.UpdateActualGraphicsResolutionTextNextFrame();
		}

		/// <summary>
		/// Graphicses the resolution dropdown value changed.
		/// </summary>
		/// <param name="index">Index.</param>
		public void GraphicsResolutionDropdownValueChanged(int index)
		{
			this.graphicsQualityController.DebugResolutionIndex = index;
			this.UpdateActualGraphicsResolutionTextNextFrame();
		}

		/// <summary>
		/// Textures the quality dropdown value changed.
		/// </summary>
		/// <param name="index">Index.</param>
		public void TextureQualityDropdownValueChanged(int index)
		{
			// Texture, shadow, LOD, antialiasing, vsync and anisotropic changes do not affect
			// resolution, so no text refresh is queued.
			this.graphicsQualityController.DebugTextureQualityIndex = index;
		}

		/// <summary>
		/// Shadowses the quality dropdown value changed.
		/// </summary>
		/// <param name="index">Index.</param>
		public void ShadowsQualityDropdownValueChanged(int index)
		{
			this.graphicsQualityController.DebugShadowsQualityIndex = index;
		}

		/// <summary>
		/// Lods the bias dropdown value changed.
		/// </summary>
		/// <param name="index">Index.</param>
		public void LodBiasDropdownValueChanged(int index)
		{
			this.graphicsQualityController.DebugLodBiasIndex = index;
		}

		/// <summary>
		/// Antialiasings the switch value changed.
		/// </summary>
		/// <param name="value">Selected index.</param>
		public void AntialiasingSwitchValueChanged(int value)
		{
			this.graphicsQualityController.DebugAntialiasingIndex = value;
		}

		/// <summary>
		/// Vsyncs the switch value changed.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void VsyncSwitchValueChanged(bool value)
		{
			this.graphicsQualityController.DebugIsVsyncEnabled = value;
		}

		/// <summary>
		/// Anisotropics the switch value changed.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void AnisotropicSwitchValueChanged(bool value)
		{
			this.graphicsQualityController.DebugIsAnisotropicEnabled = value;
		}
	}
}
