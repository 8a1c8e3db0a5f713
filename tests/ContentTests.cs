/*
 * Tests the adaptive image property types against the shared Site fixture. They cover
 * language-branch fallback, soft links saved on publish, whether the media widget shows after
 * initialization, and how images built from CMS media take their data from the "episerver"
 * provider. Each test builds content with Site.NewPage or new media, publishes it through
 * Site.Repository, and reads it back through the property value or the provider. The widget test
 * changes static settings, the provider registry and the service locator, and puts each back in
 * its finally block.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web.Routing;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using BrivoTra.Episerver.AdaptiveImages.Initialization;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Providers;
using BrivoTra.Episerver.AdaptiveImages.Shell;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Initialization;
using EPiServer.Globalization;
using EPiServer.ServiceLocation;
using EPiServer.SpecializedProperties;
using EPiServer.Shell.ViewComposition;
using Xunit;

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    public class ContentTests
    {
        [Fact]
        public void LanguageBranch_FallsBackToTheMastersImagesOrAlternateText_PerCultureSpecificImage()
        {
            var page = Site.NewPage<ArticlePage>();
            // Hero and Banner both start from image A, with English alternate text on the large
            // size, so the Swedish branch has a master value to fall back to.
            page.Hero = new AdaptiveImage(Site.A.ContentLink);
            page.Banner = new AdaptiveImage(Site.A.ContentLink);
            page.Hero.Large.AlternateText = page.Banner.Large.AlternateText = "English";
            Site.Repository.Publish(page);

            var swedish = Site.Repository.CreateLanguageBranch<ArticlePage>(page.ContentLink, new CultureInfo("sv"));
            // The Swedish branch changes both the image and the text of Hero, but replaces Banner
            // outright with image B, so the two properties can show different fallback behaviour.
            swedish.Hero.Medium = new SingleImage(Site.B.ContentLink) { AlternateText = "Svenska" };
            swedish.Hero.Large.AlternateText = "Svenska";
            swedish.Banner = new AdaptiveImage(Site.B.ContentLink);
            swedish.Banner.Large.AlternateText = "Svenska";
            Site.Repository.Publish(swedish);

            // Property values are read under the preferred culture, so it must be Swedish before
            // the branch's values are read.
            ContentLanguage.PreferredCulture = new CultureInfo("sv");
            var hero = (AdaptiveImage)swedish.Property["Hero"].Value;
            // Hero keeps the master's image A even though the branch set B, but it keeps the
            // branch's own "Svenska" alternate text.
            Assert.Equal(Site.A.ContentGuid.ToString(), hero.Medium.Id);
            Assert.Equal("Svenska", hero.Medium.AlternateText);

            var banner = (AdaptiveImage)swedish.Property["Banner"].Value;
            // Banner shows the reverse: the branch's image B stays, while the alternate text falls
            // back to the master's "English".
            Assert.Equal(Site.B.ContentGuid.ToString(), banner.Large.Id);
            Assert.Equal("English", banner.Large.AlternateText);

            var image = new AdaptiveImage(Site.A.ContentLink);
            // PropertyBlock hands back the very instance set as Block, not a copy, for both image
            // types.
            Assert.Same(image, new PropertyBlock<AdaptiveImage> { Block = image }.Value);
            Assert.Same(image.Large, new PropertyBlock<SingleImage> { Block = image.Large }.Value);

            // Properties on a media type resolve their image values as well, not only properties
            // on pages.
            var photo = new Photo { Name = "c.jpg", Thumbnail = new SingleImage(Site.B.ContentLink), Crops = new AdaptiveImage(Site.B.ContentLink) };
            Site.Repository.Publish(photo);
            Assert.Equal(Site.B.ContentGuid.ToString(), ((SingleImage)photo.Property["Thumbnail"].Value).Id);
            Assert.Equal(Site.B.ContentGuid.ToString(), ((AdaptiveImage)photo.Property["Crops"].Value).Large.Id);
        }

        [Fact]
        public void Publishing_SavesSoftLinksToTheMediaThatAdaptiveImagesUse()
        {
            var page = Site.NewPage<ArticlePage>();
            page.Banner = new AdaptiveImage(Site.A.ContentLink);
            page.Banner.Small = new SingleImage(Site.B.ContentLink);
            Site.Repository.Publish(page);

            // Loads the soft links owned by the page. The banner uses A for its large size and B
            // for its small size, so exactly these two are expected.
            var links = ServiceLocator.Current.GetInstance<IContentSoftLinkRepository>().Load(page.ContentLink);
            // Sorting by ID makes the comparison independent of the order in which the links were
            // saved.
            Assert.Equal(new[] { Site.A.ContentLink, Site.B.ContentLink }, links.Select(l => l.ReferencedContentLink).OrderBy(l => l.ID));
            Assert.All(links, l => Assert.Equal(page.ContentLink, l.OwnerContentLink));
        }

        [Fact]
        public void MediaWidget_IsHiddenUnlessAProviderCanSearchOrList()
        {
            // Re-reads the component definition from the current locator on every call, so each
            // assertion sees what the latest initialization registered.
            IComponentDefinition Widget() => ServiceLocator.Current.GetInstance<IComponentManager>().GetComponentDefinition(typeof(MediaWidgetComponent).FullName);
            // With no provider that can search or list, the widget is limited to the role "none",
            // which hides it.
            Assert.Equal(new[] { "none" }, Widget().AllowedRoles);

            // Initialization can replace the current locator, so the original is kept and restored
            // in finally.
            var site = ServiceLocator.Current;
            ImageProviderFactory.Instance.Register(new StoreTests.SearchingProvider());
            try
            {
                // Clears the route table so that re-running initialization registers its routes
                // into an empty table.
                RouteTable.Routes.Clear();
                new InitializationEngine(typeof(AddonInitializationModule).Assembly).Initialize();
                Assert.Empty(Widget().AllowedRoles);

                // The setting hides the widget even though a searching provider is now registered.
                AddonSettings.HideMediaComponent = true;
                RouteTable.Routes.Clear();
                new InitializationEngine(typeof(AddonInitializationModule).Assembly).Initialize();
                Assert.Equal(new[] { "none" }, Widget().AllowedRoles);
            }
            finally
            {
                AddonSettings.HideMediaComponent = false;
                // Removes the provider registered above by its name, so later tests see only the
                // default providers.
                ImageProviderFactory.Instance.Remove("stock");
                ServiceLocator.SetLocator(site);
            }
        }

        [Fact]
        public void ImagesFromCmsMedia_TakeTheirIdSizeAndFileNameFromTheProvider()
        {
            var image = new SingleImage(Site.A.ContentLink);
            Assert.Equal(Site.A.ContentGuid.ToString(), image.Id);
            Assert.Equal("episerver", image.Provider);
            // Fixture image A is 1600×900 and named a.jpg, and the image copies these values when
            // it is built.
            Assert.Equal((1600, 900, "a.jpg"), (image.Width, image.Height, image.Filename));

            var adaptiveImage = new AdaptiveImage(Site.B.ContentLink);
            // Building from one media item fills every size with the same SingleImage instance.
            Assert.Same(adaptiveImage.Large, adaptiveImage.Small);
            // Fixture image B is portrait, 800×1200.
            Assert.Equal((800, 1200), (adaptiveImage.Medium.Width, adaptiveImage.Medium.Height));

            var provider = ImageProviderFactory.Instance.Resolve("episerver");
            Assert.Equal("image/jpeg", provider.Download(image.Id).MimeType);
            // Both an unknown GUID and text that is not a GUID raise ImageProviderException, while
            // an unknown provider name resolves to null.
            Assert.Throws<ImageProviderException>(() => provider.Get(Guid.NewGuid().ToString()));
            Assert.Throws<ImageProviderException>(() => provider.Get("not a guid"));
            Assert.Null(ImageProviderFactory.Instance.Resolve("nope"));
        }
    }
}
