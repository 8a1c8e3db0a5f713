/*
 * Page and media types declaring image properties with the add-on's attributes, so that lookups
 * such as GetValidationAttribute and the property collection's model properties have declarations
 * to read.
 */
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Validation;
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    /// <summary>
    /// A page type as a site declares one, with the add-on's image properties and attributes.
    /// </summary>
    [ContentType(GUID = "5d0bd6c1-3f61-4c3a-9a52-0d5e1b0c7a11")]
    public class ArticlePage : PageData
    {
        [Proportions(16, 9)]
        public virtual SingleImage Teaser { get; set; }

        /// <summary>
        /// These constraints carry FormFactor.Large, so a lookup for Medium or Small finds neither
        /// of them; the medium caption starts with "/" and is therefore a localization key.
        /// </summary>
        [Size(1200, 600, FormFactor.Large)]
        [Proportions(16, 9, FormFactor.Large)]
        [DisplayNames(Large = "Desktop", Medium = "/contenttypes/adaptiveimage/properties/medium/caption")]
        [CultureSpecificImage(Images = false)]
        public virtual AdaptiveImage Hero { get; set; }

        [CultureSpecificImage(AlternateText = false)]
        public virtual AdaptiveImage Banner { get; set; }
    }

    [ContentType(GUID = "8b3c2d7e-41f0-4e55-b1a9-6f2e0c9d4b22")]
    public class RequiredPage : PageData
    {
        [RequiredImage]
        public virtual SingleImage Teaser { get; set; }

        /// <summary>
        /// The combined flags match a lookup for Large or Small, but not one for Medium.
        /// </summary>
        [RequiredImage(FormFactor = FormFactor.Large | FormFactor.Small, AlternateText = false)]
        public virtual AdaptiveImage Hero { get; set; }
    }

    /// <summary>
    /// A media type with image properties; media has no language branches.
    /// </summary>
    [ContentType(GUID = "6d90be55-6789-4d11-9032-b4dbad294723")]
    public class Photo : ImageData
    {
        /// <summary>
        /// Declared outside the CMS's assembly, so the property collection gives it an entry that
        /// reads and writes this property directly.
        /// </summary>
        public virtual SingleImage Thumbnail { get; set; }

        public virtual AdaptiveImage Crops { get; set; }
    }
}
