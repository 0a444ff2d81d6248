/*
 * Hosts the SQL debugger inside Visual Studio as a package. On Initialize it loads two dependent
 * packages, registers lazily created services, a debuggable protocol prefix, an output sink and
 * two menu commands, and Dispose undoes the virtual project, protocol and output registration. A
 * private GetService routes each requested type to a cached or freshly built debugger object and
 * falls back to the base package for all other types. A debug virtual project is added to the open
 * solution, or to a temporary one it creates, and solution events keep it attached across close
 * and reopen. Static helpers reach the first-built instance through s_Instance and resolve
 * connection strings through the data explorer services.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using System.Windows.Forms;
using EnvDTE;

using IBM.Data.Tools;
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.Debugger.Helper;
using IBM.Data.Tools.Debugger.IDE;
using IBM.Data.Tools.db2vcnui;

// disable missing XML comment warning messages
#pragma warning disable 1591

namespace IBM.Data.Tools.Debugger
{
    /// <summary>
    /// This is the package for the DB2 SQL debugger UI
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [Guid("9e8128ce-4628-4cea-bb17-1fb5e661f3d6")]
    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\8.0")]
    [ProvideMenuResource(1000, 1)]
    [ProvideLoadKeyAttribute("Standard", "9.1", "DB2 Application Development Client", "IBM", 124)]
    [ProvideProjectFactoryAttribute(typeof(ProjectFactory), "DB2 SQL Debugging Project Subtype", null, null, null, null)]
    [ProvideObjectAttribute(typeof(DB2SQLDebuggerPropertyPage), RegisterUsing = RegistrationMethod.CodeBase)]
    [ProvideAutomationObjectAttribute("IBM.Data.Tools.Debugger.IDB2DebugLaunch")]
    [ProvideAutomationObjectAttribute("IBM.Data.Tools.Debugger.IUnifiedDebugLaunch")]
    [ComVisible(false)]
    [ProvideService(typeof(IDebugEnvironment))]
    [ProvideService(typeof(CheckDebugSupportForLUWv8))]
    [ProvideService(typeof(IScriptDesignerLauncher))]
    [ProvideToolWindow(typeof(DebuggerTaskStatusWindowPane), Style=VsDockStyle.Float,MultiInstances=false,Transient=true)]
    public class DebuggerPackage : Package, IVsSolutionEvents, IDebugOutput, IDebugPackage
    {
        /// <summary>
        /// Set only by the first constructor call and never cleared here. The static helpers for
        /// the status bar, wait cursor and animation do nothing while it is still null.
        /// </summary>
        public static DebuggerPackage s_Instance;

        /// <summary>
        /// The debug virtual project. It is null until CreateVirtualProject succeeds and is set
        /// back to null by RemoveVirtualProject, and a null value is what triggers lazy creation in
        /// both service routes.
        /// </summary>
        internal DebugProject m_hierarchy;

        /// <summary>
        /// Created lazily by CreateDebugEnvironment on the first IDebugEnvironment request, then
        /// handed out to every later request.
        /// </summary>
        internal DebugEnvironment m_debugEnvironment;

        /// <summary>
        /// Cookie from AdviseSolutionEvents. Zero means not subscribed, and RemoveVirtualProject
        /// checks this before unadvising.
        /// </summary>
        uint m_solutionEventsCookie;

        /// <summary>
        /// Prefix that is registered with, and later removed from, IVsDebuggableProtocol.
        /// Registration and removal both read this field, so they agree as long as it is not
        /// changed in between.
        /// </summary>
        internal static string s_debugProtocolPrefix = "DB2SQL";

        /// <summary>
        /// Created near the end of Initialize and exposed through the session property, so it is
        /// null before that point.
        /// </summary>
        private IBM.Data.Tools.Debugger.Unified.DebuggingSession m_session;
        /// <summary>
        /// Created at the end of Initialize and disposed and cleared in Dispose. Requests for
        /// IScriptDesignerLauncher outside that window receive null.
        /// </summary>
        private IBM.Data.Tools.Debugger.IDE.ScriptDesignerLauncher m_scriptDesignerLauncher;
        /// <summary>
        /// Created on the first StartAnimation call and reused afterwards. StopAnimation does
        /// nothing until it exists.
        /// </summary>
        private IBM.Data.Tools.Debugger.Client.DebugAnimation m_animator;

        #region Trace
        /// <summary>
        /// Each traced method writes an entry record carrying the file name and a closing record in
        /// its finally block, with an extra record holding the exception text on failure.
        /// </summary>
        static private Db2vUtlxWrapper.Trace GetServiceTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace InitializeTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace OnCreateServiceTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace DisposeTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace OnAfterOpenSolutionTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace GetAutomationObjectTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace WriteDebugMessageTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace CreateVirtualProjectTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace RemoveVirtualProjectTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace RegisterDebugProtocolTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace UnregisterDebugProtocolTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace InCmdLineModeTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace InAutomationFunctionTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace ReportExceptionTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace UnregisterDebugOutputTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace RegisterDebugOutputTrace = new Db2vUtlxWrapper.Trace();
        static private Db2vUtlxWrapper.Trace LoadRequiredPackagesTrace = new Db2vUtlxWrapper.Trace();
        /// <summary>
        /// File name passed with each entry trace record.
        /// </summary>
        static private string fileName = "DebuggerPackage.cs";
        #endregion

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require
        /// any Visual Studio service because at this point the package object is created but
        /// not sited yet inside Visual Studio environment. The place to do all the other
        /// initialization is the Initialize method.
        /// </summary>
        public DebuggerPackage()
        {
            // Only the first package object becomes the shared instance; later constructions leave
            // it unchanged.
            if (s_Instance == null)
                s_Instance = this;
        }

        /////////////////////////////////////////////////////////////////////////
        // Overridden Package Implementation
        /////////////////////////////////////////////////////////////////////////

        private object GetService(Type serviceType)
        {
            // Resolves a requested type to a debugger object. The project and environment are
            // cached and created on first demand. The two launch types, the configuration type and
            // the support check get a new object on every call, the task manager is the tool
            // window pane, and any other type goes to base.GetService. Because it is declared in
            // this class, every GetService(Type) call made here, including those from the generic
            // helpers, resolves to this method.
            object retObject = null;

            GetServiceTrace.Record(195, Db2vUtlxWrapper.Trace.ArgType.Char, 4, fileName, 0);

            try
            {
                if (serviceType == typeof(IDebugProject))
                {
                    // The first IDebugProject request creates the virtual project and adds it to
                    // the solution. Later requests return the same object until
                    // RemoveVirtualProject clears it.
                    if (m_hierarchy == null) CreateVirtualProject();
                    retObject = m_hierarchy;
                }
                else if (serviceType == typeof(IDebugLaunchUnified))
                {
                    // A new launch object is built for each request, so callers never share launch
                    // state through this route.
                    retObject = new IBM.Data.Tools.Debugger.Unified.UnifiedDebugLaunch();
                }
                else if (serviceType == typeof(IDebugLaunch))
                {
                    retObject = new IBM.Data.Tools.Debugger.DB2v8.DB2DebugLaunch();
                }
                else if (serviceType == typeof(ITaskManager))
                {
                    // Throws TaskStatusWindowPaneException when the pane cannot be found or
                    // created; the catch below traces it and rethrows.
                    retObject = GetTaskStatusWindowPane();
                }
                else if (serviceType == typeof(IBM.Data.Tools.Debugger.Unified.IPersistSessionManagerConfiguration))
                {
                    retObject = new IBM.Data.Tools.Debugger.Unified.PersistSessionManagerConfiguration();
                }
                else if (serviceType == typeof(CheckDebugSupportForLUWv8))
                {
                    retObject = new IBM.Data.Tools.Debugger.IDE.CheckDebugSupportForLUWv8();
                }
                else if (serviceType == typeof(IScriptDesignerLauncher))
                {
                    // Returns the field as it stands, which is null before Initialize creates it
                    // or after Dispose clears it.
                    retObject = m_scriptDesignerLauncher;
                }
                else if (serviceType == typeof(IDebugEnvironment))
                {
                    if (m_debugEnvironment == null) CreateDebugEnvironment();
                    retObject = m_debugEnvironment;
                }
                else
                    retObject = base.GetService(serviceType);

                return retObject;
            }
            catch (Exception e)
            {
                GetServiceTrace.Record(0, e.ToString(), 0);
                throw;
            }
            finally
            {
                // The closing record stores 1 if a service was resolved and 0 if not, including
                // the case where an exception escaped.
                GetServiceTrace.Record(0, (retObject == null) ? 0 : 1);
            }
        }

        private DebuggerTaskStatusWindowPane GetTaskStatusWindowPane()
        {
            // The final argument true asks the shell to create pane instance 0 if it does not
            // exist yet. The class attributes declare the pane as single-instance and transient.
            ToolWindowPane win = FindToolWindow(typeof(DebuggerTaskStatusWindowPane), 0, true);

            if (win == null)
            {
                throw new TaskStatusWindowPaneException();
            }

            // The as-cast yields null instead of throwing if the found pane is of another type.
            return win as DebuggerTaskStatusWindowPane;
        }

        public System.Drawing.Bitmap GetPackageBitmap(String resID)
        {
            return null;
        }

        public System.Drawing.Bitmap GetPackageBitmap(String resID, int index)
        {
            return null;
        }

        public System.Drawing.Bitmap GetIconAtIndex(System.Drawing.Bitmap bmp, int index)
        {
            return null;
        }

        /////////////////////////////////////////////////////////////////////////
        // Overriden Package Implementation
        /////////////////////////////////////////////////////////////////////////

        protected override void Initialize()
        {
            // Order matters here. base.Initialize sites the package before any service lookup, and
            // the required packages load before the registrations that follow. The session and
            // script designer launcher are created last, so an exception earlier leaves both null.
            InitializeTrace.Record(147, Db2vUtlxWrapper.Trace.ArgType.Char, 2, fileName, 0);

            try
            {
                base.Initialize();

                // load the required packages
                LoadRequiredPackages();

                // One callback serves all four registered types. The shell invokes it on the first
                // request, and the true argument promotes each service so other packages can
                // obtain it through the shell.
                ServiceCreatorCallback callBack = new ServiceCreatorCallback(OnCreateService);

                ((IServiceContainer)this).AddService(typeof(IDebugProject), callBack, true);
                ((IServiceContainer)this).AddService(typeof(IDebugEnvironment), callBack, true);
                ((IServiceContainer)this).AddService(typeof(CheckDebugSupportForLUWv8), callBack, true);
                ((IServiceContainer)this).AddService(typeof(IScriptDesignerLauncher), callBack, true);

                // Adds the prefix only if the debugger does not already treat it as debuggable.
                // Any exception from this step propagates and fails Initialize.
                RegisterDebugProtocol();

                // Hands this package, as an IDebugOutput, to DebugOutput. Failures are traced and
                // swallowed inside RegisterDebugOutput, so initialization continues.
                RegisterDebugOutput();

                RegisterDebuggerTaskStatusCommand();
                RegisterEnableDB2SQLDebuggingCommand();

                // Registers the project factory that the ProvideProjectFactory attribute declares,
                // with a wrapper built around this package.
                RegisterProjectFactory(new ProjectFactoryWrapper(this));

                this.m_session = new IBM.Data.Tools.Debugger.Unified.DebuggingSession();

                this.m_scriptDesignerLauncher = new IBM.Data.Tools.Debugger.IDE.ScriptDesignerLauncher();
            }
            catch (Exception e)
            {
                // The exception is traced and rethrown so the shell sees the failure, and finally
                // still writes the closing record.
                InitializeTrace.Record(0, e.ToString(), 0);
                throw;
            }
            finally
            {
                InitializeTrace.Record(0, 0);
            }
        }

        private void RegisterEnableDB2SQLDebuggingCommand()
        {
            // If no menu command service is available, the command is silently not added.
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;

            if (mcs != null)
            {
                // The command set GUID together with id 356 identifies this command to the shell.
                CommandID EnableDB2SQLDebuggingId = new CommandID(new Guid(CommandConstants.EnableDB2SQLDebuggingCommandSetString), 356);
                OleMenuCommand EnableDB2SQLDebuggingCommand = new EnableDB2SQLDebuggingCommand(EnableDB2SQLDebuggingId);

                mcs.AddCommand(EnableDB2SQLDebuggingCommand);
            }
        }

        private void RegisterDebuggerTaskStatusCommand()
        {
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;

            if (mcs != null)
            {
                // Same pattern as the enable command, but using id 354 within its own command set.
                CommandID ShowDebuggerTaskStatusId = new CommandID(new Guid(CommandConstants.ShowDebuggerTaskStatusCommandSetString), 354);
                OleMenuCommand ShowDebuggerTaskStatusCommand = new ShowDebuggerTaskStatusCommand(ShowDebuggerTaskStatusId);

                mcs.AddCommand(ShowDebuggerTaskStatusCommand);
            }
        }

        /// <summary>
        /// Define menu command handler
        /// </summary>
        internal OleMenuCommand DefineCommandHandler(EventHandler handler, CommandID id)
        {
            // Returns null instead of throwing when the package is zombied or has no menu command
            // service. Otherwise the new command is registered and returned, so the caller can
            // adjust its state.
            IMenuCommandService menuCommandService = null;

            // Create the menu command service
            if (menuCommandService == null)
            {
                if (this.Zombied)
                {
                    return null;
                }
                menuCommandService = this.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            }
            if (menuCommandService == null)
            {
                return null;
            }

            // Define the menu command handler 
            OleMenuCommand menuCommand = new OleMenuCommand(handler, id);
            menuCommandService.AddCommand(menuCommand);

            return menuCommand;
        }

        private object OnCreateService(IServiceContainer container, Type serviceType)
        {
            // Service creator callback registered in Initialize. It handles exactly the four types
            // registered there and throws NotImplementedException for any other type; GetService,
            // by contrast, falls back to the base package.
            OnCreateServiceTrace.Record(195, Db2vUtlxWrapper.Trace.ArgType.Char, 2, fileName, 0);

            object retObject = null;

            try
            {
                // Null arguments throw ArgumentNullException, which the catch traces and rethrows.
                if (container == null)
                    throw new ArgumentNullException("container");

                if (serviceType == null)
                    throw new ArgumentNullException("serviceType");

                if (serviceType == typeof(IDebugEnvironment))
                {
                    if (m_debugEnvironment == null) CreateDebugEnvironment();
                    retObject = m_debugEnvironment;
                }
                else if (serviceType == typeof(CheckDebugSupportForLUWv8))
                {
                    // Builds a new support-check object each time the callback runs.
                    retObject = new IBM.Data.Tools.Debugger.IDE.CheckDebugSupportForLUWv8();
                }
                else if (serviceType == typeof(IDebugProject))
                {
                    // Shares the cached project with GetService, so both routes hand out the same
                    // virtual project.
                    if (m_hierarchy == null) CreateVirtualProject();
                    retObject = m_hierarchy;
                }
                else if (serviceType == typeof(IScriptDesignerLauncher))
                {
                    // Null before Initialize creates the launcher or after Dispose clears it.
                    retObject = m_scriptDesignerLauncher;
                }
                else
                    throw new NotImplementedException();

                return retObject;
            }
            catch (Exception e)
            {
                OnCreateServiceTrace.Record(0, e.ToString(), 0);
                throw;
            }
            finally
            {
                OnCreateServiceTrace.Record(0, 0);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Explicit disposal removes the virtual project and the solution event subscription
            // first, then the protocol prefix and the output sink. The launcher is then disposed
            // and cleared, so later requests for it return null.
            DisposeTrace.Record(194, Db2vUtlxWrapper.Trace.ArgType.Char, 2, fileName, 0);

            try
            {
                if (disposing)
                {
                    RemoveVirtualProject();

                    UnregisterDebugProtocol();

                    UnregisterDebugOutput();

                    if (m_scriptDesignerLauncher != null)
                    {
                        m_scriptDesignerLauncher.Dispose();
                        m_scriptDesignerLauncher = null;
                    }
                }

                // base.Dispose runs inside the try, so an exception it raises is traced before
                // being rethrown.
                base.Dispose(disposing);
            }
            catch (Exception e)
            {
                DisposeTrace.Record(0, e.ToString(), 0);
                throw;
            }
            finally
            {
                DisposeTrace.Record(0, 0);
            }
        }

        protected override object GetAutomationObject(string propName)
        {
            // Maps the two automation names declared by ProvideAutomationObject to launch objects
            // through GetService, producing a new launch object per call. Any other name throws
            // the exception for E_INVALIDARG. There is no catch, so on failure only the finally's
            // closing record is written.
            GetAutomationObjectTrace.Record(196, Db2vUtlxWrapper.Trace.ArgType.Char, 1, fileName, 0);

            try
            {
                if (propName == "IBM.Data.Tools.Debugger.IDB2DebugLaunch")
                {
                    GetAutomationObjectTrace.Record(197, propName);

                    return GetService(typeof(IDebugLaunch));
                }
                else if (propName == "IBM.Data.Tools.Debugger.IUnifiedDebugLaunch")
                {
                    GetAutomationObjectTrace.Record(197, propName);

                    return GetService(typeof(IDebugLaunchUnified));
                }

                throw Marshal.GetExceptionForHR(VSConstants.E_INVALIDARG);
            }
            finally
            {
                GetAutomationObjectTrace.Record(0, 0);
            }
        }


        /////////////////////////////////////////////////////////////////////////
        // Helper methods
        /////////////////////////////////////////////////////////////////////////

        public T GetService<T>() where T : class
        {
            // Direct cast: returns null when nothing was resolved and throws InvalidCastException
            // if the object is not a T.
            return (T)GetService(typeof(T));
        }

        public T TryGetService<T>() where T : class
        {
            // The as-cast yields null both when nothing was resolved and when the object has
            // another type.
            return GetService(typeof(T)) as T;
        }

        // load the extension dlls
        internal void LoadRequiredPackages()
        {
            // Asks the shell to load the data tools package and the designer package by GUID
            // before this package registers its services. The loaded package objects are
            // discarded.
            LoadRequiredPackagesTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                5,
                fileName,
                0);

            Guid guidDT = new Guid(DataToolsConstants.PackageGUIDString);
            // This GUID is read from the designer package type's Guid attribute rather than from a
            // constant.
            Guid guidDesNative = typeof(IBM.Data.Tools.GUI.Designers.IBMDesFMPkg).GUID;

            IVsShell vsShell = this.GetService<IVsShell>();
            IVsPackage dummy = null;
            vsShell.LoadPackage(ref guidDT, out dummy);
            vsShell.LoadPackage(ref guidDesNative, out dummy);

            LoadRequiredPackagesTrace.Record(0, 0);
        }

        public void CreateVirtualProject()
        {
            // Returns at once when the project already exists. Otherwise it makes sure a solution
            // is open, adds a new DebugProject as a virtual project excluded from source control,
            // and subscribes this package to solution events.
            Db2vUtlxWrapper.Trace CreateVirtualProjectTrace = new Db2vUtlxWrapper.Trace();
            CreateVirtualProjectTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                3,
                fileName,
                0);

            try
            {
                if (m_hierarchy != null)
                {
                    CreateVirtualProjectTrace.Record(0, "Debug virtual project already created");
                    return;
                }

                IVsSolution solution = this.GetService<IVsSolution>();

                object isSolutionOpenedObj;
                int hr = solution.GetProperty((int)__VSPROPID.VSPROPID_IsSolutionOpen, out isSolutionOpenedObj);

                // With no solution loaded, for example, IsSolutionOpen is false, so a temporary
                // unnamed solution is created to hold the virtual project.
                if (!(bool)isSolutionOpenedObj)
                {
                    hr = solution.CreateSolution(string.Empty, string.Empty, (uint)__VSCREATESOLUTIONFLAGS.CSF_TEMPORARY);
                }

                m_hierarchy = new DebugProject();

                hr = solution.AddVirtualProject(m_hierarchy, (uint)__VSADDVPFLAGS.ADDVP_ExcludeFromSCC);

                // VS_E_SOLUTIONNOTOPEN is tolerated and the project is kept. Any other failure
                // clears m_hierarchy, so the next request tries creation again.
                if (ErrorHandler.Failed(hr) && hr != VSConstants.VS_E_SOLUTIONNOTOPEN)
                {
                    m_hierarchy = null;
                    throw Marshal.GetExceptionForHR(hr);
                }

                // This subscription lets OnAfterOpenSolution add the project to a newly opened
                // solution and OnBeforeCloseSolution take it out.
                hr = solution.AdviseSolutionEvents(this, out m_solutionEventsCookie);
                ErrorHandler.ThrowOnFailure(hr);
            }
            catch (Exception theEx)
            {
                // Records the exception's HRESULT along with its text before rethrowing.
                CreateVirtualProjectTrace.Record(0, theEx.ToString(), Marshal.GetHRForException(theEx));
                throw theEx;
            }
            finally
            {
                CreateVirtualProjectTrace.Record(0, 0);
            }
        }

        internal void RemoveVirtualProject()
        {
            // Reverses CreateVirtualProject: it removes the project from the solution, clears the
            // field, then unadvises solution events if subscribed. Exceptions are traced and
            // swallowed, so Dispose continues with the rest of its cleanup.
            Db2vUtlxWrapper.Trace RemoveVirtualProjectTrace = new Db2vUtlxWrapper.Trace();
            RemoveVirtualProjectTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                3,
                fileName,
                0);

            try
            {
                if (m_hierarchy != null)
                {
                    GetService<IVsSolution>().RemoveVirtualProject(m_hierarchy, 0);
                    m_hierarchy = null;
                }
                else
                {
                    RemoveVirtualProjectTrace.Record(0, "Virtual project not created. Unable to remove it.");
                }

                // Checked independently of the project, because the project can exist without a
                // subscription when AdviseSolutionEvents failed.
                if (m_solutionEventsCookie != 0)
                {
                    GetService<IVsSolution>().UnadviseSolutionEvents(m_solutionEventsCookie);
                    m_solutionEventsCookie = 0;
                }
            }
            catch (Exception e)
            {
                RemoveVirtualProjectTrace.Record(0, e.ToString(), 0);
            }
            finally
            {
                RemoveVirtualProjectTrace.Record(0, 0);
            }
        }

        private void RegisterDebugProtocol()
        {
            // If the protocol service is missing, nothing is registered. Exceptions are not caught
            // here, so they propagate to Initialize after the finally writes its record.
            Db2vUtlxWrapper.Trace RegisterDebugProtocolTrace = new Db2vUtlxWrapper.Trace();
            RegisterDebugProtocolTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                3,
                fileName,
                0);

            try
            {
                // A missing service yields null and is handled below; a service of another type
                // would make this cast throw.
                IVsDebuggableProtocol dbgProtocol = (IVsDebuggableProtocol)GetService(typeof(IVsDebuggableProtocol));
                int hr;

                if (dbgProtocol != null)
                {
                    string prefix = DebuggerPackage.s_debugProtocolPrefix;

                    // Any failure HRESULT becomes an exception. S_OK means the prefix is already
                    // known and ends the method.
                    hr = dbgProtocol.IsProtocolDebuggable(prefix);
                    if (ErrorHandler.Failed(hr))
                        throw Marshal.GetExceptionForHR(hr);

                    // Another success code, such as S_FALSE, passes the failure check but is not
                    // S_OK, so the prefix is then added.
                    if (hr == VSConstants.S_OK)
                    {
                        // protocol already exists
                        return;
                    }
                    hr = dbgProtocol.AddDebuggableProtocol(prefix);
                    if (ErrorHandler.Failed(hr))
                        throw Marshal.GetExceptionForHR(hr);
                }
            }
            finally
            {
                RegisterDebugProtocolTrace.Record(0, 0);
            }
            
        }

        private void UnregisterDebugProtocol()
        {
            Db2vUtlxWrapper.Trace UnregisterDebugProtocolTrace = new Db2vUtlxWrapper.Trace();

            UnregisterDebugProtocolTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                3,
                fileName,
                0);

            // TryGetService yields null if the service is unavailable during shutdown; in that
            // case nothing is removed.
            IVsDebuggableProtocol dbgProtocol = this.TryGetService <IVsDebuggableProtocol>();

            if (dbgProtocol != null)
            {
                dbgProtocol.RemoveDebuggableProtocol(s_debugProtocolPrefix);
            }

            UnregisterDebugProtocolTrace.Record(0, 0);
        }

        private void RegisterDebugOutput()
        {
            // Failures are traced and swallowed so that Initialize continues.
            Db2vUtlxWrapper.Trace RegisterDebugOutputTrace = new Db2vUtlxWrapper.Trace();

            RegisterDebugOutputTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                3,
                fileName,
                0);

            try
            {
                DebugOutput.AddDebugOutput(this);
            }
            catch (Exception e)
            {
                RegisterDebugOutputTrace.Record(0, e.ToString(), 0);
            }
            finally
            {
                RegisterDebugOutputTrace.Record(0, 0);
            }
        }

        private void UnregisterDebugOutput()
        {
            // Failures are traced and swallowed so that Dispose goes on with its remaining steps.
            Db2vUtlxWrapper.Trace UnregisterDebugOutputTrace = new Db2vUtlxWrapper.Trace();

            UnregisterDebugOutputTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                3,
                fileName,
                0);

            try
            {
                DebugOutput.RemoveDebugOutput(this);
            }
            catch (Exception e)
            {
                UnregisterDebugOutputTrace.Record(0, e.ToString(), 0);
            }
            finally
            {
                UnregisterDebugOutputTrace.Record(0, 0);
            }
        }

        private bool InCmdLineMode()
        {
            // Reports false when the shell service is unavailable or the property query fails.
            // Only a successful query's boolean value is used.
            InCmdLineModeTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                3,
                fileName,
                0);

            bool retval = false;

            IVsShell vsShell = GetService(typeof(IVsShell)) as IVsShell;

            if (vsShell != null)
            {
                object retObj;

                int hr = vsShell.GetProperty((int)__VSSPROPID.VSSPROPID_IsInCommandLineMode, out retObj);

                if (ErrorHandler.Succeeded(hr))
                {
                    retval = (bool)retObj;
                }
            }

            InCmdLineModeTrace.Record(0, retval ? 1 : 0);

            return retval;
        }

        private void CreateDebugEnvironment()
        {
            // Because of the null check, repeated calls are harmless, so both service routes can
            // call this without coordinating.
            Db2vUtlxWrapper.Trace CreateDebugEnvironmentTrace = new Db2vUtlxWrapper.Trace();

            CreateDebugEnvironmentTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                3,
                fileName);

            if (m_debugEnvironment == null)
            {
                m_debugEnvironment = new DebugEnvironment();
            }

            CreateDebugEnvironmentTrace.Record(0, 0);
        }

        private bool InAutomationFunction()
        {
            // A nonzero result from IsInAutomationFunction counts as true. A missing extensibility
            // service counts as false.
            InAutomationFunctionTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                3,
                fileName,
                0);

            bool retval = false;

            IVsExtensibility vsextr = GetService(typeof(IVsExtensibility)) as IVsExtensibility;

            if (vsextr != null)
            {
                int res = 0;

                res = vsextr.IsInAutomationFunction();

                retval = (res != 0);
            }

            InAutomationFunctionTrace.Record(0, retval ? 1 : 0);

            return retval;
        }

        internal void ReportException(Exception e, ResourceID title)
        {
            // Converts the exception to an HRESULT and passes the code and message to the shell's
            // error info. A modal message box appears only in interactive use. It returns silently
            // for a cancelled save prompt, when the UI shell is missing, inside an automation
            // call, or in command-line mode.
            ReportExceptionTrace.Record(212, Db2vUtlxWrapper.Trace.ArgType.Char, 2, fileName, 0);
            int hr;
            try
            {
                hr = Marshal.GetHRForException(e);

                // A cancelled save prompt needs neither a message nor error info, so the method
                // returns before either is set.
                if (hr == VSConstants.OLE_E_PROMPTSAVECANCELLED)
                {
                    // no need to show user a message box here
                    return;
                }

                IVsUIShell vsUIShell = GetService(typeof(IVsUIShell)) as IVsUIShell;
                if (vsUIShell == null)
                {
                    return;
                }

                // Error info is set before the automation and command-line checks, so those
                // callers still receive the message through the shell.
                vsUIShell.SetErrorInfo(hr, e.Message, 0, null, null);

                if (InAutomationFunction())
                {
                    // no need to show the message box if we are in automation function visual studio will show the exception
                    return;
                }

                if (InCmdLineMode())
                {
                    // no need to show the message box we are in cmd line mode
                    return;
                }

                // The box is parented to the shell's dialog owner window, and the title resource
                // is turned into text by explicit cast.
                System.Windows.Forms.MessageBox.Show(GetDialogOwnerHwnd(), e.Message, (string)title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                ReportExceptionTrace.Record(0, 0);
            }
        }

        public string GetProductName()
        {
            // Loads string resource 135 from this package, which the shell finds by the GUID in
            // the class's Guid attribute.
            uint nameResourceID = 135;
            string name = "";
            IVsShell vsShell = this.GetService<IVsShell>();
            Guid pguidPackage = this.GetType().GUID;
            vsShell.LoadPackageString(ref pguidPackage, nameResourceID, out name);
            return name;
        }

        public System.Windows.Forms.IWin32Window GetDialogOwnerHwnd()
        {
            IVsUIShell vsUIShell = this.GetService<IVsUIShell>();
            IntPtr intPtr = IntPtr.Zero;
            // Wraps the shell's owner handle as an IWin32Window so WinForms dialogs can use it as
            // their parent.
            int hrUIwindow = vsUIShell.GetDialogOwnerHwnd(out intPtr);
            return new WindowWrapper(intPtr);
        }

        internal void WriteDebugMessage(string message)
        {
            WriteDebugMessageTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                3,
                fileName,
                0);

            // Null or empty messages are only traced. The early closing record is needed because
            // the return skips the final one.
            if (message == null || message.Length <= 0)
            {
                WriteDebugMessageTrace.Record(0, "NULL message");
                WriteDebugMessageTrace.Record(0, 0);
                return;
            }

            WriteDebugMessageTrace.Record(0, message);

            // Targets the Output window's debug pane, identified by the constant GUID. If the pane
            // cannot be obtained, the message is dropped.
            Guid pane_guid = new Guid(PaneConstants.debugPaneGuidString);
            IVsOutputWindow outWindow = (IVsOutputWindow)GetService(typeof(IVsOutputWindow));

            IVsOutputWindowPane outPane = null;
            int hr = outWindow.GetPane(ref pane_guid, out outPane);

            if (ErrorHandler.Succeeded(hr) && outPane != null)
            {
                // The thread-safe variant lets debugger threads other than the UI thread write to
                // the pane.
                outPane.OutputStringThreadSafe(message);
            }

            WriteDebugMessageTrace.Record(0, 0);
        }

        internal static string CorrectConnectionStringInConnectionXml(string connectionXml)
        {
            // The method is static, so it fetches the three data explorer services through
            // Package.GetGlobalService. It lets MVSDataHelpers rewrite the connection string
            // inside the XML through the ref argument and returns the rewritten XML.
            Db2vUtlxWrapper.Trace SettingsTrace = new Db2vUtlxWrapper.Trace();
            SettingsTrace.Record(0,
                                     Db2vUtlxWrapper.Trace.ArgType.Char,
                                     5,
                                     fileName);

            Microsoft.VisualStudio.Data.DataExplorerConnectionManager connectionManager = (Microsoft.VisualStudio.Data.DataExplorerConnectionManager)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataExplorerConnectionManager));

            Microsoft.VisualStudio.Data.DataProviderManager providerManager = (Microsoft.VisualStudio.Data.DataProviderManager)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataProviderManager));

            Microsoft.VisualStudio.Data.DataConnectionFactory connectionFactory = (Microsoft.VisualStudio.Data.DataConnectionFactory)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataConnectionFactory));

            MVSDataHelpers.CorrectConnectionStringInConnectionXml(connectionManager, providerManager, connectionFactory, ref connectionXml);

            SettingsTrace.Record(0, 0);
            
            return connectionXml;
        }

        /// <summary>
        /// Return a connection string with a password (if one was required) base on the connection string without the password
        /// required for debugging since we do not allow passwords to be passed to the debugger since that means the string could be seen on the process by a tool like top.
        /// </summary>
        /// <param name="connectionString"></param>
        public static bool ConnectionStringWithPasswordFromConnectionStringWithoutPassword(string providerName, ref string connectionString)
        {
            // Static, so the services come from Package.GetGlobalService. The string is updated
            // through ref, and the helper's boolean result is returned unchanged.
            Microsoft.VisualStudio.Data.DataExplorerConnectionManager connectionManager = (Microsoft.VisualStudio.Data.DataExplorerConnectionManager)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataExplorerConnectionManager));
            Microsoft.VisualStudio.Data.DataProviderManager providerManager = (Microsoft.VisualStudio.Data.DataProviderManager)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataProviderManager));
            Microsoft.VisualStudio.Data.DataConnectionFactory connectionFactory = (Microsoft.VisualStudio.Data.DataConnectionFactory)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataConnectionFactory));

            return MVSDataHelpers.ConnectionStringWithPasswordFromConnectionStringWithoutPassword(connectionManager, providerManager, connectionFactory, providerName, ref connectionString);
        }

        /// <summary>
        /// given a connection name, return the connection string and provider
        /// </summary>
        public static bool ConnectionStringFromConnectionName(string connectionName, out string invariantName, out string connectionString)
        {
            // Works in two steps: it looks up the named connection's provider invariant name and
            // connection string, then adds the password back for that provider. The second step
            // runs only if the first succeeded, and false from either step is returned.
            Microsoft.VisualStudio.Data.DataConnectionFactory connectionFactory = (Microsoft.VisualStudio.Data.DataConnectionFactory)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataConnectionFactory));

            Microsoft.VisualStudio.Data.DataExplorerConnectionManager connectionManager = (Microsoft.VisualStudio.Data.DataExplorerConnectionManager)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataExplorerConnectionManager));

            Microsoft.VisualStudio.Data.DataProviderManager providerManager = (Microsoft.VisualStudio.Data.DataProviderManager)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataProviderManager));

            bool ok = MVSDataHelpers.ConnectionStringFromConnectionName(connectionFactory, connectionManager, providerManager, connectionName, out invariantName, out connectionString);
            if (ok)
                ok = MVSDataHelpers.ConnectionStringWithPasswordFromConnectionStringWithoutPassword(connectionManager, providerManager, connectionFactory, invariantName, ref connectionString);
            return ok;
        }

        internal static bool ConnectionNameFromConnectionString(string connectionString, string providerName, out string connectionName)
        {
            // connectionName stays null unless two things succeed: the provider name resolves to a
            // provider GUID, and a data explorer connection matching that provider and string is
            // found. In that case it is the connection's display name.
            bool foundConnection = false;

            connectionName = null;

            Microsoft.VisualStudio.Data.DataExplorerConnectionManager connectionManager = (Microsoft.VisualStudio.Data.DataExplorerConnectionManager)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataExplorerConnectionManager));
            Microsoft.VisualStudio.Data.DataConnectionFactory connectionFactory = (Microsoft.VisualStudio.Data.DataConnectionFactory)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataConnectionFactory));
            Microsoft.VisualStudio.Data.DataProviderManager providerManager = (Microsoft.VisualStudio.Data.DataProviderManager)Package.GetGlobalService(typeof(Microsoft.VisualStudio.Data.DataProviderManager));


            Microsoft.VisualStudio.Data.DataExplorerConnection connection = null;
            Guid providerGuid = System.Guid.Empty;

            if (MVSDataHelpers.ProviderGuidFromProviderName(providerManager, providerName, out providerGuid))
            {
                if (MVSDataHelpers.FindDataExplorerConnection(connectionManager, connectionFactory, providerGuid, connectionString, out connection))
                {
                    foundConnection = true;
                    connectionName = connection.DisplayName;
                }
            }

            return foundConnection;
        }

        internal static bool RemovePassword(ref string connectionString)
        {
            Db2vUtlxWrapper.Trace RemovePasswordTrace = new Db2vUtlxWrapper.Trace();
            RemovePasswordTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                3,
                fileName);

            // The method returns true whenever it returns at all, because ok is never changed. A
            // malformed connection string throws from the builder instead.
            bool ok = true;

            System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            // Both the Password and PWD keys are removed. DbConnectionStringBuilder matches keys
            // without regard to case, and removing an absent key does nothing. For example, a
            // string holding UID=u;PWD=p keeps its UID entry and loses the PWD entry.
            builder.Remove("Password");
            builder.Remove("PWD");
            connectionString = builder.ConnectionString;

            RemovePasswordTrace.Record(0, ok ? 1 : 0);

            return ok;
        }


        /// <summary>
        /// Sets the status bar text
        /// </summary>
        /// <param name="text">String message, passed in by a localized resource</param>
        internal static void SetStatusBarText(ResourceID text)
        {
            IVsStatusbar statusBar = null;

            // Static entry point. It does nothing before any package instance exists or when the
            // status bar service is missing.
            if (s_Instance == null)
            {
                return;
            }

            statusBar = s_Instance.GetService<IVsStatusbar>();

            if (statusBar == null)
            {
                return;
            }

            statusBar.SetText((string)text);
        }

        /// <summary>
        /// Start the wait cursor
        /// </summary>
        internal static void StartWaitCursor()
        {
            // Only acts once a package instance exists.
            if (s_Instance != null)
            {
                IVsUIShell vsShell = s_Instance.GetService<IVsUIShell>();
                vsShell.SetWaitCursor();
            }
        }

        public IBM.Data.Tools.Debugger.Unified.DebuggingSession session
        {
            get
            {
                return m_session;
            }
        }

        public static void StartAnimation()
        {
            // Creates the animator on first use and reuses it afterwards, so start and stop always
            // act on the same object.
            if (s_Instance == null)
                return;

            if (null == s_Instance.m_animator)
            {
                s_Instance.m_animator = new IBM.Data.Tools.Debugger.Client.DebugAnimation();
            }

            s_Instance.m_animator.start();
        }

        public static void StopAnimation()
        {
            if (s_Instance == null)
                return;

            // Nothing to stop when the animator was never created.
            if (null == s_Instance.m_animator)
                return;

            s_Instance.m_animator.stop();
        }

        internal void ShowDebuggerTaskStatus()
        {
            // Uses the same lookup as GetTaskStatusWindowPane, then shows the pane's frame. A
            // missing pane or frame throws TaskStatusWindowPaneException, and a failed Show throws
            // the exception for its HRESULT.
            ToolWindowPane windowPane = FindToolWindow(typeof(DebuggerTaskStatusWindowPane), 0, true);
            if (windowPane == null)
            {
              throw new TaskStatusWindowPaneException();
            }

            IVsWindowFrame frame = windowPane.Frame as IVsWindowFrame;
            if (frame == null)
            {
              throw new TaskStatusWindowPaneException();
            }

            ErrorHandler.ThrowOnFailure(frame.Show());
        }

        public void ShowServerExplorer()
        {
            // Runs the shell's named command that opens the Server Explorer window, passing no
            // arguments.
            _DTE dte = this.GetService <_DTE> ();
            dte.ExecuteCommand("View.ServerExplorer", "");
        }

        /////////////////////////////////////////////////////////////////////////
        // Implementation of IVsSolutionEvents
        /////////////////////////////////////////////////////////////////////////

        #region IVsSolutionEvents Members

        public int OnAfterCloseSolution(object pUnkReserved)
        {
            // Solution events other than after-open and before-close are acknowledged with S_OK
            // and otherwise ignored.
            return VSConstants.S_OK;
        }

        public int OnAfterLoadProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pStubHierarchy, Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pRealHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterOpenProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, int fAdded)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            // When the virtual project exists, it is added to the newly opened solution and the
            // add's HRESULT is returned to the shell. With no project the event just returns S_OK.
            Db2vUtlxWrapper.Trace OnAfterOpenSolutionTrace = new Db2vUtlxWrapper.Trace();
            OnAfterOpenSolutionTrace.Record(0,
                Db2vUtlxWrapper.Trace.ArgType.Char,
                2,
                fileName,
                0);

            int hr = VSConstants.S_OK;

            try
            {
                if (m_hierarchy != null)
                {
                    IVsSolution solution = this.GetService <IVsSolution> ();
                    hr = solution.AddVirtualProject(m_hierarchy, (uint)__VSADDVPFLAGS.ADDVP_ExcludeFromSCC);
                }

                return hr;
            }
            catch (Exception e)
            {
                OnAfterOpenSolutionTrace.Record(0, e.ToString(), 0);
                throw;
            }
            finally
            {
                OnAfterOpenSolutionTrace.Record(0, 0);
            }
        }

        public int OnBeforeCloseProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, int fRemoved)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeCloseSolution(object pUnkReserved)
        {
            // Takes the virtual project out of the closing solution without closing its hierarchy,
            // so m_hierarchy stays usable and OnAfterOpenSolution can add it again.
            IVsSolution solution = this.GetService <IVsSolution> ();
            solution.RemoveVirtualProject(this.m_hierarchy, (uint)__VSREMOVEVPFLAGS.REMOVEVP_DontCloseHierarchy);
            return VSConstants.S_OK;
        }

        public int OnBeforeUnloadProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pRealHierarchy, Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pStubHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnQueryCloseProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        public int OnQueryUnloadProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        #endregion

        #region IDebugOutput

        public void outputDebugString(string Message)
        {
            // IDebugOutput entry point. It forwards to WriteDebugMessage, which drops null or
            // empty messages.
            WriteDebugMessage(Message);
        }
        #endregion
    }
}
