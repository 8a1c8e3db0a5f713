namespace BrivoTra.Episerver.AdaptiveImages.Rendering
{
	/// <summary>
	/// Progressive rendering. Prepare the frontend for having a down scaled image overlaid.
	/// once the background image is fully loaded. Make it invisible and reveal the down-scaled image version.
	/// </summary>
	public enum ProgressiveRenderingOption
	{
		/// <summary>
		/// No progressive rendering.
		/// </summary>
		None = 0,
		/// <summary>
		/// Standard progressive rendering.
		/// </summary>
		Standard = 1,
		/// <summary>
		/// Strong Progressive rendering. effect is to make the pixels twice as big in width and height.
		/// </summary>
		Steep = 2
	}

}
