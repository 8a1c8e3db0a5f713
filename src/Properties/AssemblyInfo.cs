using System.Reflection;

[assembly: AssemblyVersion(AssemblyConstants.Version)]
[assembly: AssemblyFileVersion(AssemblyConstants.Version)]
