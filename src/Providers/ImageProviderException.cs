/*
 * An exception tied to the image provider that raised it. Both constructors store that provider,
 * and Message adds the provider's name.
 */
using System;

namespace BrivoTra.Episerver.AdaptiveImages.Providers
{
    public class ImageProviderException : Exception
    {
        public IImageProvider Provider { get; protected set; }

        public ImageProviderException(IImageProvider provider, string message) : base(message)
        {
            this.Provider = provider;
        }

        public ImageProviderException(IImageProvider provider, string message, Exception innerException) : base(message, innerException)
        {
            this.Provider = provider;
        }

        /// <summary>
        /// For example, a base message "Timeout" from a provider named "episerver" reads "Timeout
        /// [Image provider: 'episerver']".
        /// </summary>
        public override string Message => $"{base.Message} [Image provider: '{this.Provider.Name}']";
    }
}
