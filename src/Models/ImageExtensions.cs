using System;
using System.Linq;
using Newtonsoft.Json;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Shell.Json;

namespace BrivoTra.Episerver.AdaptiveImages.Models
{
    public static class ImageExtensions
    {
        /// <summary>
        /// An image is set when it has an id and a provider; a null image is not set.
        /// </summary>
        public static bool IsSet(this SingleImage image)
        {
            return image != null && !string.IsNullOrWhiteSpace(image.Id) && !string.IsNullOrWhiteSpace(image.Provider);
        }

        /// <summary>
        /// An adaptive image is set when any of its form factors is.
        /// </summary>
        public static bool IsSet(this AdaptiveImage image)
        {
            return image != null && (image.Large.IsSet() || image.Medium.IsSet() || image.Small.IsSet());
        }

        /// <summary>
        /// The crop edges (fractions of the image) in pixels of the image's size. Once any edge is
        /// set, a missing edge is the image's own; with none set the settings are empty.
        /// </summary>
        public static CropSettings GetCropSettings(this SingleImage image)
        {
            if (new[] { image.Top, image.Left, image.Bottom, image.Right }.All(x => x == null))
            {
                return new CropSettings();
            }

            int ToPixels(double fraction, int size) => (int)Math.Round(fraction * size, 0, MidpointRounding.AwayFromZero);

            return new CropSettings
            {
                Top = ToPixels(image.Top ?? 0, image.Height),
                Left = ToPixels(image.Left ?? 0, image.Width),
                Bottom = ToPixels(image.Bottom ?? 1, image.Height),
                Right = ToPixels(image.Right ?? 1, image.Width)
            };
        }

        public static string ToJson(this SingleImage image, Formatting formatting = Formatting.None)
        {
            return image == null ? null : JsonConvert.SerializeObject(image, formatting, new SingleImageConverter());
        }

        public static string ToJson(this AdaptiveImage image, Formatting formatting = Formatting.None)
        {
            return image == null ? null : JsonConvert.SerializeObject(image, formatting, new AdaptiveImageConverter());
        }
    }
}
