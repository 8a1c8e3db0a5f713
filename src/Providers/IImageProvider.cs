using System.Collections.Generic;
using EPiServer.Web;

namespace BrivoTra.Episerver.AdaptiveImages.Providers
{
    /// <summary>
    /// Repository for serving and updating assests from image providers e.g. Episerver.
    /// </summary>
    public interface IImageProvider
    {
        /// <summary>
        /// Name of the image provider.
        /// The value forms part of the XHTML source as an attribute value: data-provider="[Name]".
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Display name of the image provider.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Get an asset from the image provider by an id.
        /// </summary>
        /// <param name="id">Represent and id.</param>
        /// <returns>The asset.</returns>
        IImageProviderAsset Get(string id);

        /// <summary>
        /// Download the image payload
        /// </summary>
        /// <param name="id">Id of the remote-side image provider asset.</param>
        /// <returns>Payload of the asset.</returns>
        IImageProviderAssetData Download(string id);

        /// <summary>
        /// Search the image provider with custom options.
        /// </summary>
        /// <param name="criteria">Search critera text.</param>
        /// <param name="options">Provider specific search options.</param>
        /// <param name="searchResultPage">Search resultpage.</param>
        /// <returns>List of <see cref="IImageProviderAsset"/> that are assigned to the same site.</returns>
        IEnumerable<IImageProviderAsset> Search(string criteria, IEnumerable<IImageProviderOption> options = null, int? searchResultPage = null);

        /// <summary>
        /// Upload payload to the imge provider.
        /// </summary>
        /// <param name="metadata">Metadata</param>
        /// <param name="payload">Payload</param>
        /// <param name="options">Provider specific upload options.</param>
        /// <returns>The imageprovider asset.</returns>
        IImageProviderAsset Upload(IImageProviderAsset metadata, IImageProviderAssetData payload, IEnumerable<IImageProviderOption> options = null);

        /// <summary>
        /// Update images will only update the metadata normal e.g. description, keywords, name etc.
        /// No payload will be updated.
        /// </summary>
        /// <param name="metadata">Metadata to be updated.</param>
        /// <param name="options">Provider specific update options.</param>
        /// <returns>Updated asset.</returns>
        IImageProviderAsset Update(IImageProviderAsset metadata, IEnumerable<IImageProviderOption> options = null);

        /// <summary>
        /// List metadata properties to be used for specifying destination data when handling assets.
        /// </summary>
        ImageProviderMetaDataProperty MetadataProperties { get; }

        /// <summary>
        /// Provider specific options.
        /// </summary>
        IList<IImageProviderOption> Options { get; }
    }
}
