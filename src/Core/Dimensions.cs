namespace BrivoTra.Episerver.AdaptiveImages.Core
{
    /// <summary>
    /// A width and height in pixels.
    /// </summary>
    public class Dimensions : IDimensions
    {
        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// The normalized proportions of the width and height.
        /// </summary>
        public Proportions Proportions => new Proportions(Width, Height);

        /// <summary>
        /// Landscape when wider than tall; a square counts as portrait.
        /// </summary>
        public Orientation Orientation => Width > Height ? Orientation.Landscape : Orientation.Portrait;
    }
}
