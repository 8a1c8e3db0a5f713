namespace BrivoTra.Episerver.AdaptiveImages.Providers
{
    /// <summary>
    /// Represent an image size in terms of width, height and filesize.
    /// </summary>
    public interface IImageSize
    {
        /// <summary>
        /// Get the width.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Get the height.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Get the file-size in bytes. Might be zero if not specified.
        /// </summary>
        int Filesize { get; }
    }
}
