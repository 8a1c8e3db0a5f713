/*
 * Base for the image constraint attributes, holding the targeted form factor; IsValid always
 * returns true, so standard data-annotation validation never rejects a value.
 */
using System.ComponentModel.DataAnnotations;
using BrivoTra.Episerver.AdaptiveImages.Core;

namespace BrivoTra.Episerver.AdaptiveImages.Validation
{
    public abstract class ImageValidationAttribute : ValidationAttribute
    {
        public FormFactor FormFactor { get; set; }

        public override bool IsValid(object value)
        {
            return true;
        }
    }
}
