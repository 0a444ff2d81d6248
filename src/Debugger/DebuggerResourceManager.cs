using System.Resources;

namespace IBM.Data.Tools.Debugger
{
    /// <summary>The package's resources under another name: the same resource file as DebuggerResources.</summary>
    internal static class DebuggerResourceManager
    {
        internal static ResourceManager ResourceManager
        {
            get { return DebuggerResources.ResourceManager; }
        }
    }
}
