using BrivoTra.Episerver.AdaptiveImages.Rendering;

namespace BrivoTra.Episerver.AdaptiveImages.Core
{
    /// <summary>
    /// Builds the url of a rendered image.
    /// </summary>
    public interface IAdaptiveImageUrlBuilder
    {
        /// <summary>
        /// Get the image url for the given render settings.
        /// </summary>
        string GetImageUrl(ImageRenderSettings settings);
    }
}
