using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.DebugBar.Memory
{
	/// <summary>
	/// </summary>
	internal class MemoryScreenController : AppScreenController
	{
		//===============================================================================
		// - PRIVATE AND PROTECTED VARIABLES
		//===============================================================================

		MemoryScreenBase screen;

		//===============================================================================
		// - PROTECTED METHODS
		//===============================================================================

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			// Resolved in Awake; works because the screen adds this controller to its own
			// GameObject.
			screen = GetComponent<MemoryScreenBase>();
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		protected override void Start()
		{
			base.Start();
		}
	}
}
