/*
 * Tests image delivery by calling AdaptiveImagesController.Get directly with the arguments its
 * route would bind. The urls come from ThumbnailUrlStore and ImageUrlStore via StoreTests.Url. The
 * tests check the size of the returned image and that altered or unknown requests are refused.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using BrivoTra.Episerver.AdaptiveImages.Controllers;
using BrivoTra.Episerver.AdaptiveImages.Delivery;
using Xunit;

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    public class DeliveryTests
    {
        /// <summary>
        /// Requests an /AdaptiveImages/{provider}/{id}/ url as its route binds it.
        /// </summary>
        internal static ActionResult Request(string url)
        {
            // The url must contain a query string, because parts[1] is read unconditionally.
            var parts = url.Split('?');
            // "/AdaptiveImages/episerver/{id}/" splits into "", "AdaptiveImages", "episerver", id
            // and "", so provider and id are at indexes 2 and 3.
            var path = parts[0].Split('/');
            var query = HttpUtility.ParseQueryString(parts[1]);
            // An absent parameter binds as null. A present one must be an integer, or int.Parse
            // throws.
            int? Number(string name) => query[name] == null ? (int?)null : int.Parse(query[name]);
            return new AdaptiveImagesController().Get(path[2], path[3], Number("width"), Number("height"), Number("cropTop"), Number("cropRight"), Number("cropBottom"), Number("cropLeft"), Number("quality"), query["stamp"]);
        }

        [Fact]
        public void StampedUrl_GivesTheCroppedAndResizedImage_AndATamperedOneIsRefused()
        {
            // Crops A from x 200–1400 and y 100–700, a 1200×600 box, which is scaled to the 150×75
            // checked below and keeps the 2:1 ratio.
            var url = StoreTests.Url(new ThumbnailUrlStore().Get("episerver", Site.A.ContentGuid.ToString(), "a.jpg", top: 100, left: 200, bottom: 700, right: 1400));

            var file = (FileContentResult)Request(url);
            Assert.Equal("image/jpeg", file.ContentType);
            using (var image = Image.FromStream(new MemoryStream(file.FileContents)))
            {
                Assert.Equal(new Size(150, 75), image.Size);
            }

            // Changing width without a new stamp no longer matches the stamp, so the controller
            // answers 403.
            Assert.Equal(403, ((HttpStatusCodeResult)Request(url.Replace("width=150", "width=1500"))).StatusCode);

            var key = AddonSettings.ImageRequestHashKey;
            // The stamp is checked against ImageRequestHashKey, so the unaltered url is also
            // refused under a different key.
            AddonSettings.ImageRequestHashKey = "another site's key";
            try
            {
                Assert.Equal(403, ((HttpStatusCodeResult)Request(url)).StatusCode);
            }
            finally
            {
                AddonSettings.ImageRequestHashKey = key;
            }
        }

        [Fact]
        public void LocalUrlWithWidthOnly_KeepsTheProportions_AndAnUnknownImageIsNotFound()
        {
            // B is 800×1200; with only width 400 given, the height follows as 400 × 1200 / 800 =
            // 600.
            var url = StoreTests.Url(new ImageUrlStore().Get("episerver", Site.B.ContentGuid.ToString(), width: 400, local: true));

            using (var image = Image.FromStream(new MemoryStream(((FileContentResult)Request(url)).FileContents)))
            {
                Assert.Equal(new Size(400, 600), image.Size);
            }

            var unknown = StoreTests.Url(new ImageUrlStore().Get("episerver", Guid.Empty.ToString(), width: 400, local: true));
            // An id matching no media gives HttpNotFoundResult rather than an exception.
            Assert.IsType<HttpNotFoundResult>(Request(unknown));
        }
    }
}
