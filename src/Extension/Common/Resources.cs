/*
 * Serves the package's named strings through one ResourceManager that is created on first use.
 * Each property passes its own name, supplied by CallerMemberName, to Get, which looks that name
 * up in Culture. GetException does the same with the name of a ResStrings member. Culture stays
 * null until set, and a null culture makes ResourceManager use the current UI culture.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace IBM.Data.Tools.Extension.Common
{
    /// <summary>
    /// Each member's name is the key that GetException looks up, so renaming a member changes which
    /// string it finds.
    /// </summary>
    public enum ResStrings { RF_00001 }

    /// <summary>Strings of the unified launcher and client.
    /// Each member is a lookup keyed by its own name in the package's resource file,
    /// which ships empty under the base name "" (as DebuggerResources reads it), so a lookup answers null.</summary>
    public static class Resources
    {
        /// <summary>
        /// Filled on the first read of ResourceManager and then shared by every lookup for the life
        /// of the process.
        /// </summary>
        static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                // The manager is built on the first read and reused afterwards; the assembly
                // passed in is the one its resources are looked for in.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Get reads Culture on every call, so setting it changes all later lookups.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// CallerMemberName has the compiler pass the calling property's name, so reading
        /// CommandShowConnectionsCaption looks up the key "CommandShowConnectionsCaption"; a
        /// property's name and its resource key must stay the same.
        /// </summary>
        static string Get([CallerMemberName] string name = null) { return ResourceManager.GetString(name, Culture); }

        /// <summary>
        /// The enum's ToString turns ResStrings.RF_00001 into the key "RF_00001".
        /// </summary>
        public static string GetException(ResStrings name) { return ResourceManager.GetString(name.ToString(), Culture); }

        /// <summary>
        /// Each of these properties makes a new lookup on every read, keyed by its own name.
        /// </summary>
        public static string CallingStopOnDebugger { get { return Get(); } }
        public static string ClientIdFormat { get { return Get(); } }
        public static string CommandShowConnectionsCaption { get { return Get(); } }
        public static string ConnectionArgumentName { get { return Get(); } }
        public static string ConnectionStateFetching { get { return Get(); } }
        /// <summary>
        /// The key is spelled exactly as the property is, so the resource entry must carry that
        /// same spelling.
        /// </summary>
        public static string ConninectionState { get { return Get(); } }
        public static string DebugDaemonHostNotFound { get { return Get(); } }
        public static string DebugInfoFormat { get { return Get(); } }
        public static string DebugInvalidTCPIP { get { return Get(); } }
        public static string DebugLibrary { get { return Get(); } }
        public static string DebugOn { get { return Get(); } }
        public static string DebuggerGUIDString { get { return Get(); } }
        public static string ExceptionOnStop { get { return Get(); } }
        public static string FreeingTransaction { get { return Get(); } }
        public static string HandshakeLibrary { get { return Get(); } }
        public static string InformixInvariantName { get { return Get(); } }
        public static string LeftParenthesis { get { return Get(); } }
        public static string LocalHost { get { return Get(); } }
        public static string MonikerInvariantNameSeparator { get { return Get(); } }
        public static string MonikerReplace1 { get { return Get(); } }
        public static string MonikerReplace2 { get { return Get(); } }
        public static string MonikerReplace3 { get { return Get(); } }
        public static string MonikerReplace4 { get { return Get(); } }
        public static string MonikerReplace5 { get { return Get(); } }
        public static string MonikerSearch1 { get { return Get(); } }
        public static string MonikerSearch2 { get { return Get(); } }
        public static string MonikerSearch3 { get { return Get(); } }
        public static string MonikerSearch4 { get { return Get(); } }
        public static string MonikerSearch5 { get { return Get(); } }
        public static string Newline { get { return Get(); } }
        public static string NullString { get { return Get(); } }
        public static string PlusSign { get { return Get(); } }
        public static string ReleasingDebugger { get { return Get(); } }
        public static string ReturningConnection { get { return Get(); } }
        public static string RoutineInfoXPath { get { return Get(); } }
        public static string RoutineNameTooLong { get { return Get(); } }
        public static string RoutineNameTooLongCaption { get { return Get(); } }
        public static string TransactionNameFormat { get { return Get(); } }
    }
}
