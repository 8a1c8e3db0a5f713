/*
 * Answers GET requests from the editing UI with a JSON object holding one image URL, built either
 * as a local /AdaptiveImages route with a hash stamp, or through the named provider and
 * ImageRenderSettings.
 */
using EPiServer.Shell.Services.Rest;
using System;
using System.Web.Mvc;
using BrivoTra.Episerver.AdaptiveImages.Helpers;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Providers;
using BrivoTra.Episerver.AdaptiveImages.Rendering;

namespace BrivoTra.Episerver.AdaptiveImages.Controllers
{
	/// <summary>
	/// Dojo store giving access to image urls
	/// </summary>
	[RestStore("imageurl")]
	public class ImageUrlStore :RestControllerBase
	{
        /// <summary>
        /// Queries the specified provider.
        /// </summary>
        [HttpGet]
		public ActionResult Get(string provider, string imageId, string filename = null, int? width = null, bool local = false, int? quality = null)
		{
			if(string.IsNullOrWhiteSpace(provider))
			{
				throw new ArgumentNullException("provider", "No image provider specified");
			}
			string url;
			if(local)
			{
				// For provider "p", id "7" and width 300 this gives
				// /AdaptiveImages/p/7/?width=300&stamp=<hash>; with no width, the width part is
				// dropped and the hash is computed with width 0. Filename and quality are not used
				// on this path.
				url = string.Format("/AdaptiveImages/{0}/{1}/?{2}stamp={3}", 
					provider, imageId, 
					(width.HasValue) ? string.Format("width={0}&", width) : "", 
					CryptoUtil.GenerateAdaptiveImageRequestHash(provider, imageId, width.GetValueOrDefault(), 0, 0, 0, 0, 0));
			}
			else
			{
				var imageProvider = ImageProviderFactory.Instance.Resolve(provider);
				if(imageProvider == null)
				{
					throw new ArgumentException(string.Format("Unknown image provider '{0}'", provider));
				}
				var img = imageProvider.Get(imageId);
				
                // The provider's stored width and height are copied so the settings describe the
                // real image; the filename comes from the request.
                var settings = new ImageRenderSettings(new SingleImage { Id = img.Id, Provider = img.Provider, Width = img.Width, Height = img.Height, Filename = filename }, null, null);

                if (width.HasValue)
                {
                    settings.ResizeToWidth(width.Value);
                }

                settings.Quality = quality;

				url = settings.GetUrl();
			}
			return Rest(new {url});
		}

	}
}
