/*
 * Checks the HTML that the rendering helpers produce for single and adaptive image properties, and
 * the crop and size arithmetic beneath them, using images A (1600x900) and B (800x1200) published
 * by Site. Each test builds an HtmlHelper over a page model with Html, calls a render extension
 * with a property expression and compares the markup. Image URLs end in a stamp whose value
 * varies, so the assertions match prefixes or patterns. CropSettings and ImageRenderSettings are
 * called directly to pin down exact pixel results.
 */
using System.IO;
using System.Web.Mvc;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Rendering;
using Xunit;

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    public class RenderingTests
    {
        /// <summary>
        /// Minimal container so the HtmlHelper can be built; it holds the same dictionary that is
        /// placed on the ViewContext.
        /// </summary>
        private class ViewDataContainer : IViewDataContainer
        {
            public ViewDataDictionary ViewData { get; set; }
        }

        /// <summary>
        /// The HtmlHelper of a view whose model is the page.
        /// </summary>
        internal static HtmlHelper<T> Html<T>(T model)
        {
            var viewData = new ViewDataDictionary<T>(model);
            // The ViewContext and the container share one ViewData, and the context gets a
            // StringWriter; the tests read the helpers' output from their returned values through
            // ToHtmlString.
            return new HtmlHelper<T>(new ViewContext { ViewData = viewData, Writer = new StringWriter() }, new ViewDataContainer { ViewData = viewData });
        }

        [Fact]
        public void RenderSingleImage_CropsToThePropertysProportions_WithWidthQualityAndLazyLoading()
        {
            // B is 800x1200, so cropping its full width to 16:9 gives 800x450, taken from the top
            // edge as the expected cropTop=0 shows.
            var page = new ArticlePage { Teaser = new SingleImage(Site.B.ContentLink) { AlternateText = "B" } };
            var html = Html(page);
            var id = Site.B.ContentGuid;

            Assert.StartsWith($"<img alt=\"B\" src=\"/AdaptiveImages/episerver/{id}/b.jpg?cropTop=0&amp;cropRight=800&amp;cropBottom=450&amp;cropLeft=0&amp;stamp=", html.RenderSingleImage(x => x.Teaser).ToHtmlString());
            // RenderImage on a single-image property must give the same markup as
            // RenderSingleImage.
            Assert.Equal(html.RenderSingleImage(x => x.Teaser).ToHtmlString(), html.RenderImage(x => x.Teaser).ToHtmlString());

            var sized = html.RenderSingleImage(x => x.Teaser, width: 400, quality: 80, lazyLoad: true).ToHtmlString();
            // Width 400 scales the 800x450 crop by one half, so the height is 225; quality 80 is
            // passed through.
            Assert.Contains("?width=400&amp;height=225&amp;cropTop=0&amp;cropRight=800&amp;cropBottom=450&amp;cropLeft=0&amp;quality=80&amp;stamp=", sized);
            Assert.Contains("loading=\"lazy\"", sized);
            // A quality of 120 leaves no quality parameter in the URL at all.
            Assert.DoesNotContain("quality", html.RenderSingleImage(x => x.Teaser, quality: 120).ToHtmlString());

            // An image with no content renders as an empty string, not an empty tag.
            Assert.Equal("", Html(new ArticlePage { Teaser = new SingleImage() }).RenderSingleImage(x => x.Teaser).ToHtmlString());
        }

        [Fact]
        public void RenderAdaptiveImage_GivesASourcePerFormFactorWithBreakpoints_AndLeavesOutUnsetOnes()
        {
            var page = new ArticlePage { Banner = new AdaptiveImage(Site.A.ContentLink) };
            var html = Html(page);

            var picture = html.RenderAdaptiveImage(x => x.Banner).ToHtmlString();
            Assert.StartsWith("<picture data-epi-property-name=\"Banner\"><source alt=\"\" srcset=\"/AdaptiveImages/episerver/", picture);
            // The large source serves A uncropped and unscaled, with only the stamp, from 980
            // pixels up.
            Assert.Matches("<source alt=\"\" srcset=\"[^\"]*a.jpg\\?stamp=[0-9a-f]+\" media=\"\\(min-width: 980px\\)\" />", picture);
            // The medium source is sized one pixel under the large breakpoint: 979 x 900/1600 =
            // 550.69, which becomes 551.
            Assert.Matches("<source alt=\"\" srcset=\"[^\"]*\\?width=979&amp;height=551&amp;stamp=[0-9a-f]+\" media=\"\\(min-width: 768px\\) and \\(max-width: 979px\\)\" />", picture);
            // The fallback img uses 767, just under the medium breakpoint: 767 x 9/16 = 431.44
            // gives 431, so heights are rounded to the nearest pixel.
            Assert.Matches("<img alt=\"\" src=\"[^\"]*\\?width=767&amp;height=431&amp;stamp=[0-9a-f]+\"></img>\\s*</picture>$", picture);
            Assert.Equal(picture, html.RenderImages(x => x.Banner).ToHtmlString());

            // An empty medium image removes its source, so no media query carries a max-width.
            page.Banner.Medium = new SingleImage();
            Assert.DoesNotContain("max-width", html.RenderAdaptiveImage(x => x.Banner).ToHtmlString());
        }

        [Fact]
        public void CropSettings_AreTheImagesFractionsInPixels_AndNarrowAboutTheirCentre()
        {
            var image = new SingleImage { Id = "a", Provider = "episerver", Width = 1600, Height = 900 };
            Assert.False(image.GetCropSettings().HasValue);
            // Top and Left alone do not count as crop settings.
            Assert.False(new CropSettings { Top = 10, Left = 10 }.HasValue);

            // Top is a fraction of the height, 0.5 x 900 = 450 pixels; the edges that are not set
            // fall back to the full image.
            image.Top = 0.5;
            var crop = image.GetCropSettings();
            Assert.Equal((450, 0, 900, 1600), (crop.Top.Value, crop.Left.Value, crop.Bottom.Value, crop.Right.Value));
            Assert.True(crop.WouldAffectImage(image));
            // A crop spanning the whole 1600x900 image leaves it unchanged.
            Assert.False(new CropSettings { Bottom = 900, Right = 1600 }.WouldAffectImage(image));

            // The 1600x450 region is narrowed to 450 wide about its centre at 800: 800 - 225 = 575
            // and 800 + 225 = 1025, with the height unchanged.
            crop.TweakTo(new Proportions(1, 1));
            Assert.Equal((450, 575, 900, 1025), (crop.Top.Value, crop.Left.Value, crop.Bottom.Value, crop.Right.Value));
        }

        [Fact]
        public void ImageRenderSettings_CropsAnUncroppedImageToTheGivenProportions()
        {
            var image = new SingleImage { Id = "a", Provider = "episerver", Width = 1600, Height = 900 };

            // Square proportions on 1600x900 keep the full height, giving 900x900.
            var settings = new ImageRenderSettings(image, new Proportions(1, 1));
            Assert.Equal(900, settings.Dimensions.Width);
            Assert.Equal(900, settings.Dimensions.Height);

            settings.ResizeToWidth(150);
            Assert.Equal(150, settings.Dimensions.Width);
            Assert.Equal(150, settings.Dimensions.Height);

            // Resizing to 800 gives 800x450. The square crop then takes 900 source pixels about
            // the centre 800 (350 to 1250) and renders at the shorter side, 450x450.
            var wide = new ImageRenderSettings(image).ResizeToWidth(800).Crop(new Proportions(1, 1), towardsCenter: true);
            Assert.Equal((0, 350, 900, 1250), (wide.Cropping.Top.Value, wide.Cropping.Left.Value, wide.Cropping.Bottom.Value, wide.Cropping.Right.Value));
            Assert.Equal((450, 450), (wide.Dimensions.Width, wide.Dimensions.Height));

            // The tall case narrows the height instead: 800x1200 is resized to 400x600, cropped to
            // 800 source rows about row 600 (200 to 1000), and rendered at 400x400.
            var tall = new ImageRenderSettings(new SingleImage { Id = "b", Provider = "episerver", Width = 800, Height = 1200 }).ResizeToWidth(400).Crop(new Proportions(1, 1), towardsCenter: true);
            Assert.Equal((200, 0, 1000, 800), (tall.Cropping.Top.Value, tall.Cropping.Left.Value, tall.Cropping.Bottom.Value, tall.Cropping.Right.Value));
            Assert.Equal((400, 400), (tall.Dimensions.Width, tall.Dimensions.Height));
        }
    }
}
