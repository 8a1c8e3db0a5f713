using EPiServer.ServiceLocation;
using System;
using BrivoTra.Episerver.AdaptiveImages.Models;

namespace BrivoTra.Episerver.AdaptiveImages.Configuration
{

    /// <summary>
    /// Static class representing Add-on settings.
    /// </summary>
    public static class AddonSettings
    {
        /// <summary>
        /// Backward compatibility to 1.2-. to be obsolete in 2.0.
        /// </summary>
        [Obsolete("Please use BlockContentTypeId property of AddonTinyMceSettings class instead. This property will be removed in an upcoming version.")]
        public static int? TinyMceAdaptiveImageBlockContentTypeId;

        /// <summary>
        /// The fallback width if AdaptiveImageBlock isn't able to determine the MaximumWidth from AdaptiveImageProperty.
        /// </summary>
        public static int MaximumWidth = 1920;

        /// <summary>
        /// The width that cropping a large image will converge to if breakpoint is set to value greater than zero.
        /// </summary>
        public static int LargeBreakpoint = 980;

        /// <summary>
        /// The width that cropping a medium image will converge to if breakpoint is set to value greater than zero.
        /// </summary>
        public static int MediumBreakpoint = 768;

        /// <summary>
        /// The default desired width of large sized images.
        /// </summary>
        public static int LargeWidth = MaximumWidth;

        /// <summary>
        /// The default desired width of medium sized images.
        /// </summary>
        public static int MediumWidth = LargeBreakpoint - 1;

        /// <summary>
        /// The default desired width of small sized images.
        /// </summary>
        public static int SmallWidth = MediumBreakpoint - 1;

        /// <summary>
        /// In the unlikely event that the media component erroneously gets registered for the backend, set this flag to true to overrule the registration.
        /// </summary>
        public static bool HideMediaComponent = false;

        /// <summary>
        /// Max search result size. This does not apply if you use any custom image provider.
        /// </summary>
        public static int MaxSearchResultSize = 50;

        /// <summary>
        /// The default image provider.
        /// </summary>
        public static string DefaultProviderName = "";

        /// <summary>
        /// The Episerver image provider name.
        /// </summary>
        public static string EpiserverImageProviderName = "episerver";

        /// <summary>
        /// Max file size on all images handled by the DAM editor. This affects both image and crop dialog.
        /// values under zero gets set to 1. A zero value means no limit.
        /// </summary>
        public static int MaxImageFilesize = 0;

        /// <summary>
        /// This is max size of the crop dialog image. (Not the preview or the uploaded image. if you want to constrain the upload image size use SizeConstraintAttribute). 
        /// </summary>
        public static int MaxCropDialogImageWidth = 0;

        /// <summary>
        /// Kept for api-backward compatibility.
        /// This will only apply to the Episerver image provider. If set to true the Episerver image provider will not allow
        /// any new images that does not satisfy the SizeConstraint
        /// </summary>
        public static bool LaxValidationOfPublishedImages { get; set; } = false;

        /// <summary>
        /// Flag used to determine if Adaptive Images should render according the the width and height as specified in SizeConstraint.
        /// </summary>
        public static bool RenderAccordingToSizeConstraintByDefault = true;

        /// <summary>
        /// The secret key that image request hashes (the stamp of an image url) are made with. A new one is made at each start,
        /// so give every server of a site the same value.
        /// </summary>
        public static string ImageRequestHashKey = Guid.NewGuid().ToString("N");

    }

}
