using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Logging;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;

namespace BrivoTra.Episerver.AdaptiveImages.Models
{
    /// <summary>
    /// Hidden from edit mode so it is only created through rich-text content; the fixed GUID keeps
    /// stored blocks bound to this type.
    /// </summary>
    [ContentType(
        GUID = "084d5e4f-4885-45bf-93de-9c0ea56116a9",
        AvailableInEditMode = false,
        GroupName = "AdaptiveImages")]
    public class TinyMceAdaptiveImage : BlockData, IAdaptiveImage
    {
        public const string UIHint = "TinyMceAdaptiveImage";

        /// <summary>
        /// Property editor is chosen by this hint, matching the UIHint constant.
        /// </summary>
        [UIHint(TinyMceAdaptiveImage.UIHint)]
        public virtual AdaptiveImage AdaptiveImage { get; set; }
    }
}
