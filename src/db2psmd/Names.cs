using IBM.Data.Tools.Debugger;

namespace IBM.Data.Tools.db2psmd
{
    /// <summary>The report handler's message texts: a resource lookup by the member's name.</summary>
    public static class Strings
    {
        public static string updateTextVariableWarning { get { return DebuggerResources.ResourceManager.GetString("updateTextVariableWarning"); } }
    }

    /// <summary>The place of literals the code hides.</summary>
    public static class Marks
    {
        public static readonly string placeHolder = "";
    }
}
