using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using IBM.Data.Tools.Provider.Common;

namespace IBM.Data.Tools.Debugger
{
    /// <summary>The debugger's state as the launchers and the debug environment name it; names of one state share a value.</summary>
    public enum DebugState
    {
        NotInDebugger = 0, IN_DESIGN = NotInDebugger, DebugEnd = NotInDebugger, Ready = NotInDebugger,
        InDebugger = 1, OUT_OF_DESIGN = InDebugger, DebugStart = InDebugger, Executing = InDebugger
    }

    [Guid("f1a3ac4b-6a0e-4f5c-9f3e-3b8d1f2f6a01")]
    public interface IDebugEnvironment
    {
        int GetDebugState(out DebugState debugState);
        int AdviseDebugEnvironmentEvents(IDebugEnvironmentEvents listener);
        int UnadviseDebugEnvironmentEvents(IDebugEnvironmentEvents listener);
    }

    public interface IDebugEnvironmentEvents
    {
        void DebugModeChanged(DebugState newState);
    }

    /// <summary>The package's hidden project that holds the routines the debugger opens.</summary>
    [Guid("f1a3ac4b-6a0e-4f5c-9f3e-3b8d1f2f6a02")]
    public interface IDebugProject
    {
    }

    /// <summary>The package as the project-subtype factory knows it.</summary>
    public interface IDebugPackage
    {
    }

    /// <summary>The automation object IBM.Data.Tools.Debugger.IDB2DebugLaunch.</summary>
    [Guid("f1a3ac4b-6a0e-4f5c-9f3e-3b8d1f2f6a03")]
    public interface IDebugLaunch
    {
        void LaunchDebugger(VSConnection connection, string procedureName, string procedureSchema, string specificName);
        void ExecuteWithoutDebugging(VSConnection connection, string procedureName, string schemaName, string uniqueName);
        void QueryStatusDebug(VSConnection connection, string procedureName, string procedureSchema, string specificName, out bool visible, out bool enabled);
        void QueryStatusExecute(VSConnection connection, string procedureName, string procedureSchema, string specificName, out bool visible, out bool enabled);
    }

    /// <summary>The automation object IBM.Data.Tools.Debugger.IUnifiedDebugLaunch.</summary>
    [Guid("f1a3ac4b-6a0e-4f5c-9f3e-3b8d1f2f6a04")]
    public interface IDebugLaunchUnified
    {
        void LaunchDebugger(VSProc vsProc, string procedureName, string procedureSchema, string specificName, string version);
        void QueryStatusDebug(VSProc vsProc, string procedureName, string procedureSchema, string specificName, out bool visible, out bool enabled);
        void QueryStatusDebug(string procedureName, string procedureSchema, string specificName, out bool visible, out bool enabled);
    }

    /// <summary>Hands the package to the project-subtype factory that ProjectFactoryWrapper creates.</summary>
    [Guid("f1a3ac4b-6a0e-4f5c-9f3e-3b8d1f2f6a05"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDebugProjectFactoryInit
    {
        void Init(IDebugPackage package);
    }

    public static class CommandConstants
    {
        public const string EnableDB2SQLDebuggingCommandSetString = "f1a3ac4b-6a0e-4f5c-9f3e-3b8d1f2f6a10";
        public const string ShowDebuggerTaskStatusCommandSetString = "f1a3ac4b-6a0e-4f5c-9f3e-3b8d1f2f6a11";
        public const string PropPageGuidString = "e520da37-0d06-46cc-b687-7abcb83af7ca";
    }

    public static class PaneConstants
    {
        /// <summary>Visual Studio's Debug output pane.</summary>
        public const string debugPaneGuidString = "FC076020-078A-11D1-A7DF-00A0C9110051";
    }

    public static class DataToolsConstants
    {
        /// <summary>The data tools package that this package loads first.</summary>
        public const string PackageGUIDString = "f1a3ac4b-6a0e-4f5c-9f3e-3b8d1f2f6a20";
    }

    public static class DebuggerGuids
    {
        /// <summary>The project subtype: the class the local registry creates for ProjectFactoryWrapper, and the
        /// type GUID the subtype adds to a project.</summary>
        public const string ProjectFactory = "6d7439a7-afd5-49f8-bdc8-42ceec53b260";
    }

    public static class DebuggerConstants
    {
        public static readonly Guid VSHierarchy_IVsProjectGuid = typeof(IVsProject).GUID;
    }

    public static class DB2VSPackage
    {
        public const string DB2ProviderInvariantName = "IBM.Data.DB2";
        public const string DB2ProviderCfgParserInvariantName = "IBM.Data.DB2.CfgParser";
    }

    /// <summary>A window handle as an IWin32Window, to own dialogs.</summary>
    public class WindowWrapper : IWin32Window
    {
        private readonly IntPtr m_handle;
        public WindowWrapper(IntPtr handle) { m_handle = handle; }
        public IntPtr Handle { get { return m_handle; } }
    }
}
