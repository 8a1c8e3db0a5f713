/*
 * Newtonsoft.Json contract resolvers that rename serialized properties, one to title case and one
 * to lower case.
 */
using Newtonsoft.Json.Serialization;
using System.Globalization;

namespace BrivoTra.Episerver.AdaptiveImages.Shell.Json
{
    public class TitleCaseContractResolver : DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName)
        {
            // ToTitleCase lowercases everything after the first letter, so "AlternateText" becomes
            // "Alternatetext"; a name in all capitals stays unchanged.
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(propertyName);
        }
    }

    public class LowerCaseContractResolver : DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName)
        {
            return propertyName.ToLower();
        }
    }
}
