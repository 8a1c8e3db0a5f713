using System;

namespace BrivoTra.Episerver.AdaptiveImages.Helpers
{
    /// <summary>
    /// Helper extensions for working with double values
    /// </summary>
    internal static class NumberExtensions
    {
        /// <summary>
		/// Double value equality comparison with optional tolerance
		/// </summary>
        public static bool Equals(this double value, double comparedValue, double tolerance = default(double))
        {
            // With the default tolerance of zero this is exact equality. For example, 0.1 + 0.2
            // compared with 0.3 is false.
            return Math.Abs(value - comparedValue) <= tolerance;
        }
    }
}
