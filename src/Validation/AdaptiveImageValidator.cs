/*
 * Validates each AdaptiveImage property of a content item against its size and proportions
 * constraints. The public Validate(IContent) clears Errors, finds the properties by reflection,
 * optionally loads a published version, and calls the per-property Validate. That method gathers
 * constraints and crop settings for the Large, Medium and Small variants and passes each variant
 * with an Id to the per-image Validate. Only the per-image method adds to Errors, so all findings
 * reach the caller through that one list. When lax validation is enabled and a property's JSON
 * equals the published version's, its errors are reported as warnings.
 */
using EPiServer.Core;
using EPiServer.Framework.Localization;
using EPiServer.ServiceLocation;
using EPiServer.Framework;
using EPiServer.Validation;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using EPiServer.Logging;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;

namespace BrivoTra.Episerver.AdaptiveImages.Validation
{
    public class AdaptiveImageValidator : IValidate<IContent>
    {
        private static ILogger _logger = LogManager.GetLogger();

        /// <summary>
        /// List of errors that will stop publish of the content.
        /// </summary>
        internal List<ValidationError> Errors { get; set; } = new List<ValidationError>();

        private LocalizationService _localizationService;
        private IContentLoader _contentLoader;
        private IPublishedStateAssessor _publishedStateAssessor;

        /// <summary>
        /// Arguments left null are resolved from the service locator, so the validator can be
        /// constructed with no arguments or with injected services. The fallback culture is set on
        /// whichever localization service is used, so lookups through it that miss the current
        /// culture fall back to English.
        /// </summary>
        public AdaptiveImageValidator(IContentLoader contentLoader = null, LocalizationService localizationService = null, IPublishedStateAssessor publishedStateAssessor = null)
        {
            _localizationService = localizationService ?? ServiceLocator.Current.GetInstance<LocalizationService>();
            if (_localizationService != null)
            {
                _localizationService.FallbackCulture = new System.Globalization.CultureInfo("en");
            }
            _contentLoader = contentLoader ?? ServiceLocator.Current.GetInstance<IContentLoader>();
            _publishedStateAssessor = publishedStateAssessor ?? ServiceLocator.Current.GetInstance<IPublishedStateAssessor>();
        }

        /// <summary>
        /// With no service, every message is the key with a prefix. Otherwise the Echo fallback
        /// returns the key itself when no translation exists, so string.Format below still receives
        /// a non-null format.
        /// </summary>
        private string GetLocalizedString(string resourceKey)
        {
            if (_localizationService == null)
            {
                return "No localization: " + resourceKey;
            }
            return _localizationService.GetString(resourceKey, FallbackBehaviors.Echo);
        }

