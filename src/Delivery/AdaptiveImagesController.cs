/*
 * Serves the image urls that DefaultUrlBuilder writes. It first checks the stamp against the
 * provider, id, size and crop values, then resolves the provider by name and downloads the image's
 * bytes. It then crops and resizes them with GDI+ and returns the result with the provider's MIME
 * type. A bad stamp gives 403, and an unknown provider or an id the provider rejects with
 * ImageProviderException gives 404.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using BrivoTra.Episerver.AdaptiveImages.Helpers;
using BrivoTra.Episerver.AdaptiveImages.Providers;

namespace BrivoTra.Episerver.AdaptiveImages.Delivery
{
    /// <summary>
    /// Answers the image urls that <see cref="DefaultUrlBuilder"/> and the image url store write:
    /// the provider's image, cropped to the box (source pixels) and resized, when the stamp matches.
    /// </summary>
    public class AdaptiveImagesController : Controller
    {
        [HttpGet]
        [Route("AdaptiveImages/{provider}/{id}/{filename?}")]
        public ActionResult Get(string provider, string id, int? width = null, int? height = null, int? cropTop = null, int? cropRight = null, int? cropBottom = null, int? cropLeft = null, int? quality = null, string stamp = null)
        {
            // Missing values are checked as 0, the same values DefaultUrlBuilder puts into the
            // stamp for parts it leaves out of the query.
            if (string.IsNullOrWhiteSpace(stamp) || !CryptoUtil.IsValidAdaptiveImageRequestHash(stamp, provider, id, width ?? 0, height ?? 0, cropTop ?? 0, cropRight ?? 0, cropBottom ?? 0, cropLeft ?? 0))
            {
                return new HttpStatusCodeResult(403, "Invalid stamp");
            }

            // Lookup by name ignores case; null means nothing is registered under that name.
            var imageProvider = ImageProviderFactory.Instance.Resolve(provider);
            if (imageProvider == null)
            {
                return HttpNotFound("Image provider '" + provider + "' not found");
            }

            IImageProviderAssetData data;
            try
            {
                data = imageProvider.Download(id);
            }
            catch (ImageProviderException)
            {
                return HttpNotFound("Image '" + id + "' not found");
            }

            using (var source = Image.FromStream(new MemoryStream(data.Bytes)))
            {
                // A crop needs both right and bottom, with missing left and top read as 0;
                // otherwise the whole source image is used.
                var crop = cropRight.HasValue && cropBottom.HasValue
                    ? Rectangle.FromLTRB(cropLeft ?? 0, cropTop ?? 0, cropRight.Value, cropBottom.Value)
                    : new Rectangle(0, 0, source.Width, source.Height);
                // One of width and height alone keeps the crop's proportions.
                var targetWidth = width ?? (height.HasValue ? (int)Math.Round((double)height.Value * crop.Width / crop.Height) : crop.Width);
                // For a 1600x900 crop with only width=800, the height is 800*900/1600 = 450; with
                // neither value given the output is the crop's own size, and with both given the
                // crop is stretched to exactly that size.
                var targetHeight = height ?? (width.HasValue ? (int)Math.Round((double)width.Value * crop.Height / crop.Width) : crop.Height);

                using (var target = new Bitmap(targetWidth, targetHeight))
                using (var output = new MemoryStream())
                {
                    using (var graphics = Graphics.FromImage(target))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        // Scales the crop rectangle, in source pixels, into the whole target
                        // bitmap.
                        graphics.DrawImage(source, new Rectangle(0, 0, targetWidth, targetHeight), crop, GraphicsUnit.Pixel);
                    }

                    // Quality only takes effect for JPEG sources; every other image is re-encoded
                    // in the source's own format and the quality value is ignored.
                    if (source.RawFormat.Equals(ImageFormat.Jpeg) && quality.HasValue)
                    {
                        var encoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                        var parameters = new EncoderParameters(1);
                        parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality.Value);
                        target.Save(output, encoder, parameters);
                    }
                    else
                    {
                        target.Save(output, source.RawFormat);
                    }

                    // The MIME type is the provider's, which matches because the target is saved
                    // in the source's format.
                    return File(output.ToArray(), data.MimeType);
                }
            }
        }
    }
}
