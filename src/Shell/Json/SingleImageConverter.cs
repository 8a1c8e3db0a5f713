/*
 * Converts SingleImage values to and from JSON objects with Json.NET. Reading loads the token into
 * a JObject, and Parse looks up each field under several casings, taking the first one present.
 * Writing emits a fixed list of ten properties read by reflection, with each name passed through
 * the overridable FormatPropertyName.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using BrivoTra.Episerver.AdaptiveImages.Helpers;
using BrivoTra.Episerver.AdaptiveImages.Models;

namespace BrivoTra.Episerver.AdaptiveImages.Shell.Json
{
    public class SingleImageConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(SingleImage).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Each lookup takes the first key present among the listed spellings. Missing text fields
        /// stay null, and a missing Width or Height becomes 0.
        /// </summary>
        internal static SingleImage Parse(dynamic obj)
        {
            var alternateText = (obj.AlternateText ?? obj.alternateText ?? obj.alternatetext)?.Value as string;
            // Edges are read through the JSON token's own conversion, so whole numbers (0 or 1) are kept too.
            var bottom = (double?)(obj.Bottom ?? obj.bottom);
            var filename = (obj.Filename ?? obj.filename)?.Value as string;
            // A missing Height falls back to 0; a present whole number such as 480 is cast to the
            // int 480.
            var height = (int)((obj.Height ?? obj.height)?.Value ?? 0);
            var id = (obj.Id ?? obj.id)?.Value as string;
            var left = (double?)(obj.Left ?? obj.left);
            var provider = (obj.Provider ?? obj.provider)?.Value as string;
            var right = (double?)(obj.Right ?? obj.right);
            var top = (double?)(obj.Top ?? obj.top);
            var width = (int)((obj.Width ?? obj.width)?.Value ?? 0);

            return new SingleImage()
            {
                AlternateText = alternateText,
                Bottom = bottom,
                Filename = filename,
                Height = height,
                Id = id,
                Left = left,
                Provider = provider,
                Right = right,
                Top = top,
                Width = width
            };
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JObject.Load expects an object start, so a JSON null token is answered with null
            // before loading.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            dynamic token = JObject.Load(reader);

            if (token == null)
            {
                return null;
            }

            return Parse(token);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The loop reads every value from singleImage, so value is expected to be a
            // SingleImage.
            var singleImage = value as SingleImage;
            // nameof ties each entry to a SingleImage property, so the output holds exactly these
            // ten keys in this order, whatever other members a subtype has.
            var properties = new[]
            {
                nameof(singleImage.AlternateText),
                nameof(singleImage.Bottom),
                nameof(singleImage.Filename),
                nameof(singleImage.Height),
                nameof(singleImage.Id),
                nameof(singleImage.Left),
                nameof(singleImage.Provider),
                nameof(singleImage.Right),
                nameof(singleImage.Top),
                nameof(singleImage.Width),
            };

            writer.WriteStartObject();
            foreach(var propertyName in properties)
            {
                writer.WritePropertyName(FormatPropertyName(propertyName));
                var propertyValue = singleImage.GetType().GetProperty(propertyName).GetValue(singleImage);
                // Values go through the serializer, so unset edges are written as JSON null and
                // the serializer's settings apply.
                serializer.Serialize(writer, propertyValue);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Parse accepts both the declared name and its lower-first-letter form for every field, so
        /// overriding this to keep declared names still reads back.
        /// </summary>
        public virtual string FormatPropertyName(string propertyName)
        {
            return StringUtil.ToCamelCase(propertyName);
        }
    }
}
