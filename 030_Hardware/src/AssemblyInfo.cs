using System.Reflection;

[assembly: AssemblyVersion(VersionInfo.PRODUCT_VERSION)]
[assembly: AssemblyFileVersion (VersionInfo.PRODUCT_VERSION)]
