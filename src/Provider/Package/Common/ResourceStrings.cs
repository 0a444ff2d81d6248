/*
 * Exposes a fixed set of named strings, each read on demand from one shared ResourceManager. Every
 * getter calls Get with no argument, so the compiler supplies the property's own name as the
 * resource key, and Get looks that key up in Culture. The manager is built on the first read and
 * kept for all later ones, while Culture may be set at any time and applies from the next lookup
 * on.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace IBM.Data.Tools.Provider.Package.Common
{
    /// <summary>Strings of the DB2 v8 launcher and the application launcher.
    /// Each member is a lookup keyed by its own name in the package's resource file,
    /// which ships empty under the base name "" (as DebuggerResources reads it), so a lookup answers null.</summary>
    public static class ResourceStrings
    {
        /// <summary>
        /// Null until the ResourceManager getter first runs; that getter takes no lock, so two
        /// threads reading at once can each build a manager, and the last assignment is the one
        /// kept.
        /// </summary>
        static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                // Lazy creation: the assembly's resources are not touched until the first string
                // is asked for.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("", typeof(ResourceStrings).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Left null, ResourceManager.GetString uses the current UI culture; setting it forces one
        /// culture for every later lookup through this class.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// CallerMemberName fills name with the calling member, so ApplicationLaunchName's getter
        /// looks up the key "ApplicationLaunchName"; passing a name explicitly would override it.
        /// GetString answers null when the key is absent.
        /// </summary>
        static string Get([CallerMemberName] string name = null) { return ResourceManager.GetString(name, Culture); }

        /// <summary>
        /// Each getter below is tied to its key only by its name: renaming a property changes the
        /// resource it reads, and nothing here checks that the key exists.
        /// </summary>
        public static string ApplicationLaunchName { get { return Get(); } }
        public static string ApplicationLaunchOptions { get { return Get(); } }
        public static string AssemblyToLoadFileName { get { return Get(); } }
        public static string DB2DebugLaunch_CreateDebuggingSettings_str1 { get { return Get(); } }
        public static string DB2DebugLaunch_DebugEventsHandler_AdviseDebugEvents_String { get { return Get(); } }
        public static string DB2DebugLaunch_DebugEventsHandler_Constructor_String { get { return Get(); } }
        public static string DB2DebugLaunch_DebugEventsHandler_OnModeChange_BreakpointLanguage { get { return Get(); } }
        public static string DB2DebugLaunch_DebugEventsHandler_OnModeChange_String { get { return Get(); } }
        public static string DB2DebugLaunch_DebugEventsHandler_SetDataSet_String { get { return Get(); } }
        public static string DB2DebugLaunch_DebugEventsHandler_ShowResultsInDataGrid_String { get { return Get(); } }
        public static string DB2DebugLaunch_ExecuteWithoutDebugging_String { get { return Get(); } }
        public static string DB2DebugLaunch_LaunchDebugger_String { get { return Get(); } }
        public static string DB2DebugLaunch_QueryStatusDebug_XPath1 { get { return Get(); } }
        public static string DB2DebugLaunch_QueryStatusDebug_XPath2 { get { return Get(); } }
        public static string DB2DebugLaunch_QueryStatusDebug_string1 { get { return Get(); } }
        public static string DB2DebugLaunch_QueryStatusExecute_string1 { get { return Get(); } }
        public static string DB2DebugLaunch_RunProcedureOptionsDialog_String1 { get { return Get(); } }
        public static string DB2DebugLaunch_RunScript_str1 { get { return Get(); } }
        public static string DB2DebugLaunch_RunnerThread_Constructor_String { get { return Get(); } }
        public static string DB2DebugLaunch_RunnerThread_ExecuteCommand_String { get { return Get(); } }
        public static string DB2DebugLaunch_RunnerThread_init_string { get { return Get(); } }
        public static string DB2DebugLaunch_RunnerThread_run_String { get { return Get(); } }
        public static string DB2DebugLaunch_StartDebugger_str1 { get { return Get(); } }
        /// <summary>
        /// Values are read again on each access, so a change to Culture shows up in the next read
        /// of any property.
        /// </summary>
        public static string DaemonHostNotFound { get { return Get(); } }
        public static string DebugCommandLine { get { return Get(); } }
        public static string DebugCoreGuidKey { get { return Get(); } }
        public static string DllName { get { return Get(); } }
        public static string EnableAspxDebuggingCheckBox { get { return Get(); } }
        public static string EnableNativeCodeDebuggingCheckBox { get { return Get(); } }
        public static string EnableRemoteDebuggingCheckBox { get { return Get(); } }
        public static string EnableScriptDebuggingCheckBox { get { return Get(); } }
        public static string EnableSqlServerDebuggingCheckBox { get { return Get(); } }
        public static string EnableVirtualHostDebuggingCheckBox { get { return Get(); } }
        public static string ExternalProgramRegKey { get { return Get(); } }
        public static string LaunchOperationRegKey { get { return Get(); } }
        public static string LocalHostName { get { return Get(); } }
        public static string LocalPath { get { return Get(); } }
        public static string StartActionRegKey { get { return Get(); } }
        public static string StartBrowserParams { get { return Get(); } }
        public static string StartProgramRegKey { get { return Get(); } }
        public static string StartURLRegKey { get { return Get(); } }
        public static string StartWorkingDirectoryRegKey { get { return Get(); } }
        public static string UnifiedDebugger { get { return Get(); } }
        public static string UnifiedModeInformation { get { return Get(); } }
        public static string Unified_Debugger_Engine { get { return Get(); } }
        /// <summary>
        /// Like every member above, this answers whatever the resource set holds for its name, or
        /// null, with no default.
        /// </summary>
        public static string VHostAssemblyFile { get { return Get(); } }
    }
}
