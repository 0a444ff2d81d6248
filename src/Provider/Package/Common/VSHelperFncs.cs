using System.IO;

namespace IBM.Data.Tools.Provider.Package.Common
{
    /// <summary>Where the package's tools are installed: the folder its own assembly was loaded from.</summary>
    public static class VSHelperFncs
    {
        public static string GetToolsInstallPath() { return Path.GetDirectoryName(typeof(VSHelperFncs).Assembly.Location); }
    }

    /// <summary>The package's own assembly, as the launchers load it from the tools folder.</summary>
    public static class DebugOutputPane
    {
        public static string PackageDllName { get { return Path.GetFileName(typeof(DebugOutputPane).Assembly.Location); } }
    }
}
