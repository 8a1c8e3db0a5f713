/*
 * Defines a block type, hidden from edit mode, that wraps one AdaptiveImage property rendered with
 * the "TinyMceAdaptiveImage" UI hint.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;
using BrivoTra.Episerver.AdaptiveImages.Models;
using System.ComponentModel.DataAnnotations;

namespace BrivoTra.Episerver.AdaptiveImages.TinyMce
{
    // Explicit block type for the "TinyMceAdaptiveImage" widget description
    [ContentType(GUID = "084d5e4f-4885-45bf-93de-9c0ea56116a9", AvailableInEditMode = false, GroupName = "AdaptiveImages")]
    public class TinyMceAdaptiveImage : BlockData, ITinyMceAdaptiveImage
    {
        public const string UIHint = "TinyMceAdaptiveImage";

        /// <summary>
        /// The UIHint selects the editor and display templates registered under that name for this
        /// property.
        /// </summary>
        [UIHint(UIHint)]
        public virtual AdaptiveImage AdaptiveImage { get; set; }
    }
}
