/*
 * Describes one image held by an image provider as a block: the provider name and asset Id, file
 * name, pixel size, alternate text and four crop edges. The ContentReference constructor resolves
 * the content's permanent GUID and looks up the provider registered under
 * AddonSettings.EpiserverImageProviderName. It then copies that provider's metadata into the
 * block. Equality compares every stored field.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Web;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using BrivoTra.Episerver.AdaptiveImages.Providers;

namespace BrivoTra.Episerver.AdaptiveImages.Models
{
    [ContentType(
        GUID = "bb4ba9aa-aa76-4167-91af-9e1f297076fb",
        AvailableInEditMode = false,
        GroupName = "AdaptiveImages")]
    public class SingleImage : BlockData, IEquatable<SingleImage>
    {
        /// <summary>
        /// Backing value for Provider, read when the block's Property collection is null or empty.
        /// </summary>
        private string _provider;

        public SingleImage() { }
        
        public SingleImage(ContentReference contentLink)
        {
            // A null or empty reference is rejected before any lookup.
            if (ContentReference.IsNullOrEmpty(contentLink))
            {
                throw new ArgumentNullException(nameof(contentLink), "No content link specified");
            }

            string contentGuid;

            // A failed GUID lookup is rethrown with the content ID, so the caller can see which
            // reference failed.
            try
            {
                contentGuid = PermanentLinkUtility.FindGuid(contentLink).ToString();
            }
            catch (Exception e)
            {
                throw new ArgumentException($"Failed to resolve GUID for content reference '{contentLink.ID}'", e);
            }

            var provider = ImageProviderFactory.Instance.Resolve(AddonSettings.EpiserverImageProviderName);

            // Without a registered provider under that name the image cannot be described, so
            // construction stops here.
            if (provider == null)
            {
                throw new NotSupportedException("Unable to instantiate image based on ContentReference when there's no \"episerver\" image provider registered.");
            }

            try
            {
                // Any failure from the provider, or from reading its result, is rewrapped with
                // both the content ID and the GUID.
                var metaData = provider.Get(contentGuid);
                
                this.Id = contentGuid;
                this.Provider = provider.Name;
                this.Width = metaData.Width;
                this.Height = metaData.Height;
                this.Filename = metaData.Filename;
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to populate SingleImage from content with ID {contentLink.ID} (GUID: {contentGuid})", e);
            }
        }

        [CultureSpecific]
        public virtual string Id { get; set; }

        [CultureSpecific]
        public virtual string Provider
        {
            get
            {
                // Reads the block property when the block has properties, and the backing field
                // otherwise.
                var provider = this.Property?.Any() == true
                    ? this.GetPropertyValue(x => x.Provider)
                    : _provider;

                if (!string.IsNullOrWhiteSpace(provider))
                {
                    return provider;
                }

                // A blank stored value falls back to the configured default provider, and to null
                // when that is blank too. For example, an empty string reads back as the default
                // name.
                return !string.IsNullOrWhiteSpace(AddonSettings.DefaultProviderName) ? AddonSettings.DefaultProviderName : null;
            }
            set
            {
                // The block property is written only when it exists, but the backing field is
                // always updated so that both read paths see the same value.
                if (this.Property?.Any() == true)
                {
                    this.SetPropertyValue(x => x.Provider, value);
                }

                _provider = value;
            }
        }

        [CultureSpecific]
        public virtual string Filename { get; set; }

        /// <summary>
        /// Range validation limits each crop edge to a value between 0 and 1.
        /// </summary>
        [Range(0, 1)]
        [CultureSpecific]
        public virtual double? Top { get; set; }

        [Range(0, 1)]
        [CultureSpecific]
        public virtual double? Left { get; set; }

        [Range(0, 1)]
        [CultureSpecific]
        public virtual double? Bottom { get; set; }

        [Range(0, 1)]
        [CultureSpecific]
        public virtual double? Right { get; set; }

        [CultureSpecific]
        public virtual int Width { get; set; }

        [CultureSpecific]
        public virtual int Height { get; set; }

        [CultureSpecific]
        public virtual string AlternateText { get; set; }

        public bool Equals(SingleImage other)
        {
            if (other is null)
            {
                return false;
            }

            // Provider is compared through its getter, so a blank stored provider matches one set
            // to the default name. Nullable crop edges are equal when both are null.
            return other.Id == this.Id 
                   && other.Provider == this.Provider
                   && other.AlternateText == this.AlternateText
                   && other.Bottom == this.Bottom
                   && other.Filename == this.Filename
                   && other.Height == this.Height
                   && other.Width == this.Width
                   && other.Left == this.Left
                   && other.Right == this.Right
                   && other.Top == this.Top;
        }
    }
}
