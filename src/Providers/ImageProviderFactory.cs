using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace BrivoTra.Episerver.AdaptiveImages.Providers
{
    /// <summary>
    /// The registry of image providers, by name.
    /// </summary>
    public class ImageProviderFactory
    {
        private readonly ConcurrentDictionary<string, IImageProvider> _providers = new ConcurrentDictionary<string, IImageProvider>(StringComparer.OrdinalIgnoreCase);

        public static ImageProviderFactory Instance { get; } = new ImageProviderFactory();

        /// <summary>
        /// Registers a provider, replacing any registered under the same name.
        /// </summary>
        public void Register(IImageProvider provider)
        {
            _providers[provider.Name] = provider;
        }

        /// <summary>
        /// The provider of that name, or null when none is registered.
        /// </summary>
        public IImageProvider Resolve(string name)
        {
            return name != null && _providers.TryGetValue(name, out var provider) ? provider : null;
        }

        public IEnumerable<IImageProvider> List()
        {
            return _providers.Values;
        }

        public void Remove(string name)
        {
            _providers.TryRemove(name, out _);
        }
    }
}
