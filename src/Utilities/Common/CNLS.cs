namespace IBM.Data.Tools.Utilities.Common
{
    /// <summary>The package's message table. Its texts are not part of the project:
    /// a message asked for by name answers that name, one asked for by number answers "".</summary>
    public static class CNLS
    {
        public static string loadString(string name) { return name; }

        public static string loadString(string name, string[] args) { return string.Format(loadString(name), args); }

        public static string loadString(int id) { return ""; }

        public static void loadStringControlText(string name, System.Windows.Forms.Control control) { control.Text = loadString(name); }

        // Message names (each holds its own name, as ResourceIDs do).
        public static readonly string DebuggerPreparationHelpKeyword = "DebuggerPreparationHelpKeyword";
        public static readonly string DebuggerPreparationDebuggerStoredProceduresTitle = "DebuggerPreparationDebuggerStoredProceduresTitle";
        public static readonly string DebuggerPreparationDebuggerStoredProceduresNotFoundFormSPListLabel = "DebuggerPreparationDebuggerStoredProceduresNotFoundFormSPListLabel";
        public static readonly string DebuggerPreparationDebuggerStoredProceduresNotFoundFormActionLabel = "DebuggerPreparationDebuggerStoredProceduresNotFoundFormActionLabel";
        public static readonly string DebuggerPreparationDebuggerStoredProceduresNotFoundCreateProceduresButton = "DebuggerPreparationDebuggerStoredProceduresNotFoundCreateProceduresButton";
        public static readonly string DebuggerPreparationDebuggerStoredProceduresNotFoundGenerateScriptButton = "DebuggerPreparationDebuggerStoredProceduresNotFoundGenerateScriptButton";
        public static readonly string DebuggerPreparationDebuggerStoredProceduresNotFoundCancelDebugging = "DebuggerPreparationDebuggerStoredProceduresNotFoundCancelDebugging";
    }
}
