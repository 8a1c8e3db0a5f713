/*
 * Converts AdaptiveImage values to and from JSON for Json.NET. Reading loads the whole object,
 * takes each of the Large, Medium and Small variants under either a PascalCase or a lower-case
 * key, and hands each present one to SingleImageConverter.Parse. Writing emits all three variants,
 * each with ten fixed fields read by reflection, so the output shape is the same whether or not a
 * variant is set. Every key written goes through FormatPropertyName.
 */
using BrivoTra.Episerver.AdaptiveImages.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace BrivoTra.Episerver.AdaptiveImages.Shell.Json
{
    public class AdaptiveImageConverter : JsonConverter
    {

        public override bool CanConvert(Type objectType)
        {
            return typeof(AdaptiveImages.Models.AdaptiveImage).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Dynamic member access on the loaded JObject yields null for an absent key, which
            // lets the ?? fallbacks below try the lower-case spelling.
            dynamic token = JObject.Load(reader);

            if (token == null)
            {
                return null;
            }

            // Create a new instance of your model

            var large = token.Large ?? token.large;
            var medium = token.Medium ?? token.medium;
            var small = token.Small ?? token.small;

      
            // A missing variant is left null.
            return new AdaptiveImages.Models.AdaptiveImage
            {
                Large = large != null ? SingleImageConverter.Parse(large) : null,
                Medium = medium != null ? SingleImageConverter.Parse(medium) : null,
                Small = small != null ? SingleImageConverter.Parse(small) : null,
            };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var adaptiveImage = value as AdaptiveImages.Models.AdaptiveImage;

            var imageSizes = new[] { "Large", "Medium", "Small" };
            var properties = new[] { "AlternateText", "Bottom", "Filename", "Height", "Id", "Left", "Provider", "Right", "Top", "Width" };

            writer.WriteStartObject();

            foreach (var imageSize in imageSizes)
            {
                writer.WritePropertyName(FormatPropertyName(imageSize));
                writer.WriteStartObject();
                // A null variant is written with null fields.
                var singleImage = adaptiveImage.GetType().GetProperty(imageSize).GetValue(adaptiveImage) as AdaptiveImages.Models.SingleImage;
                foreach (var property in properties)
                {
                    writer.WritePropertyName(FormatPropertyName(property));
                    // Each name in the array must match a public SingleImage property exactly,
                    // because it is looked up by reflection.
                    var propertyValue = singleImage?.GetType().GetProperty(property).GetValue(singleImage);
                    // Going through the passed serializer applies its settings and converters to
                    // each field value.
                    serializer.Serialize(writer, propertyValue);
                }
                writer.WriteEndObject();
            }

            writer.WriteEndObject();

        }

        /// <summary>
        /// Subclasses can override this to rename every key WriteJson writes, but it does not
        /// change the keys ReadJson accepts.
        /// </summary>
        public virtual string FormatPropertyName(string propertyName)
        {
            return StringUtil.ToCamelCase(propertyName);
        }

    }
}
