/*
 * An image provider over the CMS's media, where an id is a content GUID. The GUID is resolved to
 * ImageData through the permanent link map and IContentLoader. Get decodes the bytes only to read
 * the width and height, while Download returns the stored bytes and MIME type. A malformed or
 * unknown id throws ImageProviderException, which AdaptiveImagesController turns into a 404;
 * Search, Upload and Update throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using BrivoTra.Episerver.AdaptiveImages.Configuration;

namespace BrivoTra.Episerver.AdaptiveImages.Providers.Episerver
{
    /// <summary>
    /// Serves the images in the CMS's media. An image's id is its content GUID.
    /// </summary>
    public class EpiserverImageProvider : IEpiserverImageProvider
    {
        /// <summary>
        /// Registration and lookup in ImageProviderFactory use this name, ignoring case.
        /// </summary>
        public string Name => AddonSettings.EpiserverImageProviderName;

        public string DisplayName => "Episerver";

        /// <summary>
        /// The CMS's media are neither searched nor listed through the media widget.
        /// </summary>
        public IList<IImageProviderOption> Options { get; } = new List<IImageProviderOption>();

        public ImageProviderMetaDataProperty MetadataProperties => default(ImageProviderMetaDataProperty);

        public IImageProviderAsset Get(string id)
        {
            var image = GetImage(id);

            using (var stream = new MemoryStream(image.BinaryData))
            using (var bitmap = Image.FromStream(stream, false, false))
            {
                return new ImageProviderAsset
                {
                    Id = image.ContentGuid.ToString(),
                    Provider = Name,
                    Name = image.Name,
                    Filename = image.Name,
                    Filesize = image.BinaryData.LongLength,
                    Width = bitmap.Width,
                    Height = bitmap.Height
                };
            }
        }

        public IImageProviderAssetData Download(string id)
        {
            var image = GetImage(id);
            return new ImageProviderAssetData { Bytes = image.BinaryData, MimeType = image.MimeType };
        }

        /// <summary>
        /// The image whose content GUID the id is; throws ImageProviderException for any other id.
        /// </summary>
        private ImageData GetImage(string id)
        {
            if (!Guid.TryParse(id, out var guid))
            {
                throw new ImageProviderException(this, $"'{id}' is not a content GUID");
            }

            // An unknown GUID can give an empty reference here, or a ContentNotFoundException from
            // the load below; both end in the same ImageProviderException.
            var contentLink = PermanentLinkUtility.FindContentReference(guid);
            ImageData image = null;
            try
            {
                image = ContentReference.IsNullOrEmpty(contentLink) ? null : ServiceLocator.Current.GetInstance<IContentLoader>().Get<ImageData>(contentLink);
            }
            catch (ContentNotFoundException)
            {
            }

            // A null image covers both an empty reference and content that was not found.
            return image ?? throw new ImageProviderException(this, $"No image has the content GUID '{id}'");
        }

        public IEnumerable<IImageProviderAsset> Search(string criteria, IEnumerable<IImageProviderOption> options = null, int? searchResultPage = null)
        {
            throw new NotSupportedException();
        }

        public IImageProviderAsset Upload(IImageProviderAsset metadata, IImageProviderAssetData payload, IEnumerable<IImageProviderOption> options = null)
        {
            throw new NotSupportedException();
        }

        public IImageProviderAsset Update(IImageProviderAsset metadata, IEnumerable<IImageProviderOption> options = null)
        {
            throw new NotSupportedException();
        }
    }
}
