/*
 * Holds three size variants of one image (large, medium and small) as a block that editors cannot
 * create directly. The content-reference constructor builds one SingleImage and puts that same
 * instance in all three slots. Equality compares the slots pairwise through SingleImage.Equals.
 */
using System;
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace BrivoTra.Episerver.AdaptiveImages.Models
{
    [ContentType(
        GUID = "88f20953-0cec-4aab-a8f4-c164a49ca2c4",
        AvailableInEditMode = false,
        GroupName = "AdaptiveImages")]
    public class AdaptiveImage : BlockData, IEquatable<AdaptiveImage>
    {
        public AdaptiveImage()
        {
        }

        public AdaptiveImage(ContentReference contentReference)
        {
            var singleImage = new SingleImage(contentReference);

            this.Large = singleImage;
            this.Medium = singleImage;
            this.Small = singleImage;
        }

        [Display(Order = 1)]
        public virtual SingleImage Large { get; set; }

        [Display(Order = 2)]
        public virtual SingleImage Medium { get; set; }

        [Display(Order = 3)]
        public virtual SingleImage Small { get; set; }

        /// <summary>
        /// A null slot on either side makes the result false, so two images that both lack a Small
        /// image still compare unequal.
        /// </summary>
        public bool Equals(AdaptiveImage other)
        {
            if (other == null)
            {
                return false;
            }

            return (other.Small?.Equals(this.Small) ?? false)
                && (other.Medium?.Equals(this.Medium) ?? false)
                && (other.Large?.Equals(this.Large) ?? false);
        }
    }
}
