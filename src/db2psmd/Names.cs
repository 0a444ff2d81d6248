using IBM.Data.Tools.Debugger;

namespace IBM.Data.Tools.db2psmd
{
    /// <summary>The parameter names of the routine debugger's four session procedures on the server
    /// (init session, send, get report, kill session), as the command builder declares them.</summary>
    public static class CPs
    {
        public const string InPIPShmKey = "InPIPShmKey";
        public const string InPIPTimeOut = "InPIPTimeOut";
        public const string InPIXmlData = "InPIXmlData";
        public const string InPIBinData = "InPIBinData";
        public const string OUTPXmlData = "OUTPXmlData";
        public const string OUTPBinData = "OUTPBinData";
        public const string OUTPIRcMessages = "OUTPIRcMessages";
        public const string OUTPIRC = "OUTPIRC";
        public const string RETURN = "RETURN";
    }

    /// <summary>The report handler's message texts: a resource lookup by the member's name (hidden strings, DESIGN.md).</summary>
    public static class Strings
    {
        public static string updateTextVariableWarning { get { return DebuggerResources.ResourceManager.GetString("updateTextVariableWarning"); } }
    }

    /// <summary>The place of literals the code hides (DESIGN.md, hidden strings).</summary>
    public static class Marks
    {
        public static readonly string placeHolder = "";
    }
}
