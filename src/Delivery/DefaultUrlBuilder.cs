/*
 * Builds the url that AdaptiveImagesController answers. The query carries the size only when the
 * settings are resized, the crop only when it would cut part of the image, and the quality when it
 * is set. Every part left out enters the stamp as 0, the same default the controller uses when it
 * checks the stamp.
 */
using System.Collections.Generic;
using System.Web;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Helpers;
using BrivoTra.Episerver.AdaptiveImages.Rendering;

namespace BrivoTra.Episerver.AdaptiveImages.Delivery
{
    /// <summary>
    /// Builds the add-on's own image urls: /AdaptiveImages/{provider}/{id}/{filename} with the size,
    /// crop (source pixels) and quality in the query, stamped so that they cannot be altered.
    /// </summary>
    public class DefaultUrlBuilder : IAdaptiveImageUrlBuilder
    {
        public string GetImageUrl(ImageRenderSettings settings)
        {
            var image = settings.Image;
            var query = new List<string>();
            int width = 0, height = 0, cropTop = 0, cropRight = 0, cropBottom = 0, cropLeft = 0;

            if (settings.Resized)
            {
                width = settings.Dimensions.Width;
                height = settings.Dimensions.Height;
                query.Add($"width={width}&height={height}");
            }

            // WouldAffectImage is true only when Right and Bottom are set, so the .Value reads
            // below cannot fail; a crop of (0, 0, 1600, 900) on a 1600x900 image is left out.
            if (settings.Cropping.WouldAffectImage(image))
            {
                cropTop = settings.Cropping.Top ?? 0;
                cropRight = settings.Cropping.Right.Value;
                cropBottom = settings.Cropping.Bottom.Value;
                cropLeft = settings.Cropping.Left ?? 0;
                query.Add($"cropTop={cropTop}&cropRight={cropRight}&cropBottom={cropBottom}&cropLeft={cropLeft}");
            }

            if (settings.Quality.HasValue)
            {
                query.Add($"quality={settings.Quality}");
            }

            // The stamp covers provider, id, size and crop only, so quality and filename can
            // change without invalidating it.
            query.Add("stamp=" + CryptoUtil.GenerateAdaptiveImageRequestHash(image.Provider, image.Id, width, height, cropTop, cropRight, cropBottom, cropLeft));

            // The filename fills the route's optional {filename} segment; each segment is
            // path-encoded on its own.
            return $"/AdaptiveImages/{HttpUtility.UrlPathEncode(image.Provider)}/{HttpUtility.UrlPathEncode(image.Id)}/{HttpUtility.UrlPathEncode(image.Filename)}?{string.Join("&", query)}";
        }
    }
}
