using System.Web.Mvc;
using BrivoTra.Episerver.AdaptiveImages.Controllers;
using Xunit;

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    public class StoreTests
    {
        private static readonly string A = Site.A.ContentGuid.ToString();

        internal static string Url(ActionResult result)
        {
            var data = ((JsonResult)result).Data;
            return (string)data.GetType().GetProperty("url").GetValue(data);
        }

        [Fact]
        public void ThumbnailUrlStore_CropsToProportionsOrToTheGivenBox_AndRefusesAnUnknownProvider()
        {
            var store = new ThumbnailUrlStore();

            var square = Url(store.Get("episerver", A, "a.jpg", proportionsX: 1, proportionsY: 1));
            Assert.Contains($"/AdaptiveImages/episerver/{A}/a.jpg?width=150&height=150&cropTop=0&cropRight=900&cropBottom=900&cropLeft=0&stamp=", square);

            var cropped = Url(store.Get("episerver", A, "a.jpg", top: 100, left: 200, bottom: 700, right: 1400));
            Assert.Contains("width=150&height=75&cropTop=100&cropRight=1400&cropBottom=700&cropLeft=200&stamp=", cropped);

            Assert.Equal(404, ((HttpStatusCodeResult)store.Get("nope", A, "a.jpg")).StatusCode);
        }
    }
}
