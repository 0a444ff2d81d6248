namespace IBM.Data.Tools.Utilities.Common
{
    /// <summary>The user's settings for the package's SQL tools.</summary>
    public static class VSSettings
    {
        /// <summary>The statement terminator of generated scripts (statements that hold ';' end with it).</summary>
        public static string ScriptTerminator = "@";

        public static bool GetScriptTerminators(out string terminator)
        {
            terminator = ScriptTerminator;
            return !string.IsNullOrEmpty(terminator);
        }
    }
}