        /// <summary>
        /// Validates one AdaptiveImage property, using publishedVersion only for the lax
        /// comparison. A missing value returns without adding errors, and a failed comparison is
        /// logged and leaves severity at Error.
        /// </summary>
        internal virtual void Validate(IContent instance, PropertyInfo adaptiveImageProperty, IContent publishedVersion = null)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance), "Content is null");

            if (adaptiveImageProperty == null)
                throw new ArgumentNullException(nameof(adaptiveImageProperty), "Property is null");

            var adaptiveImage = (AdaptiveImage)adaptiveImageProperty.GetValue(instance);

            // No image selected
            if (adaptiveImage == null)
            {
                // Just to be able to give a warning for observation.
                adaptiveImage = instance.Property[adaptiveImageProperty.Name]?.Value as AdaptiveImage;
                // Both the typed getter and the property collection gave null, so the property is
                // skipped with a logged warning and adds no validation error.
                if (adaptiveImage == null)
                {
                    _logger.Warning($"Unable to get value of '{adaptiveImageProperty.Name}' property from content with ID {instance?.ContentLink?.ID}.");

                    return;
                }
            }

            // Default severity of problems found
            var severity = ValidationErrorSeverity.Error;

            // Any exception during the comparison is caught and logged, so validation still runs,
            // at Error severity.
            try
            {
                // If allowed by configuration, do not create any errors if new errors are same as currently published errors.
                // This allows the editor to save changes to other properties without the adaptive image validation blocking the whole change.
                if (AddonSettings.LaxValidationOfPublishedImages && publishedVersion != null)
                {
                    // Both values are read from the property collection and serialized without
                    // indentation. If both are null, each becomes an empty string, they compare
                    // equal, and the severity becomes Warning.
                    var image = instance.Property[adaptiveImageProperty.Name]?.Value as AdaptiveImage;
                    var otherImage = publishedVersion.Property[adaptiveImageProperty.Name]?.Value as AdaptiveImage;

                    string otherValue = otherImage?.ToJson(Newtonsoft.Json.Formatting.None) ?? "";

                    string imageValue = image?.ToJson(Newtonsoft.Json.Formatting.None) ?? "";

                    if (imageValue.Equals(otherValue))
                    {
                        severity = ValidationErrorSeverity.Warning;
                        _logger.Debug($"Property '{adaptiveImageProperty.Name}' of content '{instance.Name}' with ID {instance.ContentLink.ID} is identical to the published version, treating any validation errors as warnings");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to compare value to any currently published version", ex);
            }

            // Constraint referenced by adaptive image property
            var proportionsConstraintLarge = instance.GetProportionsConstraint(adaptiveImageProperty.Name, FormFactor.Large);
            var proportionsConstraintMedium = instance.GetProportionsConstraint(adaptiveImageProperty.Name, FormFactor.Medium);
            var proportionsConstraintSmall = instance.GetProportionsConstraint(adaptiveImageProperty.Name, FormFactor.Small);
            var sizeConstraintLarge = instance.GetSizeConstraint(adaptiveImageProperty.Name, FormFactor.Large);
            var sizeConstraintMedium = instance.GetSizeConstraint(adaptiveImageProperty.Name, FormFactor.Medium);
            var sizeConstraintSmall = instance.GetSizeConstraint(adaptiveImageProperty.Name, FormFactor.Small);

            // Crop settings
            var cropSettingsLarge = adaptiveImage.Large.GetCropSettings();
            var cropSettingsMedium = adaptiveImage.Medium.GetCropSettings();
            var cropSettingsSmall = adaptiveImage.Small.GetCropSettings();

            // A variant with a blank Id adds no errors. The first argument is the variant name,
            // which becomes the error's PropertyName and part of the description resource key.
            if (!string.IsNullOrWhiteSpace(adaptiveImage.Large.Id))
            {
                Validate("Large", adaptiveImage.Large, proportionsConstraintLarge, sizeConstraintLarge, cropSettingsLarge, adaptiveImageProperty.Name, severity);
            }
            if (!string.IsNullOrWhiteSpace(adaptiveImage.Medium.Id))
            {
                Validate("Medium", adaptiveImage.Medium, proportionsConstraintMedium, sizeConstraintMedium, cropSettingsMedium, adaptiveImageProperty.Name, severity);
            }
            if (!string.IsNullOrWhiteSpace(adaptiveImage.Small.Id))
            {
                Validate("Small", adaptiveImage.Small, proportionsConstraintSmall, sizeConstraintSmall, cropSettingsSmall, adaptiveImageProperty.Name, severity);
            }
        }

        /// <summary>
        /// Matches public properties whose declared type is exactly AdaptiveImage, so a property
        /// typed as a subclass is not validated; the method is virtual so a subclass can change the
        /// selection.
        /// </summary>
        protected virtual IEnumerable<PropertyInfo> GetAdaptiveImageProperties(IContent content)
        {
            return content.GetType().GetProperties().Where(t => t.PropertyType == typeof(AdaptiveImage));
        }

        /// <summary>
        /// This is the main entry point when the system validates content. Will validate all properties that contain AdaptiveImage.
        /// </summary>
        /// <param name="instance">The content to validate</param>
        /// <returns>Any errors</returns>
        public IEnumerable<ValidationError> Validate(IContent instance)
        {
            // Clearing first keeps errors from a previous call out of this result. The returned
            // list is this same instance, so a caller holding an earlier result sees it emptied
            // and refilled by the next call.
            Errors.Clear();

            var allProperties = GetAdaptiveImageProperties(instance);

            IContent publishedVersion = null;

            // If allowed by configuration, try to get published version of content to use as comparison base
            if (AddonSettings.LaxValidationOfPublishedImages && !ContentReference.IsNullOrEmpty(instance.ContentLink))
            {
                // A failed load is logged and leaves publishedVersion null, so every property is
                // validated at Error severity.
                try
                {
                    // Check if the current content is the published version
                    var currentContent = _contentLoader.Get<IContent>(instance.ContentLink.ToReferenceWithoutVersion());
                    // Both loads use the version-less reference, so publishedVersion is the
                    // content that reference resolves to, set only when the assessor reports it as
                    // published.
                    if (_publishedStateAssessor.IsPublished(currentContent))
                    {
                        publishedVersion = _contentLoader.Get<IContent>(instance.ContentLink.ToReferenceWithoutVersion());
                    }
                }
                catch(Exception ex)
                {
                    _logger.Error("Failed to retrieve published version for comparison", ex);
                }
            }

            // Each call appends to the shared Errors list; nothing is returned per property.
            foreach (var prop in allProperties)
            {
                Validate(instance, prop, publishedVersion);
            }

            return Errors;
        }

        /// <summary>
        /// Validates present image variation, given constraints.
        /// </summary>
        internal virtual void Validate(string propertyName, SingleImage image, ProportionsAttribute proportionsConstraint = null, SizeAttribute sizeConstraint = null, CropSettings cropSettings = null, string adaptiveImageProperty = null, ValidationErrorSeverity severity = ValidationErrorSeverity.Error)
        {
            // Try fix incomplete crop data, and only handle crop validation if the cropping actually will affect the image.
            if (cropSettings.HasValue && cropSettings.Height == 0)
            {
                // A crop that has a value but zero height gets its bottom edge set to the image
                // height, and below, one with zero width gets its right edge set to the image
                // width.
                cropSettings.Bottom = image.Height;
            }
            if (cropSettings.HasValue && cropSettings.Width == 0)
            {
                cropSettings.Right = image.Width;
            }
            // This decides which size is checked: the crop's size when the crop affects the image,
            // the original size otherwise.
            bool isImageCropped = cropSettings.WouldAffectImage(image);

            // Size of image resulting from any current cropping, or original image if not cropped.
            var width = isImageCropped ? cropSettings.Width : image.Width;
            var height = isImageCropped ? cropSettings.Height : image.Height;

            // For example, the Large variant with an active crop looks up
            // /adaptiveimages/validation/imageDescriptions/large/cropped; the text fills the first
            // placeholder of each error message.
            var imageDescription = GetLocalizedString("/adaptiveimages/validation/imageDescriptions/" + propertyName.ToLower() + "/" + (isImageCropped ? "cropped" : "original"));

            // Width and height are checked separately, so one image can add two errors; a minimum
            // of zero never fails for a non-negative size.
            if (sizeConstraint != null)
            {
                if (width < sizeConstraint.MinimumWidth)
                {
                    Errors.Add(new ValidationError
                    {
                        PropertyName = propertyName,
                        RelatedProperties = !string.IsNullOrWhiteSpace(adaptiveImageProperty) ? new[] { adaptiveImageProperty } : null,
                        ErrorMessage = string.Format(GetLocalizedString("/adaptiveimages/validation/notWideEnough"), imageDescription, sizeConstraint.MinimumWidth),
                        Severity = severity
                    });
                }
                if (height < sizeConstraint.MinimumHeight)
                {
                    Errors.Add(new ValidationError
                    {
                        PropertyName = propertyName,
                        RelatedProperties = !string.IsNullOrWhiteSpace(adaptiveImageProperty) ? new[] { adaptiveImageProperty } : null,
                        ErrorMessage = string.Format(GetLocalizedString("/adaptiveimages/validation/notTallEnough"), imageDescription, sizeConstraint.MinimumHeight),
                        Severity = severity
                    });
                }
            }

            if (proportionsConstraint != null)
            {
                // ProportionsAttribute only accepts values of 1 or more, so Y is never zero here;
                // 16:9 gives about 1.7778.
                var proportionsAspectRatio = (double)proportionsConstraint.X / proportionsConstraint.Y;

                if (isImageCropped)
                {
                    // Cropped images must strictly match their proportions, unless it's within 0.3% (of width) and 1 pixel (of height) of a match
                    var aspectRatioDifference = proportionsAspectRatio - (double)width / height;
                    // An error needs both a ratio difference over 0.003 and a pixel difference
                    // over 1. Against 16:9, a 1600x901 crop differs by about 0.002 and passes.
                    // Against 4:3, a 3x2 crop differs by about 0.167 but only 0.33 pixels at
                    // height 2, so it passes too. Against 16:9, a 1600x950 crop differs by about
                    // 0.094, about 89 pixels, and fails.
                    if (!(Math.Abs(aspectRatioDifference) <= 0.003) && Math.Abs(aspectRatioDifference * height) > 1)
                    {
                        Errors.Add(new ValidationError
                        {
                            PropertyName = propertyName,
                            RelatedProperties = !string.IsNullOrWhiteSpace(adaptiveImageProperty) ? new[] { adaptiveImageProperty } : null,
                            ErrorMessage = string.Format(GetLocalizedString("/adaptiveimages/validation/proportionsConstraint"), imageDescription, proportionsConstraint.X, proportionsConstraint.Y),
                            Severity = severity
                        });
                    }

                }
                else
                {
                    // Non-cropped images must have the option to be cropped to match
                    // Attempt to crop the image to match the proportions
                    var minWidth = sizeConstraint != null ? sizeConstraint.MinimumWidth : 1;
                    // Without a size constraint both minimums are 1, so for 16:9 the first
                    // candidate spans 1 by 1, because 0.5625 rounds to 1, and it fits any image at
                    // least one pixel in each direction.
                    var minHeight = sizeConstraint != null ? sizeConstraint.MinimumHeight : 1;
                    // The first candidate uses the minimum width and the height that the ratio
                    // implies, rounded half to even. For 16:9 and SizeAttribute(800, 600) it is
                    // 800 by 450, which fails because 450 is below the minimum height of 600.
                    var cropByWidth = new CropSettings
                    {
                        Left = 0,
                        Top = 0,
                        Right = minWidth,
                        Bottom = (int)Math.Round(minWidth / proportionsAspectRatio, 0, MidpointRounding.ToEven)
                    };
                    // A candidate fails if it is larger than the image or smaller than the
                    // minimums. This only tests whether a crop with the required proportions and
                    // minimum size fits inside the image, not the image's own proportions.
                    if (cropByWidth.Width > image.Width || cropByWidth.Height > image.Height || cropByWidth.Width < minWidth || cropByWidth.Height < minHeight)
                    {
                        // The second candidate starts from the minimum height: in the example
                        // above, round(600 x 1.7778) gives 1067 by 600, which fits a 1200x700
                        // image but not a 1000x700 one.
                        var cropByHeight = new CropSettings
                        {
                            Left = 0,
                            Top = 0,
                            Right = (int)Math.Round(minHeight * proportionsAspectRatio, 0, MidpointRounding.ToEven),
                            Bottom = minHeight
                        };
                        // A proportions error is added only when both candidates fail, and it
                        // shows the reduced proportions as X and Y.
                        if (cropByHeight.Width > image.Width || cropByHeight.Height > image.Height || cropByHeight.Width < minWidth || cropByHeight.Height < minHeight)
                        {
                            Errors.Add(new ValidationError
                            {
                                PropertyName = propertyName,
                                RelatedProperties = !string.IsNullOrWhiteSpace(adaptiveImageProperty) ? new[] { adaptiveImageProperty } : null,
                                ErrorMessage = string.Format(GetLocalizedString("/adaptiveimages/validation/proportionsConstraint"), imageDescription, proportionsConstraint.X, proportionsConstraint.Y),
                                Severity = severity
                            });
                        }
                    }
                }
            }
        }
    }
}
