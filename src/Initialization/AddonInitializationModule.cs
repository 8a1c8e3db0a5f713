/*
 * At startup this module maps MVC attribute routes and a conventional route for the admin plugin,
 * and may hide the media widget. It also subscribes to content publishing. On each publish it
 * scans the content's properties for AdaptiveImage values. For the Large, Medium and Small images
 * it saves soft links from the content to the Episerver media they reference, merged with the
 * links already stored, so earlier links are kept. An image from another provider, or with a blank
 * provider, blank id or an id that is not a GUID, adds no link.
 */
using EPiServer.Cms.Shell;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using BrivoTra.Episerver.AdaptiveImages.Providers;
using BrivoTra.Episerver.AdaptiveImages.Shell;
using System.Globalization;
using EPiServer.DataAbstraction;
using EPiServer.Core;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using BrivoTra.Episerver.AdaptiveImages.Providers.Episerver;
using BrivoTra.Episerver.AdaptiveImages.Models;
using EPiServer.Shell.ViewComposition;

namespace BrivoTra.Episerver.AdaptiveImages.Initialization
{
    /// <summary>
    /// The dependency makes this module initialize after the CMS shell module, so the shell's
    /// component definitions exist before SetMediaWidgetVisibility edits one.
    /// </summary>
    [InitializableModule]
    [ModuleDependency(typeof(EPiServer.Cms.Shell.InitializableModule))]
    public class AddonInitializationModule : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            // Initialize routing - this is necessary to support both Episerver 8 and 9
            try
            {
                RouteTable.Routes.MapMvcAttributeRoutes();
            }
            catch
            {
                // Most likely already initialized
            }

            SetMediaWidgetVisibility();
            AddSoftLinksEventHandler(context);

            RouteTable.Routes.MapRoute("Adaptive Images Admin Plugin", "AdaptiveImagesAdmin/{action}",
                new
                {
                    controller = "AdaptiveImagesAdmin",
                    action = "Index"
                });
        }

        private void AddSoftLinksEventHandler(InitializationEngine context)
        {
            // Fires after every successful publish of any content type, so links are rebuilt from
            // the published values.
            context.Locate.ContentEvents().PublishedContent += OnPublishedContent;
        }

        private void OnPublishedContent(object sender, ContentEventArgs e)
        {
            HandleSoftLinksForEpiserverImages(e);
        }

        private void HandleSoftLinksForEpiserverImages(ContentEventArgs e)
        {
            // The published content's language branch becomes the owner language of each new link
            // and the culture passed to Save.
            string language = e.Content.LanguageBranch();
            // IsAssignableFrom also matches types derived from AdaptiveImage; the value is then
            // cast to AdaptiveImage for the refresh.
            var epiImageProperties = e.Content.Property.Where(x => typeof(AdaptiveImage).IsAssignableFrom(x.PropertyValueType));

            foreach (var property in epiImageProperties)
            {
                RefreshSoftLinks((AdaptiveImage)property.Value, e.ContentLink, language);
            }
        }

        private void RefreshSoftLinks(AdaptiveImage adaptiveImage, ContentReference owner, string language)
        {
            var softLinkRepository = ServiceLocator.Current.GetInstance<IContentSoftLinkRepository>();

            // Fill list with links to source files
            var softLinks = new List<SoftLink>();
            // The three sizes are collected separately because each can point at a different media
            // item; for example, three distinct images give up to three links before the existing
            // ones are merged in.
            softLinks.AddRange(GetSoftLinks(owner, language, adaptiveImage.Large));
            softLinks.AddRange(GetSoftLinks(owner, language, adaptiveImage.Medium));
            softLinks.AddRange(GetSoftLinks(owner, language, adaptiveImage.Small));

            // Add previously existing soft links
            var existingLinks = softLinkRepository.Load(owner);
            softLinks.AddRange(existingLinks);

            // Make sure there are no duplicates
            softLinks = softLinks.Distinct().ToList();

            softLinkRepository.Save(owner, new CultureInfo(language), softLinks, false);
        }

        /// <summary>
        /// An iterator that yields at most one link; yield break ends it early with an empty
        /// sequence for unusable input.
        /// </summary>
        private IEnumerable<SoftLink> GetSoftLinks(ContentReference owner, string language, SingleImage image)
        {
            if (string.IsNullOrWhiteSpace(image.Provider) || string.IsNullOrWhiteSpace(image.Id))
            {
                yield break;
            }

            var provider = ImageProviderFactory.Instance.Resolve(image.Provider);

            if (provider is IEpiserverImageProvider)
            {
                if (!System.Guid.TryParse(image.Id, out var idGuid))
                {
                    yield break;
                }

                // The image id is stored as the media's GUID, so it is turned into a content
                // reference through the permanent link lookup.
                var contentRef = PermanentLinkUtility.FindContentReference(idGuid);

                // Episerver media
                yield return new SoftLink
                {
                    OwnerContentLink = owner,
                    ReferencedContentLink = contentRef,
                    SoftLinkType = ReferenceType.PageLinkInternal,
                    OwnerLanguage = new CultureInfo(language)
                };
            }
        }

        private void SetMediaWidgetVisibility()
        {
            // The widget is hidden when settings ask for it or when no registered provider opts
            // in. Its allowed roles are replaced by the single name "none", so only users in a
            // role with that exact name would see it.
            if (AddonSettings.HideMediaComponent || !ImageProviderFactory.Instance.List().Any(x => x.ShouldBeIncludedInMediaWidget()))
            {
                var def = ServiceLocator.Current.GetInstance<IComponentManager>().GetComponentDefinition(typeof(MediaWidgetComponent).FullName);
                def.AllowedRoles.Clear();
                def.AllowedRoles.Add("none");
            }
        }

        public void Uninitialize(InitializationEngine context)
        {
            // Noop
        }
    }
}
