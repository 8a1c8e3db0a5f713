using EPiServer.Framework.DataAnnotations;
using EPiServer.Shell;
using EPiServer.Web.Mvc;
using System.Web.Mvc;

namespace BrivoTra.Episerver.AdaptiveImages.TinyMce
{
    // Explicit controller for the "TinyMceAdaptiveImage" widget description template
    [TemplateDescriptor(Inherited = true)]
    public class TinyMceAdaptiveImageController : BlockController<TinyMceAdaptiveImage>
    {
        /// <summary>
        /// The view is given as a full module resource path, so it is found regardless of the
        /// site's view locations. Paths.ToResource resolves it inside this module's folder.
        /// </summary>
        public override ActionResult Index(TinyMceAdaptiveImage currentContent)
        {
            // Manually override template search behaviour to get around TinyMCE not executing separate render request.
            return View(Paths.ToResource(typeof(TinyMceAdaptiveImageController), "Views/Shared/DisplayTemplates/TinyMceAdaptiveImage.cshtml"), currentContent);
        }
    }
}
