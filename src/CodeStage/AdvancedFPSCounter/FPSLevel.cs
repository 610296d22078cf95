namespace CodeStage.AdvancedFPSCounter
{
	/// <summary>
	/// Levels of FPS.
	/// </summary>
	public enum FPSLevel : byte
	{
		/// <summary>
		/// High FPS.
		/// </summary>
		Normal,
		/// <summary>
		/// Middle FPS.
		/// </summary>
		Warning,
		/// <summary>
		/// Low FPS.
		/// </summary>
		Critical
	}
}
