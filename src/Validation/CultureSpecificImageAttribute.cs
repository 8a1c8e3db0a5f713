/*
 * Marks an image property as culture specific, separately for its images and its alternate text;
 * both default to true.
 */
using System;

namespace BrivoTra.Episerver.AdaptiveImages.Validation
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class CultureSpecificImageAttribute : Attribute
    {
        public bool Images { get; set; } = true;

        public bool AlternateText { get; set; } = true;
    }
}
