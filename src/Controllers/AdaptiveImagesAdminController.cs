/*
 * Adds an admin-menu page that searches all content for AdaptiveImage properties whose Large,
 * Medium or Small image comes from a given provider and, optionally, has a given image id.
 * FindReferencesToImage lists the content that uses the SingleImage content type, loads each item
 * once, scans its AdaptiveImage-typed properties and records an edit link, name and property name
 * for each match in a Result. The timed Result goes to the view through ViewData, and both actions
 * render that same Index view.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Editor;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Web.Routing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Mvc;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Providers;

namespace BrivoTra.Episerver.AdaptiveImages.Controllers
{
    /// <summary>
    /// An administrative GUI for looking up where and how images are used across all content
    /// </summary>
    [GuiPlugIn(Area = PlugInArea.AdminMenu, Url = "~/AdaptiveImagesAdmin", DisplayName = "Adaptive Images")]
    [Authorize(Roles = AuthorizeGroups.Admins)]
    public class AdaptiveImagesAdminController : Controller
    {
        /// <summary>
        /// Model handed to the view; the JsonProperty names set its keys when it is serialized to
        /// JSON. TotalCount holds the number of SingleImage usages scanned, not the number of
        /// matches, which is the length of Content.
        /// </summary>
        public class Result
        {
            [JsonProperty("provider")]
            public string Provider { get; set; }

            [JsonProperty("imageId")]
            public string ImageId { get; set; }

            [JsonProperty("duration")]
            public double Duration { get; set; }

            [JsonProperty("contentCount")]
            public int TotalCount { get; set; }

            [JsonProperty("content")]
            public List<ContentUseDetails> Content { get; set; } = new List<ContentUseDetails>();
        }

        /// <summary>
        /// One entry per matching property, so a content item with two matching properties appears
        /// twice.
        /// </summary>
        public class ContentUseDetails
        {
            [JsonProperty("editUrl")]
            public string ContentUrl { get; set; }

            [JsonProperty("name")]
            public string ContentName { get; set; }

            [JsonProperty("property")]
            public string PropertyName { get; set; }
        }

        /// <summary>
        /// Index page for the administrative GUI
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            return View(Paths.ToResource(typeof(AdaptiveImagesAdminController), "Views/AdaptiveImagesAdmin/Index.cshtml"));
        }

        /// <summary>
        /// Runs through all content, finding images defined with the <see cref="AdaptiveImage"/> model and where they match the chosen
        /// provider and image id
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="imageId"></param>
        /// <returns></returns>
        public ActionResult FindReferencesToImage(string provider, string imageId)
        {
            // Without a provider nothing can match, so the page is shown with no result.
            if (string.IsNullOrWhiteSpace(provider))
            {
                return Index();
            }

            var sw = new Stopwatch();
            sw.Start();

            IContentTypeRepository contentTypeRepository = ServiceLocator.Current.GetInstance<IContentTypeRepository>();
            IContentModelUsage contentModelUsage = ServiceLocator.Current.GetInstance<IContentModelUsage>();
            IContentLoader contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();

            var singleImageContentType = contentTypeRepository.Load<SingleImage>();
            var contentUsages = contentModelUsage.ListContentOfContentType(singleImageContentType);

            // Usages are reduced to distinct content IDs so that an item listed by several usages
            // is loaded and scanned once. The query is lazy: items are loaded inside the loop
            // below, so their loading time is part of the measured duration.
            var affectedContent = contentUsages
                .Select(x => x.ContentLink.ID)
                .Distinct()
                .Select(x => contentLoader.Get<IContent>(new ContentReference(x)));

            var result = new Result
            {
                Provider = provider,
                ImageId = imageId,
                TotalCount = contentUsages.Count
            };
            var urlResolver = UrlResolver.Current;

            foreach (var content in affectedContent)
            {
                //go through the properties of each content and figure out if any of them contain an AdaptiveImage model
                var props = content.Property.Where(x => typeof(AdaptiveImage).IsAssignableFrom(x.PropertyValueType));
                foreach (var prop in props)
                {
                    // An unset AdaptiveImage, or an unset Large, Medium or Small, matches nothing.
                    var adaptiveImage = (AdaptiveImage)prop.Value;
                    // An empty imageId acts as a wildcard: with provider "x" and no id, any size
                    // from "x" matches, while imageId "42" also needs that size's Id to equal
                    // "42". One matching size is enough, and the property is added once even if
                    // all three sizes match.
                    if ((adaptiveImage?.Large?.Provider == provider && (string.IsNullOrEmpty(imageId) || adaptiveImage.Large.Id == imageId)) ||
                        (adaptiveImage?.Medium?.Provider == provider && (string.IsNullOrEmpty(imageId) || adaptiveImage.Medium.Id == imageId)) ||
                        (adaptiveImage?.Small?.Provider == provider && (string.IsNullOrEmpty(imageId) || adaptiveImage.Small.Id == imageId)))
                    {
                        result.Content.Add(new ContentUseDetails
                        {
                            ContentUrl = PageEditing.GetEditUrl(content.ContentLink),
                            ContentName = content.Name,
                            PropertyName = prop.Name
                        });
                    }
                }
            }

            sw.Stop();
            // Elapsed time in fractional seconds, for example 1.25 for 1250 ms.
            result.Duration = sw.Elapsed.TotalSeconds;

            // The view rendered by Index gets the result under this key; a plain Index request
            // leaves it unset.
            ViewData["contentUses"] = result;
            return Index();
        }
    }
}
