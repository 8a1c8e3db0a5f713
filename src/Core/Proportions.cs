/*
 * Reduces a width and height to their smallest whole-number ratio and exposes its decimal value;
 * ProportionsAttribute reduces its values through the same Normalize.
 */
using System;
using System.Diagnostics;

namespace BrivoTra.Episerver.AdaptiveImages.Core
{
    [DebuggerDisplay("{X}:{Y}")]
    public class Proportions : IProportions
    {
        /// <summary>
        /// Lets Normalize set X and Y directly through an initializer without normalizing again.
        /// </summary>
        private Proportions() { }

        //Normalize
        public Proportions(int width, int height)
        {
            var normalized = Normalize(width, height);
            X = normalized.X;
            Y = normalized.Y;
        }

        public int X { get; private set; }
        public int Y { get; private set; }

        public double Ratio => Y > 0 ? (double)X / Y : 0;

        public static Proportions Normalize(int width, int height)
        {
            var w = width;
            var h = height;

            // Euclid's algorithm by repeated remainder: 1920x1080 ends with w=120 and h=0, so n is
            // 120 and the result is 16:9.
            while (w > 0 && h > 0)
            {
                if (w > h)
                {
                    w %= h;
                }
                else
                {
                    h %= w;
                }
            }

            var n = w == 0 ? h : w;

            // With non-negative input, n is zero only for 0x0, which becomes 1:1; a single zero
            // side such as 0x5 skips the loop and yields 0:1.
            if (n == 0)
            {
                if (width == height)
                {
                    return new Proportions { X = 1, Y = 1 };
                }
                throw new ArgumentException($"Cannot calculate proportions for size {width}x{height}");
            }

            return new Proportions { X = width / n, Y = height / n };
        }
    }
}
