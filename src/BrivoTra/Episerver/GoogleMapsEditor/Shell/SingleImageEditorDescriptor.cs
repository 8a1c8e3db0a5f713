/*
 * Configures the edit-mode editor for SingleImage properties in place of the default descriptor.
 * ModifyMetadata chooses which attribute set to use and passes it through four helpers. Those
 * helpers turn proportion, size, culture-specific and required attributes into metadata flags and
 * CustomEditorSettings entries for the client editing class. The base descriptor then runs with
 * the same attributes. The helpers share only the metadata object, and content is loaded only in
 * the localization step, which fetches the master-language version of the content being edited.
 */
using EPiServer.Core;
using EPiServer.Framework.Localization;
using EPiServer.Globalization;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Validation;

namespace BrivoTra.Episerver.GoogleMapsEditor.Shell
{
    [EditorDescriptorRegistration(TargetType = typeof(SingleImage), EditorDescriptorBehavior = EditorDescriptorBehavior.OverrideDefault)]
    public class SingleImageEditorDescriptor : EditorDescriptor
    {
        /// <summary>
        /// Used only by ConfigureForLocalization to load the master-language version of the content
        /// being edited.
        /// </summary>
        private readonly IContentLoader _contentLoader;

        public SingleImageEditorDescriptor(IContentLoader contentLoader)
        {
            _contentLoader = contentLoader;
        }

        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            // Path of the client-side editor class that receives the CustomEditorSettings entries
            // added by the helpers below.
            this.ClientEditingClass = "adaptiveimages/widget/editors/singleimage/SingleImageEditor";

            // When there is no model instance, the attributes are read by reflection from the
            // declaring property on the container type. Every helper and the base call then use
            // that same set.
            var modelAttributes = metadata.Model != null
                ? attributes
                : metadata.ContainerType.GetProperty(metadata.PropertyName).GetCustomAttributes(true).OfType<Attribute>();

            SetProportionSettings(metadata, modelAttributes);
            SetImageSizeSettings(metadata, modelAttributes);
            ConfigureForLocalization(metadata, modelAttributes);
            // Runs after ConfigureForLocalization, so a property that was just made read-only for
            // a translation is never marked required.
            ConfigureRequired(metadata, modelAttributes);

            base.ModifyMetadata(metadata, modelAttributes);
        }

        private void ConfigureRequired(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            // Read-only properties are skipped, so a translation locked to its master value is not
            // flagged required.
            if (!metadata.IsReadOnly)
            {
                // Only the first RequiredImageAttribute counts. Its AlternateText flag tells the
                // client that alt text must be filled in as well.
                if (attributes.Where(x => x is RequiredImageAttribute).FirstOrDefault() is RequiredImageAttribute a)
                {
                    metadata.IsRequired = true;
                    if (a.AlternateText)
                    {
                        metadata.CustomEditorSettings.Add("required_alternateText", true);
                    }
                }
            }
        }

        private void ConfigureForLocalization(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            var cultureSpecificAttribute = attributes.OfType<CultureSpecificImageAttribute>().FirstOrDefault();
            var localizableContentData = metadata.Parent?.Model as ILocalizable;

            var currentCulture = localizableContentData?.Language ?? ContentLanguage.PreferredCulture;

            // Nothing is configured for content that is not localizable or that is being edited in
            // its master language. The languages are compared by culture name, for example "sv"
            // against "en".
            if (localizableContentData == null || localizableContentData.MasterLanguage.Name == currentCulture.Name)
            {
                return;
            }

            // Loads the master-language version through the unversioned content link and reads the
            // property with the same name. That value is sent to the client as compact JSON.
            var masterLanguageValue = _contentLoader.Get<IContent>(((IContent)localizableContentData).ContentLink.ToReferenceWithoutVersion(), localizableContentData.MasterLanguage).Property[metadata.PropertyName].Value
                as SingleImage;
            metadata.CustomEditorSettings.Add("master_language_value", masterLanguageValue.ToJson(Newtonsoft.Json.Formatting.None));

            // Without the attribute, or with both Images and AlternateText false, nothing in the
            // image may differ per language, so the whole property becomes read-only.
            if (cultureSpecificAttribute == null || (!cultureSpecificAttribute.AlternateText && !cultureSpecificAttribute.Images))
            {
                metadata.IsReadOnly = true;
                return;
            }

            if (cultureSpecificAttribute != null)
            {
                // Otherwise only the parts that are not culture specific are locked. For example,
                // Images = false leaves the alt text editable but makes the images read-only.
                if (!cultureSpecificAttribute.Images)
                {
                    metadata.CustomEditorSettings.Add("readonly_images", true);
                }

                if (!cultureSpecificAttribute.AlternateText)
                {
                    metadata.CustomEditorSettings.Add("readonly_alternateText", true);
                }
            }
        }

        private void SetImageSizeSettings(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            var sizeAttributes = attributes.OfType<SizeAttribute>();
            // Rejects more than one SizeAttribute, since the single-image editor takes only one
            // pair of minimum dimensions.
            if (sizeAttributes.Count() > 1)
            {
                throw new NotSupportedException("Single image may not have more than one Size attribute");
            }

            var sizeAttribute = sizeAttributes.FirstOrDefault();
            if (sizeAttribute == null)
            {
                return;
            }

            // HasFlag passes only when the attribute's FormFactor contains every bit of
            // FormFactor.All, so an attribute limited to some form factors throws.
            if (!sizeAttribute.FormFactor.HasFlag(FormFactor.All))
            {
                throw new NotSupportedException("Single image may not have form factor-specific Size attribute");
            }

            metadata.CustomEditorSettings.Add("minimum_width", sizeAttribute.MinimumWidth);
            metadata.CustomEditorSettings.Add("minimum_height", sizeAttribute.MinimumHeight);
        }

        /// <summary>
        /// Follows the same rules as SetImageSizeSettings, but for ProportionsAttribute: at most
        /// one attribute, and it must cover all form factors.
        /// </summary>
        private static void SetProportionSettings(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            var proportionAttributes = attributes.OfType<ProportionsAttribute>();
            if (proportionAttributes.Count() > 1)
            {
                throw new NotSupportedException("Single image may not have more than one Proportions attribute");
            }

            var proportionAttribute = proportionAttributes.FirstOrDefault();
            if (proportionAttribute == null)
            {
                return;
            }

            if (!proportionAttribute.FormFactor.HasFlag(FormFactor.All))
            {
                throw new NotSupportedException("Single image may not have form factor-specific Proportions attribute");
            }

            // An attribute with X of 16 and Y of 9 yields proportions_x = 16 and proportions_y = 9
            // for the client.
            metadata.CustomEditorSettings.Add("proportions_x", proportionAttribute.X);
            metadata.CustomEditorSettings.Add("proportions_y", proportionAttribute.Y);
        }
    }
}
