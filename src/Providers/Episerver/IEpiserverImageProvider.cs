namespace BrivoTra.Episerver.AdaptiveImages.Providers.Episerver
{
    /// <summary>
    /// A provider whose images are the CMS's own media, identified by their content GUIDs.
    /// </summary>
    public interface IEpiserverImageProvider : IImageProvider
    {
    }
}
