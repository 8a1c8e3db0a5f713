/*
 * Sets up the example site when the application starts. It runs the initialization modules found
 * in the add-on's assembly and this one, and maps a route for numeric page ids and one for
 * controller/action. It then draws three solid-colour images with a white ellipse and publishes
 * them as CMS media. Next it publishes an English start page that uses them, keeps that page's
 * reference for PageController, and adds a Swedish branch. On each request, the preferred culture
 * comes from the epslanguage query value, and when roles were given at start, the request runs as
 * a fixed user holding those roles.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Initialization;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Validation;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Framework.Initialization;
using EPiServer.Globalization;
using EPiServer.ServiceLocation;

namespace Example
{
    /// <summary>
    /// Does the CMS's part at start: runs the add-on's modules, routes pages by id, and publishes
    /// the site's content in English (master) and Swedish.
    /// </summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// Host.Listen sets this in the application's domain before any request is processed; left
        /// empty, Application_PostAuthenticateRequest leaves the user untouched, so requests stay
        /// anonymous.
        /// </summary>
        internal static string[] Roles = new string[0];

        /// <summary>
        /// Set once, in Application_Start; PageController.Index falls back to it when the url
        /// carries no id.
        /// </summary>
        internal static ContentReference StartPage;

        protected void Application_Start()
        {
            // Initialization runs first, over both assemblies, so the modules are set up before
            // the repository is used below.
            new InitializationEngine(typeof(AddonInitializationModule).Assembly, typeof(Global).Assembly).Initialize();
            // \d* also matches an empty segment, so both "/" (id defaults to "") and "/5" reach
            // PageController.Index; any other single segment, such as "/abc", matches neither this
            // route nor the two-segment one below.
            RouteTable.Routes.MapRoute("Page", "{id}", new { controller = "Page", action = "Index", id = "" }, new { id = @"\d*" });
            RouteTable.Routes.MapRoute("Child actions", "{controller}/{action}");

            // Resolved as the concrete repository because GetDefault, Publish and
            // CreateLanguageBranch are members of it, not of IContentLoader.
            var repository = ServiceLocator.Current.GetInstance<ContentRepository>();
            // 1600x900 is exactly 16:9, while 800x1200 and 1200x1200 are not.
            var landscape = Publish(repository, "landscape.jpg", 1600, 900, Color.SteelBlue);
            var portrait = Publish(repository, "portrait.jpg", 800, 1200, Color.DarkOliveGreen);
            var square = Publish(repository, "square.png", 1200, 1200, Color.IndianRed);

            var page = repository.GetDefault<StartPage>(new CultureInfo("en"));
            page.Name = "Adaptive images";
            // Teaser carries Proportions(16, 9) and RequiredImage, which are checked when the page
            // is published below.
            page.Teaser = new SingleImage(portrait) { AlternateText = "A portrait, cropped to 16:9" };
            page.Hero = new AdaptiveImage(landscape);
            // Large is the form factor that Hero's Size, Proportions and RequiredImage attributes
            // name.
            page.Hero.Large.AlternateText = "A landscape";
            page.Hero.Small = new SingleImage(square) { AlternateText = "A square for small screens" };
            page.Block.AdaptiveImage = new AdaptiveImage(square);
            // Publishing validates the page and throws ValidationException on any error, so a
            // failing image rule stops Application_Start here.
            StartPage = repository.Publish(page);

            // The branch is a copy of the master (English) version, so it starts with the same
            // images and texts; only the name and the Large alternate text are changed below.
            var swedish = repository.CreateLanguageBranch<StartPage>(StartPage, new CultureInfo("sv"));
            swedish.Name = "Adaptiva bilder";
            swedish.Hero.Large.AlternateText = "Ett landskap";
            // Same content id as the English page, so this is stored as a second language of
            // StartPage rather than as new content.
            repository.Publish(swedish);
        }

        protected void Application_BeginRequest()
        {
            // With no epslanguage value, requests read English content; IContentLoader.Get uses
            // this culture when PageController loads the page.
            ContentLanguage.PreferredCulture = new CultureInfo(Request.QueryString["epslanguage"] ?? "en");
        }

        /// <summary>
        /// A plain stand-in for the CMS's sign-in: every request is the user with the roles given at start.
        /// </summary>
        protected void Application_PostAuthenticateRequest()
        {
            if (Roles.Length > 0)
            {
                Context.User = new GenericPrincipal(new GenericIdentity("editor"), Roles);
            }
        }

        /// <summary>
        /// Draws a width x height image in one colour, encodes it, and publishes it as ImageData,
        /// returning its content reference.
        /// </summary>
        private static ContentReference Publish(ContentRepository repository, string name, int width, int height, Color color)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(color);
                // The ellipse covers the middle half of each side: for 1600x900 it starts at (400,
                // 225) and is 800x450.
                graphics.FillEllipse(Brushes.White, width / 4, height / 4, width / 2, height / 2);
                // Only a ".png" name gives PNG; every other name is encoded as JPEG, and the MIME
                // type below is chosen by the same test so bytes and type agree.
                bitmap.Save(stream, name.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
                return repository.Publish(new ImageData { Name = name, BinaryData = stream.ToArray(), MimeType = name.EndsWith(".png") ? "image/png" : "image/jpeg" });
            }
        }
    }

    [ContentType(GUID = "0f6e7c1a-2b5d-4f8e-9a3c-1d2e3f4a5b6c", DisplayName = "Start page")]
    public class StartPage : PageData
    {
        [Proportions(16, 9)]
        [RequiredImage]
        public virtual SingleImage Teaser { get; set; }

        /// <summary>
        /// These attributes name only Large, and GetValidationAttribute matches by form-factor
        /// flag, so Medium and Small get no size or proportions constraint.
        /// </summary>
        [Size(1200, 600, FormFactor.Large)]
        [Proportions(16, 9, FormFactor.Large)]
        [RequiredImage(FormFactor = FormFactor.Large, AlternateText = false)]
        [CultureSpecificImage(Images = false)]
        [DisplayNames(Large = "Desktop", Medium = "Tablet", Small = "Phone")]
        public virtual AdaptiveImage Hero { get; set; }

        public virtual BrivoTra.Episerver.AdaptiveImages.TinyMce.TinyMceAdaptiveImage Block { get; set; }
    }

    public class PageController : Controller
    {
        public ActionResult Index(string id)
        {
            // An empty id gives the start page saved at startup; otherwise the id is parsed as a
            // content reference and loaded in the request's preferred culture.
            var page = ServiceLocator.Current.GetInstance<IContentLoader>().Get<StartPage>(string.IsNullOrEmpty(id) ? Global.StartPage : ContentReference.Parse(id));
            return View("~/Views/StartPage.cshtml", page);
        }
    }
}
