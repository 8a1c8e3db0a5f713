/*
 * Settable implementation of IImageProviderAsset with the same members as ImageMetaData, but not
 * virtual: identity, descriptive text, keywords, file name and size, pixel size and a thumbnail.
 */
using System.Collections.Generic;

namespace BrivoTra.Episerver.AdaptiveImages.Providers
{
    public class ImageProviderAsset : IImageProviderAsset
    {
        public string Id { get; set; }
        public string Provider { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Copyright { get; set; }
        public IEnumerable<string> Keywords { get; set; }
        public string Filename { get; set; }
        public long Filesize { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Thumbnail { get; set; }
    }
}
