using EPiServer.Shell.ViewComposition;

namespace BrivoTra.Episerver.AdaptiveImages.Shell
{
    /// <summary>
    /// The media widget of the CMS edit UI, where editors search and list the images of the
    /// image providers.
    /// </summary>
    [Component]
    public class MediaWidgetComponent : ComponentDefinitionBase
    {
        public MediaWidgetComponent() : base("adaptiveimages/widget/MediaWidget")
        {
            Title = "Adaptive Images";
        }
    }
}
