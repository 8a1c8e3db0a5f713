/*
 * Collects the ProportionsAttribute and SizeAttribute that apply to each of Large, Medium and
 * Small on an image property into an ImageConstraints, one entry per form factor, with null where
 * no attribute matches. The IContent overload finds the property by name on the content's runtime
 * type.
 */
using System.Reflection;
using BrivoTra.Episerver.AdaptiveImages.Validation;
using EPiServer.Core;

namespace BrivoTra.Episerver.AdaptiveImages.Core
{
    public static class ImageConstraintExtensions
    {
        /// <summary>
        /// The proportions and size constraints of an image property, one entry per form factor.
        /// </summary>
        public static ImageConstraints GetImageConstraints(this PropertyInfo property)
        {
            var constraints = new ImageConstraints();

            foreach (var formFactor in new[] { FormFactor.Large, FormFactor.Medium, FormFactor.Small })
            {
                constraints.Add(new FormFactorConstraint(
                    formFactor,
                    property.GetValidationAttribute<ProportionsAttribute>(formFactor),
                    property.GetValidationAttribute<SizeAttribute>(formFactor)));
            }

            return constraints;
        }

        public static ImageConstraints GetImageConstraints(this IContent content, string propertyName)
        {
            // For a name the type lacks, GetProperty gives null, and GetValidationAttribute
            // returns null for a null property, so the result holds three entries with no
            // attributes.
            return content.GetType().GetProperty(propertyName).GetImageConstraints();
        }
    }
}
