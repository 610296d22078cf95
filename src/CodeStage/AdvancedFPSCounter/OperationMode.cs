namespace CodeStage.AdvancedFPSCounter
{
	/// <summary>
	/// Operation modes for AFPSCounter functionality.
	/// </summary>
	public enum OperationMode : byte
	{
		/// <summary>
		/// Counter and all its functions are disabled.
		/// </summary>
		Disabled,
		/// <summary>
		/// FPS measurement runs in the background to allow showing statistics at any moment (needed for OnGUI() or Labels modules).<br/>
		/// Allocates extra memory and requires minor resources to keep track on frame rate.
		/// </summary>
		Background,
		/// <summary>
		/// FPS measurement runs continuously and counter is employing all available modules.
		/// </summary>
		Normal
	}
}
