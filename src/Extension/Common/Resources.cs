using System.Resources;

namespace IBM.Data.Tools.Extension.Common
{
    public enum ResStrings { RF_00001 }

    /// <summary>The extension's messages: a lookup keyed by the message's name in the assembly's (empty) resources
    /// (DESIGN.md, hidden strings).</summary>
    public static class Resources
    {
        static readonly ResourceManager resourceMan = new ResourceManager("", typeof(Resources).Assembly);

        public static string GetException(ResStrings name) { return resourceMan.GetString(name.ToString()); }
    }
}
