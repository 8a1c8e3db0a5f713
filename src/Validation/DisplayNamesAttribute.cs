using System;

namespace BrivoTra.Episerver.AdaptiveImages.Validation
{
    /// <summary>
    /// Captions of an adaptive image's form factors in the editor; a value starting with "/" is a
    /// localization key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DisplayNamesAttribute : Attribute
    {
        public string Large { get; set; }

        public string Medium { get; set; }

        public string Small { get; set; }
    }
}
