/*
 * Fills the CMS editor metadata of an AdaptiveImage property with settings that a client-side
 * editor widget reads from CustomEditorSettings. ModifyMetadata sets the widget class and then
 * runs four steps in order: proportions, minimum sizes, display names and localization. After that
 * it calls the base implementation. The proportion and size steps read attributes that can target
 * several form factors (small, medium, large) and throw NotSupportedException when two attributes
 * set the same form factor. The localization step only acts on a non-master language version: it
 * passes the master version's image as JSON and makes the whole property, or parts of it,
 * read-only.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Cms.Shell.UI.ObjectEditing;
using EPiServer.Framework.Localization;
using EPiServer.Globalization;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using BrivoTra.Episerver.AdaptiveImages;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Validation;
using BrivoTra.Episerver.AdaptiveImages.Shell;

namespace BrivoTra.Episerver.GoogleMapsEditor.Shell
{
	/// <summary>
	/// Registered for every AdaptiveImage property, with PlaceLast so this descriptor is placed
	/// after other descriptors for the type.
	/// </summary>
	[EditorDescriptorRegistration(TargetType = typeof(AdaptiveImage), EditorDescriptorBehavior = EditorDescriptorBehavior.PlaceLast)]
	public class AdaptiveImageEditorDescriptor : EditorDescriptor
	{
		/// <summary>
		/// Used only to load the master-language version of the containing content during
		/// localization.
		/// </summary>
		private readonly IContentLoader _contentLoader;

		public AdaptiveImageEditorDescriptor(IContentLoader contentLoader)
		{
			_contentLoader = contentLoader;
		}

		public override void ModifyMetadata(ExtendedMetadata metadata, System.Collections.Generic.IEnumerable<System.Attribute> attributes)
		{
			// Module path of the client widget; the keys added below are the settings this widget
			// receives.
			ClientEditingClass = "adaptiveimages/widget/editors/adaptiveimage/AdaptiveImageEditor";

			SetProportionSettings(metadata);
			SetImageSizeSettings(metadata);
			SetDisplayNames(metadata);
			// A cast that fails yields null, which ConfigureForLocalization rejects with
			// NotSupportedException.
			ConfigureForLocalization(metadata as ContentDataMetadata, attributes);

			// Runs last, after all custom settings are in place, so the descriptor's
			// ClientEditingClass is applied to the metadata.
			base.ModifyMetadata(metadata, attributes);
		}

		private void ConfigureForLocalization(ContentDataMetadata metadata, System.Collections.Generic.IEnumerable<System.Attribute> attributes)
		{
			if (metadata == null)
			{
				throw new System.NotSupportedException("Expected ContentDataMetadata");
			}

			var cultureSpecificImageAttribute = attributes.OfType<CultureSpecificImageAttribute>().FirstOrDefault();

			// Falls back to the invariant culture when the model holding the property is not
			// ILocalizable.
			var masterCulture = CultureInfo.InvariantCulture;
			var containingContent = metadata.Parent.Model as ILocalizable;

			if (containingContent != null)
			{
				masterCulture = containingContent.MasterLanguage;
			}

			// Without localizable content this is the preferred editing culture, but the check
			// below returns early in that case anyway.
			var currentCulture = containingContent?.Language ?? ContentLanguage.PreferredCulture;

			// Content that is not localizable, or the master language itself, is edited normally
			// and gets no extra settings; e.g. master "en" and editing "sv" continues past this
			// point.
			if (containingContent == null || masterCulture.Name == currentCulture.Name)
			{
				return;
			}

			// Drops the version from the reference, so the load asks for the content in the master
			// culture rather than the exact version being edited.
			var masterLanguageVersion = _contentLoader.Get<IContent>(((IContent)containingContent).ContentLink.ToReferenceWithoutVersion(), masterCulture);

			var masterLanguageImage = masterLanguageVersion.Property[metadata.PropertyName].Value as AdaptiveImage;

			metadata.CustomEditorSettings.Add("master_language_value", masterLanguageImage.ToJson());

			// With no CultureSpecificImageAttribute, or one where both flags are false, the whole
			// property is locked in non-master languages.
			if (cultureSpecificImageAttribute == null || !(cultureSpecificImageAttribute.AlternateText || cultureSpecificImageAttribute.Images))
			{
				metadata.IsReadOnly = true;
				return;
			}

			// At least one flag is true here, so at most one of the two read-only settings below
			// is added; e.g. AlternateText true and Images false sets only readonly_images.
			if (!cultureSpecificImageAttribute.Images)
			{
				metadata.CustomEditorSettings.Add("readonly_images", "true");
			}

			if (!cultureSpecificImageAttribute.AlternateText)
			{
				metadata.CustomEditorSettings.Add("readonly_alternateText", "true");
			}
		}

		private void SetDisplayNames(ExtendedMetadata metadata)
		{
			// The attribute is optional; when it is absent, each size uses its fallback
			// localization key.
			var displayNamesAttribute = metadata.Attributes.OfType<DisplayNamesAttribute>().FirstOrDefault();

			var localizationService = LocalizationService.Current;

			// A blank value falls back to the default key. A value starting with "/" is treated as
			// a localization key, and Echo returns the key itself when no translation exists. Any
			// other value is used as literal text.
			string GetDisplayName(string displayNameValue, string fallback)
			{
				if (string.IsNullOrWhiteSpace(displayNameValue))
				{
					displayNameValue = fallback;
				}

				if (displayNameValue.StartsWith("/"))
				{
					return localizationService.GetString(displayNameValue, FallbackBehaviors.Echo);
				}

				return displayNameValue;
			}

			metadata.CustomEditorSettings.Add("display_name_large", GetDisplayName(displayNamesAttribute?.Large, "/ContentTypes/AdaptiveImage/properties/Large/caption"));
			metadata.CustomEditorSettings.Add("display_name_medium", GetDisplayName(displayNamesAttribute?.Medium, "/ContentTypes/AdaptiveImage/properties/Medium/caption"));
			metadata.CustomEditorSettings.Add("display_name_small", GetDisplayName(displayNamesAttribute?.Small, "/ContentTypes/AdaptiveImage/properties/Small/caption"));
		}

		private void SetImageSizeSettings(ExtendedMetadata metadata)
		{
			// FormFactor is a flag set, so one attribute marked Small|Medium writes both small and
			// medium keys. A second attribute that also covers Small then throws on the existing
			// key.
			foreach (var sizeAttribute in metadata.Attributes.OfType<SizeAttribute>())
			{
				if (sizeAttribute.FormFactor.HasFlag(FormFactor.Small))
				{
					if (metadata.CustomEditorSettings.ContainsKey("minimum_width_small"))
					{
						throw new System.NotSupportedException("More than one attribute specifies minimum image width for the 'small' form factor");
					}

					metadata.CustomEditorSettings.Add("minimum_width_small", sizeAttribute.MinimumWidth);

					if (metadata.CustomEditorSettings.ContainsKey("minimum_height_small"))
					{
						throw new System.NotSupportedException("More than one attribute specifies minimum image height for the 'small' form factor");
					}

					metadata.CustomEditorSettings.Add("minimum_height_small", sizeAttribute.MinimumHeight);
				}

				if (sizeAttribute.FormFactor.HasFlag(FormFactor.Medium))
				{
					if (metadata.CustomEditorSettings.ContainsKey("minimum_width_medium"))
					{
						throw new System.NotSupportedException("More than one attribute specifies minimum image width for the 'medium' form factor");
					}

					metadata.CustomEditorSettings.Add("minimum_width_medium", sizeAttribute.MinimumWidth);

					if (metadata.CustomEditorSettings.ContainsKey("minimum_height_medium"))
					{
						throw new System.NotSupportedException("More than one attribute specifies minimum image height for the 'medium' form factor");
					}

					metadata.CustomEditorSettings.Add("minimum_height_medium", sizeAttribute.MinimumHeight);
				}

				if (sizeAttribute.FormFactor.HasFlag(FormFactor.Large))
				{
					if (metadata.CustomEditorSettings.ContainsKey("minimum_width_large"))
					{
						throw new System.NotSupportedException("More than one attribute specifies minimum image width for the 'large' form factor");
					}

					metadata.CustomEditorSettings.Add("minimum_width_large", sizeAttribute.MinimumWidth);

					if (metadata.CustomEditorSettings.ContainsKey("minimum_height_large"))
					{
						throw new System.NotSupportedException("More than one attribute specifies minimum image height for the 'large' form factor");
					}

					metadata.CustomEditorSettings.Add("minimum_height_large", sizeAttribute.MinimumHeight);
				}
			}
		}

		private static void SetProportionSettings(ExtendedMetadata metadata)
		{
			// Works like the size settings. X and Y are always added as a pair, so a form factor
			// set by a second attribute is caught by either key and throws.
			foreach (var proportionsAttribute in metadata.Attributes.OfType<ProportionsAttribute>())
			{
				if (proportionsAttribute.FormFactor.HasFlag(FormFactor.Small))
				{
					if (metadata.CustomEditorSettings.ContainsKey("proportions_small_x") || metadata.CustomEditorSettings.ContainsKey("proportions_small_y"))
					{
						throw new System.NotSupportedException("More than one attribute specifies proportions for the 'small' form factor");
					}

					metadata.CustomEditorSettings.Add("proportions_small_x", proportionsAttribute.X);
					metadata.CustomEditorSettings.Add("proportions_small_y", proportionsAttribute.Y);
				}

				if (proportionsAttribute.FormFactor.HasFlag(FormFactor.Medium))
				{
					if (metadata.CustomEditorSettings.ContainsKey("proportions_medium_x") || metadata.CustomEditorSettings.ContainsKey("proportions_medium_y"))
					{
						throw new System.NotSupportedException("More than one attribute specifies proportions for the 'medium' form factor");
					}

					metadata.CustomEditorSettings.Add("proportions_medium_x", proportionsAttribute.X);
					metadata.CustomEditorSettings.Add("proportions_medium_y", proportionsAttribute.Y);
				}

				if (proportionsAttribute.FormFactor.HasFlag(FormFactor.Large))
				{
					if (metadata.CustomEditorSettings.ContainsKey("proportions_large_x") || metadata.CustomEditorSettings.ContainsKey("proportions_large_y"))
					{
						throw new System.NotSupportedException("More than one attribute specifies proportions for the 'large' form factor");
					}

					metadata.CustomEditorSettings.Add("proportions_large_x", proportionsAttribute.X);
					metadata.CustomEditorSettings.Add("proportions_large_y", proportionsAttribute.Y);
				}
			}
		}
	}
}
