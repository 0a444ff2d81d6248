using System.Runtime.InteropServices;

// Minimal piece of the psmd branch's file (the two enums the unified client's controller names); take theirs on merge.
namespace IBM.Data.Tools.db2psmd
{
    /// <summary>The kinds of routine; the server reports them by name (SPTYPE).</summary>
    [ComVisible(true)]
    public enum RoutineType { SP, Trigger, Statement, UDF }

    /// <summary>The server's variable kinds, read from its reports (@VarType) by name or number; no code names one.</summary>
    [ComVisible(true)]
    public enum VariableType { }
}
