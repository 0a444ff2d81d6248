using IBM.Data.Tools.Debugger;

namespace IBM.Data.Tools.db2vdbg
{
    internal static class DebuggerUtil
    {
        public const uint S_OK = 0;
    }

    /// <summary>A trace label asked for by number answers "".</summary>
    internal static class Util
    {
        public static string FI(int id) { return ""; }
    }

    /// <summary>The names of the helper's resources.</summary>
    internal static class Constants
    {
        public const string TEXT_RID = "TEXT_RID";
        public const string TEXT_SPECIFIC = "TEXT_SPECIFIC";
        public const string TEXT_NAME = "TEXT_NAME";
        public const string TEXT_SCHEMA = "TEXT_SCHEMA";
        public const string TEXT_SPECIFIC_SCHEMA = "TEXT_SPECIFIC_SCHEMA";
        public const string TEXT_VERSION = "TEXT_VERSION";
        public const string ERR_INTERNAL = "ERR_INTERNAL";
    }

    /// <summary>The helper's resources: a lookup by name in the package's (empty) resources.</summary>
    internal static class DebuggerResourceUtility
    {
        public static string GetString(string name) { return DebuggerResources.ResourceManager.GetString(name); }
    }

    internal static class StringUtils
    {
        public static string GetString(string name) { return DebuggerResources.ResourceManager.GetString(name); }
    }
}
