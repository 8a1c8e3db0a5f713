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
    /// Applies the master-language fallback to a standalone SingleImage property, following
    /// CultureSpecificImageAttribute.
    /// </summary>
    public class SingleImagePropertyDataInterceptor : PropertyDataInterceptor<PropertyBlock<SingleImage>>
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

        public SingleImage GetValue(PropertyBlock<SingleImage> propertyData, Type returnType)
        {
            // Single image is one of the Large, Medium and Small parts of an adaptive image
            if (propertyData?.Parent?.Count == 3
                && propertyData.Parent[0].Name == "Large"
                && propertyData.Parent[1].Name == "Medium"
                && propertyData.Parent[2].Name == "Small")
            {
                // A parent holding exactly Large, Medium and Small, in that order, is an adaptive
                // image's property set. Those parts are returned as stored, because the adaptive
                // image interceptor merges them.
                return propertyData.Block;
            }

            ContentReference parentLink = propertyData.Parent?.OwnerLink;

            if (ContentReference.IsNullOrEmpty(parentLink))
            {
                return propertyData.Block;
            }

            ContentData parent = ContentLoader.Get<ContentData>(parentLink);

            // Get the current single image property (attributes)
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
            var val = (SingleImage)propertyData.Block.CreateWritableClone();

            // Load master language property value
            var prop = (PropertyBlock<SingleImage>)ContentLoader
                .Get<IContent>(parentLink, locale.MasterLanguage).Property[propertyData.Name];
            var fallback = prop.Block;

            if (cultureSpecificImageAttribute?.Images == true)
            {
                // Copy alternate text from master language
                val.AlternateText = fallback.AlternateText;
                return val;
            }

            if (cultureSpecificImageAttribute?.AlternateText == true)
            {
                // Extract alt text from current single image
                string alt = val.AlternateText;

                // Copy images
                val = (SingleImage)fallback.CreateWritableClone();
                val.AlternateText = alt;
                return val;
            }

            // Reached with no attribute or with both flags false. The master value is returned
            // without comparing the content's own language to the master.
            if (cultureSpecificImageAttribute == null || (!cultureSpecificImageAttribute.Images && !cultureSpecificImageAttribute.AlternateText))
            {
                // Some usage of CultureSpecific attribute that's unsupported
                return prop.Block;
            }

            // Every combination of the two flags returns above.
            throw new Exception("Unable to get single image property value");
        }

        public void SetValue(PropertyBlock<SingleImage> propertyData, Type valueType, object value)
        {
            // Only SingleImage values are accepted, and null throws as well.
            if (value is SingleImage val)
            {
                propertyData.Block = val;
            }
            else
            {
                throw new NotSupportedException("Value is not an SingleImage instance");
            }
        }
    }
}
