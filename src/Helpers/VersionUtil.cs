using System;
using System.Diagnostics;
using System.Reflection;
using EPiServer.Shell;

namespace BrivoTra.Episerver.AdaptiveImages.Helpers
{
    /// <summary>
    /// Helpers for resolving resource urls outside of our module folder
    /// </summary>
    /// <remarks>
    /// We want to avoid the browser caching resources when a new version of the module is installed,
    /// therefor resources are served from a folder named after the assembly file version.
    /// This way the browser and other caches will get a new path for each release.
    /// </remarks>
    internal static class VersionUtil
    {
        static VersionUtil()
        {
            var assembly = typeof(VersionUtil).Assembly;
            // FileVersion is read from the file's version resource and can differ from the
            // assembly version below. Only this string goes into resource paths.
            Version = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
            var name = assembly.GetName();

            Major = name.Version.Major;
            Minor = name.Version.Minor;
            Revision = name.Version.Revision;
            Build = name.Version.Build;
        }

        public static string Version { get; private set; }
        public static int Major { get; private set; }
        public static int Minor { get; private set; }
        public static int Build { get; private set; }
        public static int Revision { get; private set; }

        public static string GetResourcePath(Type typeInModuleAssembly, string moduleRelativeResourcePath)
        {
            if (string.IsNullOrWhiteSpace(moduleRelativeResourcePath))
            {
                throw new ArgumentNullException("moduleRelativeResourcePath");
            }

            // Rooted paths are rejected because they would not sit under the version folder.
            if (moduleRelativeResourcePath.StartsWith("/") || moduleRelativeResourcePath.StartsWith("~"))
            {
                throw new ArgumentException("Root-relative paths are not supported");
            }

            return Paths.ToResource(typeInModuleAssembly, Version + "/" + moduleRelativeResourcePath);
        }
    }
}
