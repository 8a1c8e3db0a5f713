using EPiServer.Framework.Localization;
using EPiServer.Shell.Services.Rest;
using System;
using System.Linq;
using System.Web.Mvc;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using BrivoTra.Episerver.AdaptiveImages.Licensing;
using BrivoTra.Episerver.AdaptiveImages.Providers;

namespace BrivoTra.Episerver.AdaptiveImages.Controllers
{
    /// <summary>
    /// REST store that returns a snippet of configuration on the server-side
    /// </summary>
    [RestStore("settings")]
    public class SettingsStore : RestControllerBase
    {
        [HttpGet]
        public ActionResult Get()
        {
            // TS-2182: use image providers that should be included in media widget only
            var providers = ImageProviderFactory.Instance.List().Where(provider => provider.ShouldBeIncludedInMediaWidget());
            // Captured once and used inside the lazy Select, which runs when the JsonResult is
            // serialized.
            var localizationService = LocalizationService.Current;

            // TS-3232: determine license status and add it to the response
            string licenseStatus = "";
            // Any failure while validating leaves licenseStatus as an empty string, which differs
            // from the null sent for "none".
            try
            {
                // The enum name lowercased, for example a value named Valid becomes "valid"; the
                // client compares these strings.
                licenseStatus = LicenseUtil.ValidateLicense().ToString().ToLower();
                if (licenseStatus == "none")
                {
                    licenseStatus = null;
                }
            }
            catch
            {
                //swallow it quietly
            }

            // JsonResult is returned directly instead of Rest, and AllowGet is required because
            // MVC refuses JSON on GET by default.
            return new JsonResult
            {
                Data = new
                {
                    LicenseStatus = licenseStatus,
                    Providers = providers
                        .Select(provider => new
                        {
                            provider.Name,
                            DisplayName = localizationService.GetString("/adaptiveimages/providers/" + provider.Name + "/displayName", provider.DisplayName),
                            MetaDataProperties = (
                                from metaDataProperty in (ImageProviderMetaDataProperty[])Enum.GetValues(typeof(ImageProviderMetaDataProperty))
                                where provider.MetadataProperties.HasFlag(metaDataProperty)
                                select metaDataProperty.ToString().ToLower()
                                ).ToList(),
                            Options = provider.Options.Select(SerializeProviderOption)
                        }),
                    ContinuousScaling = new
                    {
                        AddonSettings.MaximumWidth,
                        Breakpoints = new
                        {
                            AddonSettings.LargeBreakpoint,
                            AddonSettings.MediumBreakpoint
                        }
                    },
                    Upload = new
                    {
                        AddonSettings.MaxImageFilesize
                    },
                    AddonSettings.EpiserverImageProviderName,
                    Cropping = new
                    {
                        AddonSettings.MaxCropDialogImageWidth
                    },
                    TinyMce = new
                    {
                        PluginName = AddonTinyMceSettings.PluginName,
                        BlockContentTypeId = AddonTinyMceSettings.BlockContentTypeId ?? AddonSettings.TinyMceAdaptiveImageBlockContentTypeId,
                        ConversionBehavior = AddonTinyMceSettings.ImageConversionBehavior.ToString()
                    }
                },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        /// <summary>
        /// Serializes the provider option to an anonymous type, loading it recursively with all children
        /// </summary>
        /// <param name="option">The option.</param>
        /// <returns></returns>
        private object SerializeProviderOption(IImageProviderOption option)
        {
            // Capabilities become a list of lowercase flag names, for example Search | Browse
            // gives ["search", "browse"]; an enum member valued zero always matches HasFlag and is
            // always listed.
            // Children recurse lazily at serialization time; a null Children list is sent as null,
            // not an empty array.
            return new
            {
                option.Id,
                option.DisplayName,
                Capabilities = (
                    from capability in (ImageProviderOptionCapability[])Enum.GetValues(typeof(ImageProviderOptionCapability))
                    where option.Capabilities.HasFlag(capability)
                    select capability.ToString().ToLower()
                    ).ToList(),
                Children = option.Children == null ? null : option.Children.Select(SerializeProviderOption),
                option.SearchResultPageSize
            };
        }
    }
}
