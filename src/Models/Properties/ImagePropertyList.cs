/*
 * Base for property lists of image items, where each stored item string is parsed as JSON into T
 * with Newtonsoft.
 */
using EPiServer.Core;
using Newtonsoft.Json;

namespace BrivoTra.Episerver.AdaptiveImages.Models.Properties
{
    public abstract class ImagePropertyList<T> : PropertyList<T>
    {
        protected override T ParseItem(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }
    }
}
