using System;
using System.IO;

namespace BrivoTra.Episerver.AdaptiveImages.Licensing
{
    /// <summary>
    /// Checks the add-on's licence file in the application's folder.
    /// </summary>
    internal static class LicenseUtil
    {
        internal static string LicenseFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AdaptiveImages.License.config");

        /// <summary>
        /// None when no licence file is present. A licence file that is present cannot be verified
        /// here, since this build holds no key to verify it with, so it is refused.
        /// </summary>
        internal static AddonLicenseType ValidateLicense()
        {
            if (!File.Exists(LicenseFilePath))
            {
                return AddonLicenseType.None;
            }

            throw new InvalidOperationException("The licence file cannot be verified");
        }
    }
}
