using BrivoTra.Episerver.AdaptiveImages.TinyMce;

namespace BrivoTra.Episerver.AdaptiveImages.Configuration
{
    /// <summary>
    /// Holds settings for the rich-text editor plugin that inserts adaptive images.
    /// </summary>
    public static class AddonTinyMceSettings
    {
        /// <summary>
        /// Tiny mce plugin name for adaptive images
        /// </summary>
        public static string PluginName = "TinyMceAdaptiveImagesPlugin";

        /// <summary>
        /// This enables you to preserve the picture element associated with the AdaptiveImageBlock when you have image source switching enabled in the source editor.
        /// Should be Optional because you also need this one to be a AdaptiveImageProperty datatype because be the editor view.
        /// </summary>
        public static int? BlockContentTypeId = null;

        /// <summary>
        /// Decides what happens to plain images in rich text; the default Ask leaves the choice to
        /// the editor.
        /// </summary>
        public static ImageConversionBehavior ImageConversionBehavior = ImageConversionBehavior.Ask;
    }
}
