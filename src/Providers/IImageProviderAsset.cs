using System.Collections.Generic;
using EPiServer.Shell;

namespace BrivoTra.Episerver.AdaptiveImages.Providers
{

    /// <summary>
    /// Represent an image provider adaptor..
    /// </summary>
    public interface IImageProviderAsset
    {
        /// <summary>
		/// Id of the asset.
		/// </summary>
        string Id { get; }

        /// <summary>
        /// The associated provider name.
        /// </summary>
		string Provider { get; }
        /// <summary>
        /// Name of the payload. e.g. filename of the media or the name in the case of a content asset.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Description.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Copyright.
        /// </summary>
        string Copyright { get; set; }

        /// <summary>
        /// Keywords.
        /// </summary>
        IEnumerable<string> Keywords { get; set; }

        /// <summary>
        /// Filename of the payload.
        /// </summary>
        string Filename { get; }

        /// <summary>
        /// File size in bytes.
        /// </summary>
        long Filesize { get; }

        /// <summary>
        /// Width of the image.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Height of the image.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Provider specific thumbnail.
        /// </summary>
        string Thumbnail { get; set; }

    }
}
