/*
 * Raw image content from a provider: the bytes and their MIME type.
 */
namespace BrivoTra.Episerver.AdaptiveImages.Providers
{
    public class ImageProviderAssetData : IImageProviderAssetData
    {
        public string MimeType { get; set; }
        public byte[] Bytes { get; set; }
    }
}
