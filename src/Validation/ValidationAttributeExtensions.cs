using System.Linq;
using System.Reflection;
using BrivoTra.Episerver.AdaptiveImages.Core;
using EPiServer.Core;

namespace BrivoTra.Episerver.AdaptiveImages.Validation
{
    public static class ValidationAttributeExtensions
    {
        /// <summary>
        /// The first T attribute of the property whose form factors cover the given one, or null.
        /// </summary>
        public static T GetValidationAttribute<T>(this PropertyInfo property, FormFactor formFactor = FormFactor.All) where T : ImageValidationAttribute
        {
            return property?.GetCustomAttributes<T>(true).FirstOrDefault(a => a.FormFactor.HasFlag(formFactor));
        }

        /// <summary>
        /// The T attribute of the named property of an object whose form factors cover the given one, or null.
        /// </summary>
        public static T GetValidationAttribute<T>(this object owner, string propertyName, FormFactor formFactor = FormFactor.All) where T : ImageValidationAttribute
        {
            return owner?.GetType().GetProperty(propertyName).GetValidationAttribute<T>(formFactor);
        }

        public static ProportionsAttribute GetProportionsConstraint(this IContent content, string propertyName, FormFactor formFactor)
        {
            return content.GetValidationAttribute<ProportionsAttribute>(propertyName, formFactor);
        }

        public static SizeAttribute GetSizeConstraint(this IContent content, string propertyName, FormFactor formFactor)
        {
            return content.GetValidationAttribute<SizeAttribute>(propertyName, formFactor);
        }
    }
}
