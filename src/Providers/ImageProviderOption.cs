/*
 * A node in a provider's option tree: an Id, a display name, capability flags, an optional page
 * size for search results, and child options that start as an empty list.
 */
using System.Collections.Generic;

namespace BrivoTra.Episerver.AdaptiveImages.Providers
{
    public class ImageProviderOption : IImageProviderOption
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public ImageProviderOptionCapability Capabilities { get; set; }
        public int? SearchResultPageSize { get; set; }

        public IList<IImageProviderOption> Children { get; set; } = new List<IImageProviderOption>();
    }
}
