namespace BrivoTra.Episerver.AdaptiveImages.Models.Properties
{
    /// <summary>
    /// An item of an image property list.
    /// </summary>
    public interface IImagePropertyListItem
    {
    }
}
