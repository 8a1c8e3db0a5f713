/*
 * Holds role names for authorization: the two add-on roles, plus comma-separated lists that pair
 * each add-on role with its built-in Cms role.
 */
namespace BrivoTra.Episerver.AdaptiveImages.Configuration
{
    /// <summary>
    /// Role names used for authorizing admin and editor endpoints.
    /// </summary>
    internal static class AuthorizeGroups
    {
        internal const string AdaptiveImagesEditors = "AdaptiveImagesEditors";
        internal const string AdaptiveImagesAdmins = "AdaptiveImagesAdmins";
        internal const string Admins = "CmsAdmins, AdaptiveImagesAdmins";
        internal const string Editors = "CmsEditors, AdaptiveImagesEditors";
        /// <summary>
        /// Joins the Admins and Editors lists into one string.
        /// </summary>
        internal const string EditorsAndAdmins = "CmsAdmins, AdaptiveImagesAdmins, CmsEditors, AdaptiveImagesEditors";
    }
}
