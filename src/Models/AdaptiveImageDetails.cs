/*
 * A hidden block type storing an image's id, provider, filename, a nullable crop region bounded to
 * 0–1 per edge, and integer width and height; Provider falls back to a configured default.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace BrivoTra.Episerver.AdaptiveImages.Models
{
    [ContentType(GUID = "d534cfdb-2940-4f79-a565-1edd69fb2955", AvailableInEditMode = false)]
    public class AdaptiveImageDetails : BlockData
    {
        /// <summary>
        /// Holds Provider when the block has no property collection to store it in.
        /// </summary>
        private string _provider;

        public virtual string Id { get; set; }

        public virtual string Provider
        {
            get
            {
#pragma warning disable 618
                // Reads property storage when properties exist, otherwise the field.
                var provider = Property != null && Property.Any() ? this.GetPropertyValue(x => x.Provider) : _provider;
#pragma warning restore 618
                // A null or whitespace provider yields AddonSettings.DefaultProviderName, or null
                // if that is also blank.
                return !string.IsNullOrWhiteSpace(provider) ? provider : (!string.IsNullOrWhiteSpace(AddonSettings.DefaultProviderName) ? AddonSettings.DefaultProviderName : null);
            }
            set
            {
#pragma warning disable 618
                if (Property != null && Property.Any())
                {
                    this.SetPropertyValue(x => x.Provider, value);
                }
#pragma warning restore 618
                // Always updated, so a later read without properties still returns the last value
                // set.
                _provider = value;
            }
        }
        
        public virtual string Filename { get; set; }

        [Range(0d, 1d)]
        public virtual double? Top { get; set; }

        [Range(0d, 1d)]
        public virtual double? Left { get; set; }

        [Range(0d, 1d)]
        public virtual double? Bottom { get; set; }

        [Range(0d, 1d)]
        public virtual double? Right { get; set; }

        public virtual int Width { get; set; }

        public virtual int Height { get; set; }
    }
}
