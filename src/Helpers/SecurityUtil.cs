using EPiServer.Security;

namespace BrivoTra.Episerver.AdaptiveImages.Helpers
{
    internal static class SecurityUtil
    {
        /// <summary>
        /// Returns true if the current user is administrator or editor
        /// </summary>
        /// <remarks>
        /// Since these module assets are primarily used by administrators and editors we
        /// want the module actions to be invisible to other users. The reason we don't check
        /// for PrincipalInfo.HasAdminAccess is that we don't want the module actions visible
        /// to administrators that don't have the CMS editing role enabled.
        ///
        /// TDLR: CmsAdmins or CmsEditors only
        /// </remarks>
        public static bool IsEpiserverUser(PrincipalInfo principal = null)
        {
            // With no principal passed, the current principal is checked.
            var subject = principal ?? PrincipalInfo.Current;
            if (subject == null)
            {
                return false;
            }

            // Role names must match exactly. Either role is enough, and a principal with no role
            // list entries returns false.
            return subject.RoleList.Contains("CmsAdmins") || subject.RoleList.Contains("CmsEditors");
        }
    }
}
