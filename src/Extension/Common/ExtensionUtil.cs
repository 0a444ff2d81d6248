using System;
using System.IO;

namespace IBM.Data.Tools.Extension.Common
{
    public static class ExtensionUtil
    {
        /// <summary>The folder the package is installed in (where this assembly was loaded from), ending in a separator.</summary>
        public static string ToolsLocation
        {
            get { return Path.GetDirectoryName(new Uri(typeof(ExtensionUtil).Assembly.CodeBase).LocalPath) + Path.DirectorySeparatorChar; }
        }
    }

    public static class PlatformUtil
    {
        /// <summary>The database client's install folder: DB2PATH, as the client's installer sets it; else the tools folder.</summary>
        public static string GetPlatformDirectory()
        {
            string path = Environment.GetEnvironmentVariable("DB2PATH");
            return String.IsNullOrEmpty(path) ? ExtensionUtil.ToolsLocation : path;
        }
    }
}
