using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using EPiServer;
using EPiServer.Core;
using System;
using System.Linq;
using EPiServer.Globalization;
using System.Reflection;
using EPiServer.SpecializedProperties;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Validation;

namespace BrivoTra.Episerver.AdaptiveImages.Initialization
{
    /// <summary>
    /// Merges master-language values into an adaptive image on translated content according to
    /// CultureSpecificImageAttribute. Localized images keep the master alt texts, and localized alt
    /// text keeps the master images.
    /// </summary>
    public class AdaptiveImagePropertyDataInterceptor : PropertyDataInterceptor<PropertyBlock<AdaptiveImage>>
    {
        private static ILogger _logger = LogManager.GetLogger();

        private IContentLoader _contentLoader;
        private IContentLoader ContentLoader
        {
            get
            {
                if (_contentLoader == null)
                {
                    _contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();
                }

                return _contentLoader;
            }
        }

        public AdaptiveImage GetValue(PropertyBlock<AdaptiveImage> propertyData, Type returnType)
        {
            // PropertyData parent will be null when property is first saved / "has been added" to the content type
            ContentReference parentLink = propertyData.Parent?.OwnerLink;
            if (ContentReference.IsNullOrEmpty(parentLink))
            {
                return propertyData.Block;
            }

            ContentData parent = ContentLoader.Get<ContentData>(parentLink);

            // Get the current adaptive image property (attributes)
            PropertyInfo property = parent.GetType().GetProperty(propertyData.Name);

            // A name with no matching CLR property on the content type returns the stored block
            // unchanged.
            if (property == null)
            {
                return propertyData.Block;
            }

            var cultureSpecificImageAttribute = property.GetCustomAttributes(typeof(CultureSpecificImageAttribute)).FirstOrDefault() as CultureSpecificImageAttribute;
            var locale = parent as ILocalizable;

            if (cultureSpecificImageAttribute?.Images == true && cultureSpecificImageAttribute?.AlternateText == true)
            {
                // Both images and alternate text are culture specific
                return propertyData.Block;
            }

            // Content without language branches has no master language to fall back to.
            // Setting 'always return original value from master language' is set to true, to avoid infinite recursion loop
            if (locale == null || ContentLanguage.PreferredCulture.Equals(locale.MasterLanguage))
            {
                return propertyData.Block;
            }

            // A version id belongs to one language branch, so the version is dropped before the
            // master language is loaded.
            parentLink = parentLink.ToReferenceWithoutVersion();

            // The merge works on a writable clone, so the stored block itself is never changed.
            var val = (AdaptiveImage)propertyData.Block.CreateWritableClone();

            // Load master language property value to use as fallback
            var prop = (PropertyBlock<AdaptiveImage>)ContentLoader
                .Get<IContent>(parentLink, locale.MasterLanguage).Property[propertyData.Name];
            var fallback = prop.Block;

            if (cultureSpecificImageAttribute?.Images == true)
            {
                // Images are localized, but not alternate text
                // Copy localized image set
                val.Large.AlternateText = fallback.Large.AlternateText;
                // Each size takes its own master alt text.
                val.Medium.AlternateText = fallback.Medium.AlternateText;
                val.Small.AlternateText = fallback.Small.AlternateText;
                return val;
            }

            if (cultureSpecificImageAttribute?.AlternateText == true)
            {
                // Alternate text is localized, but not the images
                // Extract alternate text from localized image set
                var adaptiveImageAlternateText = val.Large.AlternateText
                    ?? val.Medium.AlternateText
                    ?? val.Small.AlternateText;

                // Replace whole adaptive image with fallback image
                val = (AdaptiveImage)fallback.CreateWritableClone();
                // The first non-null alt text of Large, Medium and Small is applied to all three
                // sizes. For example, null, "Dog", "Cat" gives "Dog" for every size.
                val.Large.AlternateText = adaptiveImageAlternateText;
                val.Medium.AlternateText = adaptiveImageAlternateText;
                val.Small.AlternateText = adaptiveImageAlternateText;
                return val;
            }

            if (cultureSpecificImageAttribute == null || (!cultureSpecificImageAttribute.Images && !cultureSpecificImageAttribute.AlternateText))
            {
                // Some usage of CultureSpecific attribute that's unsupported
                if (!locale.Language.Equals(locale.MasterLanguage))
                {
                    // Reached with no attribute or with both flags false. On a branch other than
                    // the master, the whole master value replaces the local one.
                    return prop.Block;
                }

                return val;
            }

            // Every combination of the two flags returns above.
            throw new Exception("Unable to get adaptive image property value");
        }

        public void SetValue(PropertyBlock<AdaptiveImage> propertyData, Type valueType, object value)
        {
            // Only AdaptiveImage values are accepted, and null throws as well.
            if (value is AdaptiveImage val)
            {
                propertyData.Block = val;
            }
            else
            {
                throw new NotSupportedException("Value is not an AdaptiveImage instance");
            }
        }
    }
}
