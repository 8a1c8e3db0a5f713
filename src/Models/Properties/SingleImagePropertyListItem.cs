/*
 * List item holding one SingleImage, which is written to and read from JSON through
 * SingleImageConverter.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using BrivoTra.Episerver.AdaptiveImages.Shell.Json;

namespace BrivoTra.Episerver.AdaptiveImages.Models.Properties
{
    public class SingleImagePropertyListItem : IImagePropertyListItem
    {
        [Display(Order = 100)]
        [JsonProperty]
        [JsonConverter(typeof(SingleImageConverter))]
        public virtual SingleImage Image { get; set; }
    }
}
