/*
 * Exercises the JSON stores and MVC controllers that serve image URLs, thumbnails, editor
 * settings, admin reference lookups and the TinyMCE display view, using image A from Site. URL
 * results arrive as JsonResult data with an anonymous url property, which Url reads. Error cases
 * come back as exceptions, status codes or a view without a model entry. The settings test changes
 * the provider factory and the licence file, which all tests share, and restores both in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using BrivoTra.Episerver.AdaptiveImages.Controllers;
using BrivoTra.Episerver.AdaptiveImages.Licensing;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Providers;
using BrivoTra.Episerver.AdaptiveImages.TinyMce;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// A's content GUID as text, the id the stores are given.
        /// </summary>
        private static readonly string A = Site.A.ContentGuid.ToString();

        internal static string Url(ActionResult result)
        {
            var data = ((JsonResult)result).Data;
            // The url member is read by reflection because the data object has no named type; a
            // result that is not a JsonResult fails the cast.
            return (string)data.GetType().GetProperty("url").GetValue(data);
        }

        /// <summary>
        /// A provider whose only option can search.
        /// </summary>
        internal class SearchingProvider : IImageProvider
        {
            public string Name => "stock";
            public string DisplayName => "Stock";
            public ImageProviderMetaDataProperty MetadataProperties => ImageProviderMetaDataProperty.Name;
            /// <summary>
            /// The single option combines the Search and List flags; the settings test checks how
            /// they are listed.
            /// </summary>
            public IList<IImageProviderOption> Options { get; } = new List<IImageProviderOption>
            {
                new ImageProviderOption { Id = "all", DisplayName = "All", Capabilities = ImageProviderOptionCapability.Search | ImageProviderOptionCapability.List }
            };
            /// <summary>
            /// Every operation throws; the settings test reads only the name and options and calls
            /// none of them.
            /// </summary>
            public IImageProviderAsset Get(string id) => throw new NotSupportedException();
            public IImageProviderAssetData Download(string id) => throw new NotSupportedException();
            public IEnumerable<IImageProviderAsset> Search(string criteria, IEnumerable<IImageProviderOption> options = null, int? searchResultPage = null) => throw new NotSupportedException();
            public IImageProviderAsset Upload(IImageProviderAsset metadata, IImageProviderAssetData payload, IEnumerable<IImageProviderOption> options = null) => throw new NotSupportedException();
            public IImageProviderAsset Update(IImageProviderAsset metadata, IEnumerable<IImageProviderOption> options = null) => throw new NotSupportedException();
        }

        [Fact]
        public void ImageUrlStore_GivesAResizedUrlOrAStampedLocalOne_AndRefusesABlankProvider()
        {
            var store = new ImageUrlStore();

            // Width 400 on 1600x900 gives height 225, and the stamp is 40 hex characters.
            Assert.Matches($"^/AdaptiveImages/episerver/{A}/a.jpg\\?width=400&height=225&quality=80&stamp=[0-9a-f]{{40}}$", Url(store.Get("episerver", A, "a.jpg", 400, quality: 80)));
            // A local URL with no file name ends the path with a slash and carries only the width,
            // with no derived height.
            Assert.Matches($"^/AdaptiveImages/episerver/{A}/\\?width=400&stamp=[0-9a-f]{{40}}$", Url(store.Get("episerver", A, width: 400, local: true)));
            // A whitespace-only provider counts as missing.
            Assert.Throws<ArgumentNullException>(() => store.Get(" ", A));
        }

        [Fact]
        public void ThumbnailUrlStore_CropsToProportionsOrToTheGivenBox_AndRefusesAnUnknownProvider()
        {
            var store = new ThumbnailUrlStore();

            // Square proportions without a box crop 900x900 from the top-left corner and size it
            // to 150x150.
            var square = Url(store.Get("episerver", A, "a.jpg", proportionsX: 1, proportionsY: 1));
            Assert.Contains($"/AdaptiveImages/episerver/{A}/a.jpg?width=150&height=150&cropTop=0&cropRight=900&cropBottom=900&cropLeft=0&stamp=", square);

            // The box 200..1400 by 100..700 is 1200x600, which at width 150 gives height 75.
            var cropped = Url(store.Get("episerver", A, "a.jpg", top: 100, left: 200, bottom: 700, right: 1400));
            Assert.Contains("width=150&height=75&cropTop=100&cropRight=1400&cropBottom=700&cropLeft=200&stamp=", cropped);

            // An unregistered provider yields a 404 status result rather than an exception.
            Assert.Equal(404, ((HttpStatusCodeResult)store.Get("nope", A, "a.jpg")).StatusCode);
        }

        [Fact]
        public void SettingsStore_ListsMediaWidgetProvidersLimitsAndLicenceStatus()
        {
            // Converting to a JObject lets the anonymous settings object be read by key.
            JObject Settings() => JObject.FromObject(((JsonResult)new SettingsStore().Get()).Data);

            var settings = Settings();
            // With no licence file the status is null, and no provider is registered.
            Assert.Equal(JTokenType.Null, settings["LicenseStatus"].Type);
            Assert.Empty(settings["Providers"]);
            Assert.Equal(1920, (int)settings["ContinuousScaling"]["MaximumWidth"]);
            Assert.Equal(980, (int)settings["ContinuousScaling"]["Breakpoints"]["LargeBreakpoint"]);
            Assert.Equal(768, (int)settings["ContinuousScaling"]["Breakpoints"]["MediumBreakpoint"]);
            Assert.Equal("TinyMceAdaptiveImagesPlugin", (string)settings["TinyMce"]["PluginName"]);

            ImageProviderFactory.Instance.Register(new SearchingProvider());
            // Writing a licence file turns the status into an empty string.
            File.WriteAllText(LicenseUtil.LicenseFilePath, "<license />");
            try
            {
                settings = Settings();
                Assert.Equal("", (string)settings["LicenseStatus"]);
                var provider = settings["Providers"].Single();
                Assert.Equal("stock", (string)provider["Name"]);
                // The combined flags value is listed as none, list and search, in that order.
                Assert.Equal(new[] { "none", "list", "search" }, provider["Options"].Single()["Capabilities"].Select(c => (string)c));
            }
            finally
            {
                // Cleanup runs even when an assertion fails, so later tests see no licence file
                // and no stock provider.
                File.Delete(LicenseUtil.LicenseFilePath);
                ImageProviderFactory.Instance.Remove("stock");
            }
        }

        [Fact]
        public void AdminFindReferencesToImage_ListsTheContentThatUsesTheImage()
        {
            // Publishing a page that uses A in Banner gives the lookup at least one reference to
            // find.
            var page = Site.NewPage<ArticlePage>();
            page.Name = "Uses A";
            page.Banner = new AdaptiveImage(Site.A.ContentLink);
            Site.Repository.Publish(page);
            var controller = new AdaptiveImagesAdminController();

            var view = (ViewResult)controller.FindReferencesToImage("episerver", A);
            Assert.Equal("~/modules/BrivoTra.Episerver.AdaptiveImages/Views/AdaptiveImagesAdmin/Index.cshtml", view.ViewName);
            var result = (AdaptiveImagesAdminController.Result)view.ViewData["contentUses"];
            // Single needs exactly one listed content item named "Uses A".
            var use = result.Content.Single(c => c.ContentName == "Uses A");
            Assert.Equal("Banner", use.PropertyName);
            Assert.Equal($"/{page.ContentLink}?editmode=true", use.ContentUrl);
            // TotalCount is at least the number of items listed.
            Assert.True(result.TotalCount >= result.Content.Count);

            // A blank provider gives a view without a contentUses entry.
            Assert.Null(((ViewResult)new AdaptiveImagesAdminController().FindReferencesToImage(" ", A)).ViewData["contentUses"]);
        }

        [Fact]
        public void TinyMceAdaptiveImageController_RendersTheDisplayTemplateAtTheModulePath()
        {
            var block = new TinyMce.TinyMceAdaptiveImage { AdaptiveImage = new AdaptiveImage(Site.A.ContentLink) };

            var view = (ViewResult)new TinyMceAdaptiveImageController().Index(block);
            Assert.Equal("~/modules/BrivoTra.Episerver.AdaptiveImages/Views/Shared/DisplayTemplates/TinyMceAdaptiveImage.cshtml", view.ViewName);
            // The block itself is passed through as the view model.
            Assert.Same(block, view.Model);
        }
    }
}
