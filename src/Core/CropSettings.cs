using System;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Providers;

namespace BrivoTra.Episerver.AdaptiveImages.Core
{
    /// <summary>
    /// A crop box in source pixels. A missing top or left edge counts as zero.
    /// </summary>
    public class CropSettings
    {
        public int? Top { get; set; }

        public int? Left { get; set; }

        public int? Bottom { get; set; }

        public int? Right { get; set; }

        public int Width => (Right ?? 0) - (Left ?? 0);

        public int Height => (Bottom ?? 0) - (Top ?? 0);

        /// <summary>
        /// A box has a value once both its far edges (right and bottom) are set.
        /// </summary>
        public bool HasValue => Right.HasValue && Bottom.HasValue;

        public bool WouldAffectImage(SingleImage image) => WouldAffectImage(image.Width, image.Height);

        public bool WouldAffectImage(IImageProviderAsset image) => WouldAffectImage(image.Width, image.Height);

        /// <summary>
        /// True when the box leaves out any part of an image of the given size.
        /// </summary>
        private bool WouldAffectImage(int width, int height)
        {
            return HasValue && ((Top ?? 0) > 0 || (Left ?? 0) > 0 || Right < width || Bottom < height);
        }

        /// <summary>
        /// Narrows the box about its centre until it has the given proportions.
        /// </summary>
        public void TweakTo(IProportions proportions)
        {
            if (!HasValue || proportions.Ratio <= 0 || Height <= 0)
            {
                return;
            }

            if ((double)Width / Height > proportions.Ratio)
            {
                var width = (int)Math.Round(Height * proportions.Ratio, 0, MidpointRounding.AwayFromZero);
                Left = (Left ?? 0) + (Width - width) / 2;
                Right = Left + width;
            }
            else
            {
                var height = (int)Math.Round(Width / proportions.Ratio, 0, MidpointRounding.AwayFromZero);
                Top = (Top ?? 0) + (Height - height) / 2;
                Bottom = Top + height;
            }
        }
    }
}
