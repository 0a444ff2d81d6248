namespace IBM.Data.Tools.Utilities.Common
{
    /// <summary>The package's message table. Its texts are not part of the project (DESIGN.md, hidden strings):
    /// a message asked for by name answers that name, one asked for by number answers "".</summary>
    public static class CNLS
    {
        public static string loadString(string name) { return name; }

        public static string loadString(string name, string[] args) { return string.Format(loadString(name), args); }

        public static string loadString(int id) { return ""; }
    }
}
