using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Net;
using System.Threading;
using EnvDTE;
using VSLangProj;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

using IBM.Data.DB2;
using IBM.Data.Informix;

using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Payload;
using IBM.Data.Tools.Debugger.ClientSocket;
using IBM.Data.Tools.Debugger.Unified.Client;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Package.Common;
using IBM.Data.Tools.Utilities.Control;
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.Debugger.Unified.VS8;

namespace IBM.Data.Tools.Debugger.Unified
{
    [ComVisible(false)]
    public class ApplicationDebugLaunch : IVsDebuggerEvents
    {
        private DebuggingSettings m_settings;
        private UnifiedDebugger m_debugger;
        private string m_debuggerName;
        private IDaemonManager m_daemonManager;
        private uint m_dwDebuggerEventsCookie = 0;
        private ConnectionPool m_connectionPool;
        private EventWaitHandle m_stopEvent = null;
        private string m_connectionPoolName;
        private string m_transactionName;
        private object m_lock = new object();
        private DebugEnvironment m_environment;

        internal ApplicationDebugLaunch()
        {
            m_environment = DebuggerPackage.s_Instance.TryGetService<IDebugEnvironment>() as DebugEnvironment;
        }

        //-----------------------------------------------------------------------------------
        // FUNCTION:   LaunchDebugger
        //
        // Arguments:
        //     - vsProc                    : A Visual Studio Server Explorer container which holds the current connection.
        //     - connectionMap             : A map of all available connections to be sent to the SQL Payload.
        //     - flags                     : Debug launch flags to be used when starting the debugger.
        //     - sessionManagerConnectionName  : Name of the debugger session connection.
        //     - sessionManagerPort        : Port to be used by the Debug Session Manager, not including the SSL port offset.
        //     - project                   : Project containing the user payload.
        //     - sessionManagerHost        : Host of the Debug Session Manager, or null to look it up from the connection.
        //
        // Description: 
        //
        //   1) This function has 2 main purposes:
        //     - Uses the client libraries to initialize the Debug Session Manager and create
        //         a session.
        //     - Uses the DTE interface to dynamically create a project file and starts debugging
        //         on the routine set in the client libraries using default options.
        //
        //-----------------------------------------------------------------------------------

