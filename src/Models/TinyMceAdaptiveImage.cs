/*
 * Defines a block content type, hidden from edit mode, that holds one AdaptiveImage and fulfils
 * IAdaptiveImage through that property.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Logging;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;

namespace BrivoTra.Episerver.AdaptiveImages.Models
{
    [ContentType(
        GUID = "d1b285d0-a22d-45e6-bd3d-23eed0d5bd7d",
        AvailableInEditMode = false,
        GroupName = "AdaptiveImages")]
    public class TinyMceAdaptiveImage : BlockData, IAdaptiveImage
    {
        public const string UIHint = "TinyMceAdaptiveImage";

        /// <summary>
        /// Reusing the constant keeps this hint identical to any code matching on
        /// TinyMceAdaptiveImage.UIHint.
        /// </summary>
        [UIHint(TinyMceAdaptiveImage.UIHint)]
        public virtual AdaptiveImage AdaptiveImage { get; set; }
    }
}
