namespace BrivoTra.Episerver.AdaptiveImages.Core
{

    /// <summary>
    /// Representation of a dimension.
    /// </summary>
    public interface IDimensions
    {
        /// <summary>
        /// Get/ set the width.
        /// </summary>
        int Width { get; set; }
        /// <summary>
        /// Get/ set the height.
        /// </summary>
        int Height { get; set; }
    }

    /// <summary>
    /// Representation of proportions.
    /// </summary>
    public interface IProportions
    {
        /// <summary>
        /// Get the X part of the proportions ratio.
        /// </summary>
        int X { get; }
        /// <summary>
        /// Get the Y part of the proportions ratio.
        /// </summary>
        int Y { get; }
        /// <summary>
        /// Get calculated ratio on X/ Y. if X or Y is zero, the ratio returned is zero.
        /// </summary>
        double Ratio { get; }
    }
}