        [DB2TraceFunction(TraceDebugger = true, TraceVerboseDebugger = false, TraceErrorDebugger = true, TraceWarnDebugger = true)]
        public void LaunchDebugger(VSProc vsProc, ConnectionMap connectionMap, uint flags, string sessionManagerConnectionName, ushort sessionManagerPort, Project project, string sessionManagerHost)
        {
            try
            {
                DebuggerPackage.StartWaitCursor();
                DebuggerPackage.s_Instance.ShowServerExplorer();
                string dataProvider = vsProc.VsConnectionInst.DataConn.InvariantName;

                string sessionManagerHostname = "";

                ushort debugDaemonPort = 0;
                ushort traceLevel = 0;

                m_settings = null;
                m_daemonManager = null;
                m_dwDebuggerEventsCookie = 0;
                m_connectionPool = null;
                m_stopEvent = null;

                // Get connection

                string sessionManagerConnectionString = DebugLaunchHelpers.ConnectionStringFromConnectionName(sessionManagerConnectionName);
                m_connectionPool = new ConnectionPool(sessionManagerConnectionString, dataProvider);

                // Get the host

                if (sessionManagerHost == null || sessionManagerHost.Trim().Length <= 0)
                {
                    sessionManagerHostname = UnifiedDebugLaunch.getDebugDaemonHost(sessionManagerConnectionString);
                }
                else
                {
                    sessionManagerHostname = sessionManagerHost.Trim();

                    // Resolve the given host to an IPv4 address

                    try
                    {
                        IPAddress[] addresses = Dns.GetHostAddresses(sessionManagerHostname);
                        for (int i = 0; i < addresses.Length; i++)
                        {
                            if (addresses[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                sessionManagerHostname = addresses[i].ToString();
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                if (sessionManagerHostname == null)
                {
                    throw new Exception(CNLS.loadString(ResourceStrings.DaemonHostNotFound));
                }

                // Replace the local host name by an IPv4 address of this machine

                try
                {
                    if (sessionManagerHostname.Trim().Equals(ResourceStrings.LocalHostName))
                    {
                        IPAddress[] localAddresses = Dns.GetHostAddresses(Dns.GetHostName());
                        for (int i = 0; i < localAddresses.Length; i++)
                        {
                            if (localAddresses[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                sessionManagerHostname = localAddresses[i].ToString();
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }

                DebuggingSettings.DefaultDaemonHost = sessionManagerHostname;

                // Get the port

                if (sessionManagerPort != 0)
                {
                    debugDaemonPort = sessionManagerPort;
                }
                else
                {
                    debugDaemonPort = 4553;
                }

                DebuggingSettings.DefaultDaemonPort = debugDaemonPort;

                // Create the debugging settings

                m_settings = DebugLaunchHelpers.CreateDebuggingSettings(vsProc.VsConnectionInst.GetXml(), ResourceStrings.ApplicationLaunchName, sessionManagerConnectionString, sessionManagerPort, ResourceStrings.ApplicationLaunchOptions);
                m_settings.setDebuggerDaemonHost(sessionManagerHostname);
                m_settings.setDebuggerDaemonPort(debugDaemonPort);
                traceLevel = m_settings.getTraceLevel();

                // Initialize the daemon manager

                if (m_daemonManager == null)
                {
                    m_daemonManager = DaemonManagerFactoryUD.CreateDaemonManager(ref m_settings);
                }

                if (m_daemonManager is ILookupDaemonHost && !UnifiedDebugLaunch.isSocketValid(sessionManagerHostname, debugDaemonPort))
                {
                    return;
                }

                // Add the settings object to the debug info

                m_settings.setDebugInfoString(
                    String.Format(ResourceStrings.UnifiedModeInformation,
                    sessionManagerHostname, debugDaemonPort, traceLevel));

                // Create a connection pool
                m_connectionPoolName = Guid.NewGuid().ToString(ResourceStrings.UnifiedDebugger);
                ObjectMap.RegisterObject(m_connectionPoolName, m_connectionPool);

                // Save the name in the settings object.
                m_settings.setConnectionPoolName(m_connectionPoolName);

                // Create the stop session event
                string eventName = m_settings.getStopEventName();

                m_stopEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);

                // Start Daemon
                DebugLaunchHelpers.startDaemonManager(ref m_daemonManager, ref m_settings);

                // Create a new debugger instance
                m_debugger = new UnifiedDebugger(m_settings, m_connectionPool);

                // Create the debugger name
                m_debuggerName = Guid.NewGuid().ToString(ResourceStrings.UnifiedDebugger);
                ObjectMap.RegisterObject(m_debuggerName, m_debugger);

                // Save the name in the settings object.
                m_settings.setDebuggerName(m_debuggerName);

                // Initialize the debugger
                m_debugger.AddRef();
                m_debugger.Initialize();

                // Create the transaction name and store it in the settings object
                m_transactionName = Guid.NewGuid().ToString(ResourceStrings.UnifiedDebugger);
                ObjectMap.RegisterObject(m_transactionName, m_debugger.ClientTransaction);

                m_settings.setTransactionName(m_transactionName);

                // Create a debugging session

                try
                {
                    StartDebugger(m_settings, connectionMap, flags, project);
                }
                catch (Exception)
                {
                    m_debugger.Release();
                    if (m_dwDebuggerEventsCookie != 0)
                    {
                        DebuggerPackage.s_Instance.GetService<IVsDebugger>().UnadviseDebuggerEvents(m_dwDebuggerEventsCookie);
                        m_dwDebuggerEventsCookie = 0;
                    }
                    DebugLaunchHelpers.stopDaemonManager(ref m_daemonManager);
                    throw;
                }
            }
            catch (Exception ex)
            {
                DebuggerPackage.s_Instance.ReportException(ex, ResourceIDs.StepIntoExceptionCaption);
            }
        }

        //-----------------------------------------------------------------------------------
        // FUNCTION:   StartDebugger
        //
        // Arguments:
        //     - settings                 : the debug launch settings data.
        //     - connectionMap            : A map of all available connections to be sent to the SQL Payload.
        //     - flags                    : Debug launch flags to be used when starting the debugger.
        //     - project                  : Project containing the user payload.
        //
        // Description: 
        //
        //    1) Starts the session and creates the virtual project
        //    2) Reads the debug options of the active project configuration and builds
        //         the debug target information
        //    3) Calls LaunchDebugTargets2 to start a new debugging session.
        //
        //-----------------------------------------------------------------------------------
        [DB2TraceFunction(TraceDebugger = true, TraceVerboseDebugger = false, TraceErrorDebugger = true, TraceWarnDebugger = true)]
        private void StartDebugger(DebuggingSettings settings, ConnectionMap connectionMap, uint flags, Project project)
        {
            int hr;
            string strStartProgram;
            string strStartURL;
            string strExecutablePath;
            string strWorkingDirectory;
            prjStartAction startAction;

            try
            {
                // Start the session to enable collection of .Net information

                DebuggerPackage.s_Instance.session.StartSession(settings, connectionMap);

                IVsDebugger debugger = DebuggerPackage.s_Instance.GetService<IVsDebugger>();

                if (debugger == null)
                {
                    throw new NullReferenceException();
                }

                System.Reflection.Assembly vhost = System.Reflection.Assembly.LoadFile(System.IO.Path.Combine(VSHelperFncs.GetToolsInstallPath(), ResourceStrings.VHostAssemblyFile));
                DebuggerPackage.s_Instance.CreateVirtualProject();

                Configuration config = project.ConfigurationManager.ActiveConfiguration;

                bool fScript = (bool)config.Properties.Item(ResourceStrings.EnableScriptDebuggingCheckBox).Value;
                bool fAspxScript = (bool)config.Properties.Item(ResourceStrings.EnableAspxDebuggingCheckBox).Value;
                bool fSql2k = (bool)config.Properties.Item(ResourceStrings.EnableSqlServerDebuggingCheckBox).Value;
                bool fNative = (bool)config.Properties.Item(ResourceStrings.EnableNativeCodeDebuggingCheckBox).Value;
                bool remoteDebugging = (bool)config.Properties.Item(ResourceStrings.EnableRemoteDebuggingCheckBox).Value;
                startAction = (prjStartAction)config.Properties.Item(ResourceStrings.StartActionRegKey).Value;

                string strStartParams = config.Properties.Item(ResourceStrings.DebugCommandLine).Value as string;

                object objLaunchOp = config.Properties.Item(ResourceStrings.LaunchOperationRegKey).Value;

                string strExternalProgram = config.Properties.Item(ResourceStrings.ExternalProgramRegKey).Value as string;
                strStartURL = config.Properties.Item(ResourceStrings.StartURLRegKey).Value as string;
                bool fStartBrowserParams = (bool)config.Properties.Item(ResourceStrings.StartBrowserParams).Value;

                strWorkingDirectory = config.Properties.Item(ResourceStrings.StartWorkingDirectoryRegKey).Value as string;
                bool fVHost = (bool)config.Properties.Item(ResourceStrings.EnableVirtualHostDebuggingCheckBox).Value;
                strStartProgram = config.Properties.Item(ResourceStrings.StartProgramRegKey).Value as string;

                string strWorkingDir = project.Properties.Item(ResourceStrings.LocalPath).Value as string;
                string strTargetFileName = project.Properties.Item(ResourceStrings.DllName).Value as string;
                object objProjectCommandLine = project.Properties.Item(ResourceStrings.DebugCommandLine).Value;

                // Remote and virtual host debugging are not supported

                if (remoteDebugging)
                {
                    throw new RemoteDebuggingException();
                }

                if (fVHost)
                {
                    throw new VHostDebuggingException();
                }

                switch (startAction)
                {
                    case prjStartAction.prjStartActionProject:
                        strExecutablePath = System.IO.Path.Combine(System.IO.Path.Combine(strWorkingDir, strStartProgram), strTargetFileName);
                        break;

                    case prjStartAction.prjStartActionProgram:
                        strExecutablePath = strExternalProgram;
                        break;

                    case prjStartAction.prjStartActionURL:
                        strExecutablePath = strStartURL;
                        break;

                    default:
                        strExecutablePath = "";
                        break;
                }

                // Use the output directory when no working directory is set
                if (strWorkingDirectory == null || strWorkingDirectory.Length == 0)
                {
                    strWorkingDirectory = System.IO.Path.Combine(strWorkingDir, strStartProgram);
                }

                // Specify the debugging engines
                // .Net must be the first engine

                Guid idUnifiedDebugger = new System.Guid(ResourceStrings.Unified_Debugger_Engine);
                Guid clsidNetDebugger = VSConstants.CLSID_ComPlusOnlyDebugEngine;

                List<Guid> debugEngines = new List<Guid>();
                debugEngines.Add(clsidNetDebugger);
                debugEngines.Add(idUnifiedDebugger);

                // Mixed mode debugging is not supported

                if (fScript)
                {
                    throw new ScriptDebuggingException();
                }

                if (fAspxScript)
                {
                    throw new ScriptDebuggingException();
                }

                if (fNative)
                {
                    throw new NativeDebuggingException();
                }

                if (fSql2k)
                {
                    throw new SQLServerDebuggingException();
                }

                Guid[] vguidArray = debugEngines.ToArray();

                IntPtr bufDebugEngines = IntPtr.Zero;

                if (vguidArray.Length > 0)
                {
                    int guidBytes = vguidArray[0].ToByteArray().Length;

                    bufDebugEngines = Marshal.AllocHGlobal(vguidArray.Length * guidBytes);

                    int ptr = bufDebugEngines.ToInt32();

                    for (int i = 0; i < vguidArray.Length; ++i)
                    {
                        byte[] guidByteArray = vguidArray[i].ToByteArray();

                        for (int j = 0, ptrOffset = 0; j < guidBytes; ++j, ++ptrOffset)
                        {
                            Marshal.WriteByte((IntPtr)(ptr + ptrOffset), guidByteArray[j]);
                        }
                        ptr += guidBytes;
                    }
                }

                VsDebugTargetInfo2 vtarg2 = new VsDebugTargetInfo2();
                int targSize = 124;//SIZEOF_VsDebugTargetInfo2;

                vtarg2.cbSize = (uint)targSize;
                vtarg2.dlo = (uint)DEBUG_LAUNCH_OPERATION.DLO_CreateProcess;
                vtarg2.LaunchFlags = flags;
                vtarg2.bstrRemoteMachine = null;
                vtarg2.bstrExe = strExecutablePath;
                vtarg2.bstrArg = strStartParams;
                vtarg2.bstrCurDir = strWorkingDirectory;
                vtarg2.bstrEnv = null;
                vtarg2.guidLaunchDebugEngine = clsidNetDebugger;
                vtarg2.dwDebugEngineCount = (uint)vguidArray.Length;
                vtarg2.pDebugEngines = bufDebugEngines;
                vtarg2.guidPortSupplier = Guid.Empty; //The GUID of the port supplier to use for the launch. 
                //  If the guidPortSupplier member is Guid.Empty, the debugger automatically uses the Local Windows Debugger port supplier.
                vtarg2.bstrPortName = null;
                vtarg2.bstrOptions = null;
                vtarg2.hStdInput = IntPtr.Zero;
                vtarg2.hStdOutput = IntPtr.Zero;
                vtarg2.hStdError = IntPtr.Zero;
                vtarg2.fSendToOutputWindow = false; // Send remote stdout/stderr to the Output window.  Default false.
                vtarg2.dwProcessId = 0;	// Default 0, as we're creating a new process.
                vtarg2.pUnknown = null;
                vtarg2.guidProcessLanguage = Guid.Empty;
                vtarg2.dwReserved = 0;

                // Subscribe to debug mode events
                AdviseDebugEvents(debugger);
                IntPtr vtarget = Marshal.AllocHGlobal(targSize);
                IntPtr pReleaseIntPtr = vtarget;

                Marshal.StructureToPtr(vtarg2, pReleaseIntPtr, false);

                IVsDebugger2 debugger2 = (IVsDebugger2)debugger;

                ITaskManager taskMgr = DebuggerPackage.s_Instance.GetService<ITaskManager>();

                if (taskMgr != null)
                {
                    taskMgr.AddTask(new DebugModeChangeTask(ResourceIDs.StartingDebugger, DBGMODE.DBGMODE_Break));
                }

                if (m_environment != null)
                {
                    m_environment.ChangeDebugState(DebugState.DebugStart);
                }

                hr = debugger2.LaunchDebugTargets2(1, vtarget);
                if (Microsoft.VisualStudio.ErrorHandler.Failed(hr))
                {
                    if (m_environment != null)
                    {
                        m_environment.ChangeDebugState(DebugState.DebugEnd);
                    }
                }

                if (pReleaseIntPtr != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(pReleaseIntPtr, typeof(VsDebugTargetInfo2));
                    pReleaseIntPtr = IntPtr.Zero;
                }

                if (vtarget != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(vtarget);
                    vtarget = IntPtr.Zero;
                }

                if (bufDebugEngines != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(bufDebugEngines);
                    bufDebugEngines = IntPtr.Zero;
                }

                if (Microsoft.VisualStudio.ErrorHandler.Failed(hr))
                {
                    throw Marshal.GetExceptionForHR(hr);
                }
            }
            catch (Exception ex)
            {
                // Stop debugging if the failed launch left the debugger running.
                try
                {
                    _DTE dte = DebuggerPackage.s_Instance.GetService<_DTE>();

                    EnvDTE.Debugger _dbg2 = dte.Debugger;

                    if (_dbg2.CurrentMode != dbgDebugMode.dbgDesignMode)
                    {
                        _dbg2.TerminateAll();
                    }
                }
                catch (Exception)
                {
                }

                throw ex;
            }
        }

        //------------------------------------------------------------------
        // FUNCTION:   AdviseDebugEvents
        //
        // Arguments:
        //     - debugger : Visual Studio debugger interface.
        //
        // Description:
        //
        // 1) Connect to the Visual Studio Debugger via the IVsDebuggerEvents interface
        //          so that this object receives the debug mode changes
        //
        // Returns
        //     - the result of the advise call, or E_POINTER when there is no debugger
        //
        //------------------------------------------------------------------
        [DB2TraceFunction(TraceDebugger = true, TraceVerboseDebugger = false, TraceErrorDebugger = true, TraceWarnDebugger = true)]
        internal int AdviseDebugEvents(IVsDebugger debugger)
        {
            int hr;

            if (debugger != null)
            {
                hr = debugger.AdviseDebuggerEvents(this, out m_dwDebuggerEventsCookie);
            }
            else
            {
                hr = VSConstants.E_POINTER;
            }

            return hr;
        }

        //-----------------------------------------------------------------------------------
        // FUNCTION:   OnModeChange
        //
        // Arguments:
        //     - dbgmodeNew : debugge mode data.
        //
        // Description: 
        //
        // 	1) When debugging returns to design mode, ends the debug session and releases
        //     the debugger, the daemon manager and the event subscription.
        //
        //-----------------------------------------------------------------------------------
        [DB2TraceFunction(TraceDebugger = true, TraceVerboseDebugger = false, TraceErrorDebugger = true, TraceWarnDebugger = true)]
        public int OnModeChange(DBGMODE dbgmodeNew)
        {
            int hr = VSConstants.S_OK;

            try
            {
                if (m_dwDebuggerEventsCookie == 0)
                {
                    return hr;
                }

                if ((dbgmodeNew & ~DBGMODE.DBGMODE_Enc) != DBGMODE.DBGMODE_Design)
                {
                    return hr;
                }

                // Change the state to DebugEnd

                if (m_environment != null)
                {
                    m_environment.ChangeDebugState(DebugState.DebugEnd);
                }

                // Clean the ADO.NET provider of the debug flag

                try
                {
                    DB2ConnPool.SetDebugInfo("");
                    DB2ConnPool.SetDebugInfo(null);

                    IfxConnPool.SetDebugInfo("");
                    IfxConnPool.SetDebugInfo(null);
                }
                catch
                {
                }

                // Stop listening to the debugger events

                if (m_dwDebuggerEventsCookie != 0)
                {
                    IVsDebugger debugger = DebuggerPackage.s_Instance.GetService<IVsDebugger>();

                    if (debugger != null)
                    {
                        hr = debugger.UnadviseDebuggerEvents(m_dwDebuggerEventsCookie);
                        m_dwDebuggerEventsCookie = 0;
                    }
                    else
                    {
                        hr = VSConstants.E_FAIL;
                    }
                }

                if (m_stopEvent != null)
                {
                    m_stopEvent.Set();
                }

                // End the client session and release the debugger

                if (m_debugger != null)
                {
                    try
                    {
                        string strHost = m_settings.getDebuggerDaemonHost();
                        int nPort = m_settings.getDebuggerDaemonPort();
                        string clientName = m_settings.getClientID();

                        if (clientName != null)
                        {
                            DebuggerPackage.SetStatusBarText(ResourceIDs.StatusStoppingSession);
                            if (m_stopEvent != null)
                            {
                                m_stopEvent.Set();
                            }
                            m_debugger.EndClientSession(clientName, strHost, nPort);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.Write(ex.ToString());
                    }

                    if (m_debugger.Release() == 0)
                    {
                        m_debugger = null;
                    }
                }

                if (m_stopEvent != null)
                {
                    m_stopEvent.Close();
                    m_stopEvent = null;
                }

                // Clean up the Daemon Manager and debug closure of the debug port sockets

                try
                {
                    if (m_daemonManager != null)
                    {
                        DebugLaunchHelpers.stopDaemonManager(ref m_daemonManager);
                    }
                }
                catch (Exception ex)
                {
                    Debug.Write(ex.ToString());
                }

                DebuggerPackage.SetStatusBarText(ResourceIDs.StatusNotRunning);

                lock (m_lock)
                {
                    DebuggerPackage.s_Instance.session.EndSession();
                }

                DebuggerPackage.s_Instance.session.EndSession();
            }
            catch (Exception e)
            {
                hr = Marshal.GetHRForException(e);
            }

            return hr;
        }
    }
}
