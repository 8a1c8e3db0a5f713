/*
 * Enforces that image properties are filled, for both AdaptiveImage and SingleImage values, and
 * can also demand alternate text. The check runs in the context overload of IsValid. It first
 * skips translations whose images are not culture specific, then checks alt text, then hands off
 * to the check for the value's type. Missing form factors are collected in _failedFormFactors,
 * which CreateErrorMessage reads to choose between the specific and the general message. The list
 * is reset at the start of every validation.
 */
using EPiServer.Core;
using EPiServer.Framework.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;

namespace BrivoTra.Episerver.AdaptiveImages.Validation
{
    /// A required property can have two forms
    /// Form factor specific or 'All':
    /// - FormFactorSpecific:
    ///   a SingleImage/AdaptiveImage property is required for every form factor specified using the flags enum
    /// - FormFactorSpecific and AlternateText:
    ///   SingleImage/AdaptiveImage property and Alternate text is also required when validating
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class RequiredImageAttribute : ImageValidationAttribute
    {
        /// <summary>
        /// Captions of the form factors whose required image is missing. IsValidAdaptiveImage fills
        /// it and CreateErrorMessage reads it.
        /// </summary>
        private List<string> _failedFormFactors;

        public bool AlternateText { get; set; } = true;

        public override bool RequiresValidationContext => true;

        /// <summary>
        /// Always succeeds; the actual check needs the validation context and is done in the
        /// overload below.
        /// </summary>
        public override bool IsValid(object value)
        {
            return true;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var propertyInfo = validationContext.ObjectInstance.GetType().GetProperty(validationContext.MemberName);
            var attribute = propertyInfo != null
                ? Attribute.GetCustomAttributes(propertyInfo, typeof(CultureSpecificImageAttribute)).FirstOrDefault()
                    as CultureSpecificImageAttribute
                : null;

            // When images are not culture specific, only the master language is validated, and a
            // translation returns null, which counts as success. Content that is not ILocalizable
            // compares null with null, so it is validated.
            if (attribute == null || !attribute.Images)
            {
                var localizableContent = validationContext.ObjectInstance as ILocalizable;
                if (localizableContent?.Language?.Name != localizableContent?.MasterLanguage.Name)
                {
                    return null;
                }
            }

            // Reset on every call so that captions from an earlier validation do not end up in
            // this message.
            _failedFormFactors = new List<string>();

            if (value is AdaptiveImage adaptiveImage)
            {
                // Alt text is demanded only once some image is set, and a single non-blank alt
                // text among the three form factors is enough.
                if (adaptiveImage.Large.IsSet() || adaptiveImage.Medium.IsSet() || adaptiveImage.Small.IsSet())
                {
                    if (AlternateText && string.IsNullOrWhiteSpace(adaptiveImage.Large.AlternateText) && string.IsNullOrWhiteSpace(adaptiveImage.Medium.AlternateText) && string.IsNullOrWhiteSpace(adaptiveImage.Small.AlternateText))
                        return new ValidationResult(FormatAlternateTextErrorMessage(validationContext));
                }

                return IsValidAdaptiveImage(adaptiveImage, validationContext);
            }

            if (value is SingleImage singleImage)
            {
                // A SingleImage has no form factors, so a nonzero FormFactor on its attribute
                // throws instead of returning a validation failure.
                if (FormFactor > 0)
                {
                    throw new NotSupportedException("Form factors may not be specified for RequiredImage attributes on SingleImage properties");
                }

                if (singleImage.IsSet())
                {
                    if (AlternateText && string.IsNullOrWhiteSpace(singleImage.AlternateText))
                        return new ValidationResult(FormatAlternateTextErrorMessage(validationContext));
                }

                return IsValidSingleImage(singleImage, validationContext);
            }

            // Any other value, including null, returns success.
            return null;
        }

        private ValidationResult IsValidAdaptiveImage(AdaptiveImage adaptiveImage, ValidationContext validationContext)
        {
            // With form factors given, every flagged member except All needs its own image. Each
            // sub-image is looked up through the AdaptiveImage indexer using the enum member name.
            if (FormFactor > 0)
            {
                foreach (FormFactor value in Enum.GetValues(typeof(FormFactor)))
                {
                    if (value == FormFactor.All)
                    {
                        continue;
                    }

                    var formFactorPropertyName = value.ToString();
                    var image = adaptiveImage[formFactorPropertyName] as SingleImage;

                    if (FormFactor.HasFlag(value))
                    {
                        if (image == null || !image.IsSet())
                        {
                            // Records the localized caption, falling back to the member name. For
                            // example, if FormFactor flags two members and only the first one's
                            // image is set, the list holds just the second member's caption.
                            _failedFormFactors.Add(LocalizationService.Current.GetString($"/ContentTypes/AdaptiveImage/properties/{value}/caption", formFactorPropertyName));
                        }
                    }
                }

                if (_failedFormFactors.Any())
                {
                    return new ValidationResult(CreateErrorMessage(validationContext));
                }

                return null;
            }

            // Without form factors, the whole AdaptiveImage must report IsSet. The list stays
            // empty here, so the general message is used.
            return !adaptiveImage.IsSet() ? new ValidationResult(CreateErrorMessage(validationContext)) : null;
        }

        private ValidationResult IsValidSingleImage(SingleImage singleImage, ValidationContext validationContext)
        {
            // _failedFormFactors is always empty on this path, so the general message is produced.
            return !singleImage.IsSet() ? new ValidationResult(CreateErrorMessage(validationContext)) : null;
        }

        private string CreateErrorMessage(ValidationContext validationContext)
        {
            // For example, a property shown as Hero that is missing two flagged images gets "Hero"
            // requires images for: followed by both captions, separated by a comma.
            if (_failedFormFactors.Any())
            {
                return string.Format(LocalizationService.Current.GetString("/adaptiveimages/validation/required/specific", "\"{0}\" requires images for: {1}"), validationContext.DisplayName, string.Join(", ", _failedFormFactors));
            }

            return string.Format(LocalizationService.Current.GetString("/adaptiveimages/validation/required/all", "Required property: {0}"), validationContext.DisplayName);
        }

        private string FormatAlternateTextErrorMessage(ValidationContext validationContext)
        {
            return string.Format(LocalizationService.Current.GetString("/adaptiveimages/validation/required/alternateText", "Required property: {0}"), validationContext.DisplayName);
        }
    }
}
