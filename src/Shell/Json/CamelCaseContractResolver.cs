/*
 * Json.NET contract resolver that names each serialized member by passing it through
 * StringUtil.ToCamelCase.
 */
using BrivoTra.Episerver.AdaptiveImages.Helpers;
using Newtonsoft.Json.Serialization;

namespace BrivoTra.Episerver.AdaptiveImages.Shell.Json
{
    public class CamelCaseContractResolver : DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName)
        {
            return StringUtil.ToCamelCase(propertyName);
        }
    }
}
