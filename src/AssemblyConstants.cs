/// <summary>
/// Version string in four dot-separated parts; the last part may not exceed 65535.
/// </summary>
internal static class AssemblyConstants
{
    /// <summary>
    /// Version of the assemblies.  Use format (for v1.2.3.4): "1.2.3.04", supports build only upto 6553.5.  Increment built by .1 or .10 through to .99 to get above 6553.5.
    /// Last element can go to 65535, as per specification.
    /// </summary>
    public const string Version = "1.2.2024.03110";
}
