namespace BrivoTra.Episerver.AdaptiveImages.Core
{
    /// <summary>
    /// All form factors that are planned to be supported by the addon.
    /// </summary>
    public enum FormFactor: int
    {
        /// <summary>
        /// The large form factor.
        /// </summary>
        Large = 1,
        /// <summary>
        /// The medium form factor.
        /// </summary>
        Medium = 2,
        /// <summary>
        /// The small form factor.
        /// </summary>
        Small = 4,
        /// <summary>
        /// All three form factors.
        /// </summary>
        All = Large | Medium | Small
    }

    /// <summary>
    /// Orientation of the proportions.
    /// </summary>
    public enum Orientation: int
    {
        /// <summary>
        /// Landscape.
        /// </summary>
        Landscape = 1,
        /// <summary>
        /// Portrait.
        /// </summary>
        Portrait = 2,
        /// <summary>
        /// Square is equal to portrait.
        /// </summary>
        Square = 2
    }
}
