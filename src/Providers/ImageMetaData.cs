using System.Collections.Generic;

namespace BrivoTra.Episerver.AdaptiveImages.Providers
{
    /// <summary>
    /// Has the same members as ImageProviderAsset, but all of them are virtual so a subclass or
    /// proxy can override them.
    /// </summary>
    public class ImageMetaData : IImageProviderAsset
    {
        public virtual string Id { get; set; }
        public virtual string Provider { get; set; }

        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual string Copyright { get; set; }
        public virtual IEnumerable<string> Keywords { get; set; }
        public virtual string Filename { get; set; }
        public virtual int Width { get; set; }
        public virtual int Height { get; set; }
        public virtual long Filesize { get; set; }
        public virtual string Thumbnail { get; set; }
    }
}
