/*
 * Extension methods that lowercase a string's first character or title-case its words under
 * invariant culture rules.
 */
using System.Globalization;

namespace BrivoTra.Episerver.AdaptiveImages.Helpers
{
    public static class StringUtil
    {
        /// <summary>
        /// "MainImage" becomes "mainImage"; an empty string throws IndexOutOfRangeException at
        /// str[0].
        /// </summary>
        public static string ToCamelCase(this string str)
        {
            return char.ToLowerInvariant(str[0]) + str.Substring(1);
        }
        public static string ToTitleCase(this string str)
        {
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(str);
        }
    }
}
