/*
 * Returns, as JSON, the URL of a 150-pixel-wide preview of a provider image, which can be cropped
 * or fitted to proportions. The store resolves the provider by name and answers 404 when it is
 * unknown. The helper loads the image, builds ImageRenderSettings from it and asks an
 * IAdaptiveImageUrlBuilder for the URL.
 */
using System.Web.Mvc;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Providers;
using BrivoTra.Episerver.AdaptiveImages.Rendering;

namespace BrivoTra.Episerver.AdaptiveImages.Controllers
{
    internal class ThumbnailUrlStoreHelpers
    {
        /// <summary>
        /// Static and writable, so a change applies to every later thumbnail built in the process.
        /// </summary>
        internal static int ThumbnailSize = 150; //width of thumbnails

        internal static string GetThumbnailUrl(IImageProvider imageProvider, string imageId, string filename, int? top = null, int? left = null, int? bottom = null, int? right = null, int? proportionsX = null, int? proportionsY = null, IAdaptiveImageUrlBuilder urlBuilder = null)
        {
            var image = imageProvider.Get(imageId);
            // A builder passed in is used as is; otherwise one is taken from the service locator.
            urlBuilder = urlBuilder ?? ServiceLocator.Current.GetInstance<IAdaptiveImageUrlBuilder>();


            // Proportions apply only when both X and Y are given; one alone is ignored.
            var proportions = (proportionsX.HasValue && proportionsY.HasValue) ? new Proportions(proportionsX.Value, proportionsY.Value) : null;
            // Each crop edge is kept only when above zero; null or non-positive values become
            // null. For example, top 0 and left 20 give Top null and Left 20.
            var cropSettings = new CropSettings { Top = (top > 0) ? top : null, Left = (left > 0) ? left : null, Bottom = (bottom > 0) ? bottom : null, Right = (right > 0) ? right : null };
            // Crop settings that would not change the image are dropped, so the URL carries no
            // crop.
            if (!cropSettings.WouldAffectImage(image))
            {
                cropSettings = null;
            }


            var originalImage = new SingleImage { Id = imageId, Provider = imageProvider.Name, Filename = filename, Width = image.Width, Height = image.Height };
            // When both are given, proportions take precedence and the crop is discarded.
            var imageSettings = new ImageRenderSettings(originalImage, proportions, (proportions == null) ? cropSettings : null); //proportions and crop settings are mutually exclusive inside ImageRenderSettings
            // The width is set to ThumbnailSize, and the returned settings are the ones used for
            // the URL.
            imageSettings = imageSettings.ResizeToWidth(ThumbnailSize);

            return urlBuilder.GetImageUrl(imageSettings);
        }
    }


    /// <summary>
    /// Dojo store giving access to image urls
    /// </summary>
    [RestStore("thumbnailurl")]
    public class ThumbnailUrlStore : RestControllerBase
    {

        /// <summary>
        /// Queries the specified provider.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="imageId">The image id.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="top">The top.</param>
        /// <param name="left">The left.</param>
        /// <param name="bottom">The bottom.</param>
        /// <param name="right">The right.</param>
        /// <param name="proportionsX">The proportions x.</param>
        /// <param name="proportionsY">The proportions y.</param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Get(string provider, string imageId, string filename, int? top = null, int? left = null, int? bottom = null, int? right = null, int? proportionsX = null, int? proportionsY = null)
        {
            var imageProvider = ImageProviderFactory.Instance.Resolve(provider);
            if (imageProvider == null)
            {
                // An unknown provider yields a 404 result rather than an exception, unlike the
                // image URL store.
                return new HttpNotFoundResult("Image provider '" + provider + "' not found");
            }

            var url = ThumbnailUrlStoreHelpers.GetThumbnailUrl(imageProvider, imageId, filename, top, left, bottom, right, proportionsX, proportionsY);
            
            return Rest(new { url });
        }
    }
}
