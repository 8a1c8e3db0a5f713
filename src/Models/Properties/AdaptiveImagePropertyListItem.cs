/*
 * List item holding one AdaptiveImage, which is written to and read from JSON through
 * AdaptiveImageConverter.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using BrivoTra.Episerver.AdaptiveImages.Shell.Json;

namespace BrivoTra.Episerver.AdaptiveImages.Models.Properties
{
    public class AdaptiveImagePropertyListItem : IImagePropertyListItem
    {
        [Display(Order = 100)]
        [JsonProperty]
        [JsonConverter(typeof(AdaptiveImageConverter))]
        public virtual AdaptiveImage Image { get; set; }
    }
}
