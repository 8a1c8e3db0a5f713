/*
 * Starts the add-on once for the whole test run and publishes the two images the tests measure
 * against. The static constructor runs on first use of any member, so every test class can reach
 * Site without further setup.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using EPiServer;
using EPiServer.Core;
using EPiServer.Framework.Initialization;
using EPiServer.Globalization;
using EPiServer.ServiceLocation;
using BrivoTra.Episerver.AdaptiveImages.Initialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    /// <summary>
    /// The add-on started once by the stand-in's engine, with two CMS images: A of 1600x900 and B of 800x1200.
    /// </summary>
    internal static class Site
    {
        public static readonly ContentRepository Repository;
        public static readonly ImageData A;
        public static readonly ImageData B;

        static Site()
        {
            // Initializing over the add-on's assembly registers its services before the repository
            // is taken from the service locator.
            new InitializationEngine(typeof(AddonInitializationModule).Assembly).Initialize();
            Repository = ServiceLocator.Current.GetInstance<ContentRepository>();
            A = PublishImage("a.jpg", 1600, 900);
            B = PublishImage("b.jpg", 800, 1200);
        }

        public static ImageData PublishImage(string name, int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                // A blank bitmap is encoded as JPEG so the stored bytes carry the stated pixel
                // size.
                bitmap.Save(stream, ImageFormat.Jpeg);
                var image = new ImageData { Name = name, BinaryData = stream.ToArray(), MimeType = "image/jpeg" };
                Repository.Publish(image);
                return image;
            }
        }

        public static T NewPage<T>(string language = "en") where T : PageData, new()
        {
            // The preferred culture is set as well, so the ambient content language matches the
            // page being created.
            ContentLanguage.PreferredCulture = new CultureInfo(language);
            return Repository.GetDefault<T>(new CultureInfo(language));
        }
    }
}
