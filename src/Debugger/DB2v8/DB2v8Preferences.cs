using IBM.Data.Tools.Provider.Package.Common;

namespace IBM.Data.Tools.Debugger.DB2v8
{
    /// <summary>The DB2 v8 debugger's preferences: the same user settings <see cref="LocalRegistry"/> reads.</summary>
    public static class DB2v8Preferences
    {
        public static bool GetMaximumVariableLength(out int length) { return LocalRegistry.GetTraceMaxVariableLength(out length); }
        public static bool GetSessionTimeout(out int seconds) { return LocalRegistry.GetSessionTimeout(out seconds); }
        public static bool GetLogXML(out bool logXml) { return LocalRegistry.LogToXMLFile(out logXml); }
    }
}
