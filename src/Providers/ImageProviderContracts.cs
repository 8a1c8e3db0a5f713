using System.Collections.Generic;

namespace BrivoTra.Episerver.AdaptiveImages.Providers
{
    /// <summary>
    /// Represent the payload of an image provider asset.
    /// </summary>
    public interface IImageProviderAssetData
    {
        /// <summary>
        /// Get the MIME type of the file
        /// </summary>
        string MimeType { get; }

        /// <summary>
        /// Get the bytes of the content.
        /// </summary>
        byte[] Bytes { get; }
    }

    /// <summary>
    /// Represent implementer specific options for image provider.
    /// </summary>
    public interface IImageProviderOption
    {
        /// <summary>
        /// Unique Id of the option. Out of the box values are exposed via <see cref="AssetSortOption"/> and <see cref="ProviderOptionId"/>
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Display name of the option.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Capabilities of the option i.e. In which context the node apply. e.g. List, Search, Upload.
        /// </summary>
        ImageProviderOptionCapability Capabilities { get; }

        /// <summary>
        /// Children providing alternatives for a category of another option.
        /// </summary>
        IList<IImageProviderOption> Children { get; }

        /// <summary>
        /// Number of matches per page.
        /// </summary>
        int? SearchResultPageSize { get; }
    }

    /// <summary>
    /// Metadata options. This also controls which metadata options allowed to be edited by the editor.
    /// editor
    /// </summary>
    public enum ImageProviderMetaDataProperty
    {
        /// <summary>
        /// Values are single bits so properties can be combined with a bitwise OR; 0x01 is unused.
        /// </summary>
        Name = 0x02,
        Filename = 0x04,
        Description = 0x08,
        Keywords = 0x10,
        /// <summary>
        /// The next free bit is 0x40; each new member needs a value that no other member uses.
        /// </summary>
        Copyright = 0x20,
    }

}

/// <summary>
/// Specifies the capabilities of the option.
/// </summary>
public enum ImageProviderOptionCapability
{
    /// <summary>
    /// None is zero, so it can only be checked by equality and not as a bit.
    /// </summary>
    None = 0x00,
    /// <summary>
    /// Single-bit values let an option combine capabilities, e.g. List | Search = 0x06.
    /// </summary>
    List = 0x02,
    Search = 0x04,
    Upload = 0x08,
    Delete = 0x10,
    /// <summary>
    /// Edit is 0x40, so 0x20 is unused; a new capability needs an unused bit.
    /// </summary>
    Edit = 0x40
}
