namespace BrivoTra.Episerver.AdaptiveImages.Core
{
    /// <summary>
    /// Represent a image size constraint indicating that an image may not be smaller than the indicated size in either dimensions.
    /// </summary>
    public interface ISizeConstraint
    {
        /// <summary>
        /// Specifies the minimum allowed width of the related image.
        /// </summary>
        int MinimumWidth { get; }

        /// <summary>
        /// Specifies the minimum allowed height of the related image.
        /// </summary>
        int MinimumHeight { get; }
    }
}
