/*
 * Declares the minimum width and height in pixels for a property's image, for one form factor or
 * All; the validator compares the cropped or original size against these values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BrivoTra.Episerver.AdaptiveImages.Core;

namespace BrivoTra.Episerver.AdaptiveImages.Validation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class SizeAttribute : ImageValidationAttribute
        ,ISizeConstraint
    {
        /// <summary>
        /// Constructs an instance of SizeAttribute.
        /// </summary>
        /// <param name="minimumWidth">Minimum width</param>
        /// <param name="minimumHeight">Minimum height</param>
        public SizeAttribute(int minimumWidth = 0, int minimumHeight = 0, FormFactor formFactor = FormFactor.All)
        {
            // Zero is allowed and means no minimum on that side; for example, SizeAttribute(800)
            // requires 800 pixels of width and any height.
            if (minimumWidth < 0 || minimumHeight < 0)
            {
                throw new ArgumentException("Both minimumWidth and minimumHeight must be integer values of zero or higher");
            }
            MinimumWidth = minimumWidth;
            MinimumHeight = minimumHeight;
            FormFactor = formFactor;
        }

        /// <summary>
        /// Minimum width (pixels)
        /// </summary>
        public int MinimumWidth { get; set; }
        /// <summary>
        /// Minimum height (pixels)
        /// </summary>
        public int MinimumHeight { get; set; }

        /// <summary>
        /// Shows the minimums as width x height, for example "800x600".
        /// </summary>
        public override string ToString() => $"{MinimumWidth}x{MinimumHeight}";
    }
}
