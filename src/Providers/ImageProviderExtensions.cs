/*
 * Helpers over a provider's tree of options. One checks whether a provider offers search or
 * listing, and the other finds an option by Id at any depth of the tree.
 */
using System;
using System.Linq;

namespace BrivoTra.Episerver.AdaptiveImages.Providers
{
    public static class ImageProviderExtensions
    {
        public static bool ShouldBeIncludedInMediaWidget(this IImageProvider imageProvider)
        {
            // Only top-level options are checked; a Search or List flag on any one of them is
            // enough.
            return imageProvider.Options.Any(o => o.Capabilities.HasFlag(ImageProviderOptionCapability.Search) || o.Capabilities.HasFlag(ImageProviderOptionCapability.List));
        }

        public static IImageProviderOption GetOption(this IImageProvider provider, string optionId)
        {
            if (string.IsNullOrWhiteSpace(optionId))
            {
                throw new ArgumentNullException(nameof(optionId), "Option ID must be specified");
            }

            // Select is lazy, so the search stops at the first top-level subtree that yields a
            // match, and returns null when none does.
            return provider.Options.Select(x => FindOptionRecursively(x, optionId)).FirstOrDefault(x => x != null);
        }

        private static IImageProviderOption FindOptionRecursively(IImageProviderOption option, string optionId)
        {
            // Ids match through an exact, case-sensitive comparison at every depth; the
            // case-insensitive filter below only sees results that were already matched this way.
            if (option.Id.Equals(optionId))
            {
                return option;
            }

            if (option.Children?.Any() != true)
            {
                return null;
            }

            // Depth-first: each child's subtree is searched in order, and the first match found
            // wins.
            return option.Children.Select(x => FindOptionRecursively(x, optionId)).Where(x => x?.Id.Equals(optionId, StringComparison.OrdinalIgnoreCase) == true).FirstOrDefault();
        }
    }
}
