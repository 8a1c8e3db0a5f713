/*
 * Declares the proportions that a property's image must match, stored reduced to lowest terms with
 * a decimal ratio. AllowMultiple lets one property carry several of these attributes, each marked
 * with a form factor that defaults to All.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BrivoTra.Episerver.AdaptiveImages.Core;

namespace BrivoTra.Episerver.AdaptiveImages.Validation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class ProportionsAttribute : ImageValidationAttribute
        ,IProportions
    {
        /// <summary>
        /// Constructs an instance of ProportionsAttribute.
        /// </summary>
        /// <param name="relativeWidth">Relative width</param>
        /// <param name="relativeHeight">Relative height</param>
        public ProportionsAttribute(int relativeWidth, int relativeHeight, FormFactor formFactor = FormFactor.All)
        {
            // Rejecting zero and negative values keeps Y at 1 or more, so Ratio and the
            // validator's X / Y never divide by zero.
            if (relativeWidth < 1 || relativeHeight < 1)
            {
                throw new ArgumentException("Both relativeWidth and relativeHeight must be positive integers");
            }

            FormFactor = formFactor;

            // For example, (1920, 1080) is stored as 16:9, which ToString shows as "16x9".
            var normalized = Proportions.Normalize(relativeWidth, relativeHeight);
            X = normalized.X;
            Y = normalized.Y;
        }

        /// <summary>
        /// Proportion X
        /// </summary>
        public int X { get; }
        /// <summary>
        /// Proportion Y
        /// </summary>
        public int Y { get; }

        public double Ratio => Y > 0 ? (double)X / Y : 0;

        public override string ToString() => $"{X}x{Y}";
    }
}
