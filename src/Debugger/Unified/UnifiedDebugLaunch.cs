/*
 * Starts and tears down a stored-routine debug session inside Visual Studio for a routine reached
 * through a provider connection. LaunchDebugger checks the names and the debugger mode, clears the
 * previous session's fields, resolves the debug daemon host, builds the DebuggingSettings and
 * opens a connection tagged with debug info. It then shows the options dialog, runs the prescript,
 * starts the client session and calls StartDebugger, which hands a packed launch block to the
 * IVsDebugger. Finally it calls run, which starts the routine as an asynchronous task. The task
 * callbacks show results and messages and, in TaskCompleted, end the transaction. OnModeChange,
 * registered through AdviseDebugEvents before the launch, ends the client session and stops the
 * daemon manager once Visual Studio returns to design mode; m_lock guards the fields these
 * callbacks share with the launching thread.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;

using IBM.Data.Tools.Extension.Common;
using IBM.Data.Tools.Extension.Common.Exception;

using IBM.Data.DB2;
using IBM.Data.Informix;
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Package.Common;
using IBM.Data.Tools.Task.Common;
using Microsoft.VisualStudio.VSHelp;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.Debugger.Unified.Client;



namespace IBM.Data.Tools.Debugger.Unified
{
    /// <summary>
    /// Launches a debug session for a validated, connected <see cref="IBM.Data.Tools.Provider.Common.VSProc"/>:
    /// it prepares the session manager, starts the Visual Studio debug engine and then runs the routine
    /// while the user steps through the code in the debugger.
    /// </summary>
    [ComVisible(true)]
    [AutomationProxy(true)]
    [Guid("0bc39053-4c1c-4a4b-8523-779af42b5ebe")]
    public class UnifiedDebugLaunch : TaskListener, IDebugLaunchUnified, IVsDebuggerEvents
    {
        /// <summary>
        /// Trace scope passed to the TraceEntry, TraceData and TraceExit calls of this class; the
        /// FncEntry and FncData calls take plain numbers instead.
        /// </summary>
        private const VsaiDB2Trace.TraceScope traceDebugger = VsaiDB2Trace.TraceScope.DEBUGGER;

        // Container for data set viewer
	    private DataSetViewer m_dataSetViewer;

		/// <summary>
		/// Static, so it is shared by all instances; LaunchDebugger sets it right after the length
		/// check and before the schema and specific-name checks, so a launch that fails later still
		/// leaves its name here.
		/// </summary>
		public static string ProcedureName;
		/// <summary>
		/// Static copy of the schema. LaunchDebugger later passes this static field, not its own
		/// parameter, to setRoutineSchema, so both hold the same value during a launch.
		/// </summary>
		public static string ProcedureSchema;
		/// <summary>
		/// Static connection moniker built in LaunchDebugger: the provider connection string passes
		/// through five resource search/replace pairs in order, and then the separator resource and
		/// the invariant name are appended.
		/// </summary>
		public static string monikConstr;
	    // Container for Procedure Execution Options
	    private ProcedureOptions m_procedureOptions;

	    // Container for DB2 Debugging Settings
	    private DebuggingSettings m_settings;

	    // Container for debug information
	    private String m_debugInfo;

	    // flag indicating whether or not we have been signaled to stop
	    private bool m_stopped = false;

	    // The connection that the user is working with
	    private DbConnection m_spConnection;

	    // The transaction
	    private DbTransaction m_spTransaction;

	    // Container for debugger object
	    private UnifiedDebugger m_debugger;

	    // Container for daemon manager
	    private IDaemonManager m_daemonManager;

        // cookie for session debug events
        private uint m_dwDebuggerEventsCookie = 0; // VSCOOKIE_NIL

	    // data set generated from results
        private DataSet m_dataSet;

	    // name of procedure
        private String m_schemaName;

	    // name of routine
        private String m_procedureName;

	    // name of current specific name in use
        private String m_specificName;

	    // connection pool for debugger
        private ConnectionPool m_connectionPool;

	    // The executing command
	    private DbCommand m_executingCommand;

	    // An event object, signaled when something wants the session to be manually aborted
	    private EventWaitHandle m_stopEvent;

	    // name of the transaction object
	    private String m_transactionName;

	    // name of the connection pool object
	    private String m_connectionPoolName;

	    // the task executing the routine
	    private TaskExecuteRoutine m_task;

	    // the debugger environment container
	    private DebugEnvironment m_environment;

	    /// <summary>
	    /// Monitor used by the launch thread and the task and debugger callbacks around m_stopped,
	    /// m_executingCommand, m_dataSet, m_task, the stop event and the transaction name. Monitor
	    /// locks are reentrant, so TaskCompleted can take it twice on one thread.
	    /// </summary>
	    private Object m_lock = new Object();
	    /// <summary>
	    /// File name handed to every TraceEntry call in this class.
	    /// </summary>
	    private static String fileName = "UnifiedDebugLaunch.cs";
	    

	    /// <summary>
	    /// Internal, so only this assembly creates launchers.
	    /// </summary>
	    internal UnifiedDebugLaunch()
	    {
		    // The as cast leaves m_environment null if the service is missing or is some other
		    // IDebugEnvironment, so every later use checks for null before changing the debug
		    // state.
		    m_environment = DebuggerPackage.s_Instance.TryGetService<IDebugEnvironment>() as DebugEnvironment;
	    }

        /// <summary>
        /// Runs the whole launch on the calling thread: validation, host resolution, settings,
        /// connection, options dialog, prescript, client session, debug engine start and routine
        /// execution. Failures after the early length check go to the catch at the end, which
        /// reports them through ReportException, so the method does not rethrow them.
        /// </summary>
        public void LaunchDebugger(VSProc vsProc,
		                String procedureName,
		                String procedureSchema,
		                String specificName,
		                String version)
	    {
		    VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.LaunchDebugger);
		    VsaiDB2Trace.FncEntry(6);

		    // Rejects the launch only when both trimmed names exceed 39 characters. A 45-character
		    // procedure name with an 18-character specific name passes. This runs before the try
		    // block, so a null name raises NullReferenceException to the caller instead of being
		    // reported.
		    if ((procedureName.Trim().Length > 39) && (specificName.Trim().Length > 39))
		    {
			    MessageBox.Show(CNLS.loadString(Resources.RoutineNameTooLong), CNLS.loadString(Resources.RoutineNameTooLongCaption));
			    return;
		    } //if (name too long)
		    // The statics are set before any further validation, so a later failure leaves this
		    // procedure's name and schema in them.
		    ProcedureName = procedureName;
		    ProcedureSchema = procedureSchema;

		    try
		    {
			    DebuggerPackage pkg = DebuggerPackage.s_Instance;
			    IPersistSessionManagerConfiguration smconfig;
			    // The session-manager configuration supplies the daemon host, the port and the
			    // optional connection name used to choose the daemon below.
			    smconfig = pkg.GetService<IPersistSessionManagerConfiguration>();

			    // The missing schema and missing specific-name exceptions are caught by the outer
			    // catch and shown to the user through ReportException.
			    if ((procedureSchema == null) || (procedureSchema == ""))
			    {
				    throw new SchemaNameNotSpecifiedException();
			    }
			    if ((specificName == null) || (specificName == ""))
			    {
				    throw new SpecificNameNotSpecifiedException();
			    }

			    DebuggerPackage.StartWaitCursor();
			    // The connection string and invariant name of the routine's own connection feed
			    // the new ConnectionPool, the moniker string and the choice between the DB2 and
			    // Informix pools.
			    String connString = vsProc.VsConnectionInst.DataConn.ConnString;
			    String invariantName = vsProc.VsConnectionInst.DataConn.InvariantName;
			    String debugDaemonHost = smconfig.DebugDaemonHost;
			    ushort debugDaemonPort = smconfig.Port;

			    IVsDebugger vsDebugger = pkg.GetService<IVsDebugger>();
			    DBGMODE[] mode = new DBGMODE[1];
			    // GetMode fills the single element of the array. The Enc flag is masked off so
			    // that, for example, Run combined with Enc still compares equal to Run.
			    vsDebugger.GetMode(mode);
			    mode[0] = mode[0] & ~DBGMODE.DBGMODE_Enc;
			    // A session can only start while Visual Studio is neither running nor at a break;
			    // otherwise the launch stops with DebuggerAlreadyRunningException.
			    if ((mode[0] == DBGMODE.DBGMODE_Run) || (mode[0] == DBGMODE.DBGMODE_Break))
			    {
				    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.LaunchDebugger, 0, mode[0].ToString());
				    throw new DebuggerAlreadyRunningException();
			    } //if (debugger already running)

			    // Reset the state left from a previous session
			    m_procedureOptions = null;
			    // Clearing these fields discards the previous session's state, so nothing from an
			    // earlier run leaks into this one.
			    m_settings = null;
			    m_debugInfo = null;
			    m_stopped = false;
			    m_spConnection = null;
			    m_spTransaction = null;
			    // Nulling the daemon manager here makes the factory call below create a new
			    // manager on each launch.
			    m_daemonManager = null;
			    m_dwDebuggerEventsCookie = 0;
			    m_dataSet = null;
			    m_schemaName = null;
			    m_procedureName = null;
			    m_specificName = null;
			    // The pool from the previous session is disposed before a new one replaces it.
			    if (m_connectionPool != null)
			    {
				    m_connectionPool.Dispose();
				    m_connectionPool = null;
			    } //if (m_connectionPool != null)
			    m_executingCommand = null;
			    m_stopEvent = null;
			    // Unregisters the previous session's client transaction from ObjectMap, so its
			    // name no longer resolves to that object.
			    if (m_transactionName != null)
			    {
				    ObjectMap.UnregisterObject (m_transactionName);
				    m_transactionName = null;
			    } //if (m_transactionName != null)

			    m_procedureName = procedureName;
			    m_schemaName = procedureSchema;
			    m_specificName = specificName;
			    // Each launch gets its own pool over the routine's connection string and provider;
			    // the pool is registered in ObjectMap later and passed to UnifiedDebugger.
			    m_connectionPool = new ConnectionPool(connString, invariantName);
			    monikConstr = connString;
			    // The five Replace calls run in a fixed order on the evolving string, so each
			    // later search sees the output of the earlier ones.
			    monikConstr = monikConstr.Replace(Resources.MonikerSearch1, Resources.MonikerReplace1);
			    monikConstr = monikConstr.Replace(Resources.MonikerSearch2, Resources.MonikerReplace2);
			    monikConstr = monikConstr.Replace(Resources.MonikerSearch3, Resources.MonikerReplace3);
			    monikConstr = monikConstr.Replace(Resources.MonikerSearch4, Resources.MonikerReplace4);
			    monikConstr = monikConstr.Replace(Resources.MonikerSearch5, Resources.MonikerReplace5);
			    monikConstr = monikConstr + Resources.MonikerInvariantNameSeparator + invariantName;
			    // Built on the launching thread; the viewer creates its window handle in its
			    // constructor, so later result sets are marshalled back to this thread.
			    m_dataSetViewer = new DataSetViewer();

			    String connectionName = smconfig.ConnectionName;
			    String sessionManagerConnectionString = null;
			    String daemonHost = null;
			    ushort daemonPort = 0;

			    // Picks the daemon in three ways. An explicitly configured host is resolved to its
			    // first IPv4 address. Otherwise the host is parsed from the named session-manager
			    // connection, or else from the routine's own connection string. Only the first way
			    // leaves sessionManagerConnectionString null.
			    if (debugDaemonHost.Trim().Length > 0)
			    {
				    daemonHost = debugDaemonHost.Trim();
				    daemonPort = debugDaemonPort;
				    try
				    {
					    // If resolution fails or finds no IPv4 address, the empty catch keeps the
					    // trimmed host name exactly as configured.
					    System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses(daemonHost);
					    for (int i = 0; i < addresses.Length; i++)
					    {
						    if (addresses[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
						    {
							    daemonHost = addresses[i].ToString();
							    break;
						    } //if (addresses[i].AddressFamily == AddressFamily.InterNetwork)
					    } //for (int i=0; i<addresses.Length; i++)
				    }
				    catch (Exception)
				    {
				    }
			    } //if (debugDaemonHost.Trim().Length > 0)
			    else if ((connectionName != null) && (connectionName.Trim().Length > 0))
			    {
				    // The named connection is turned into a connection string, and the host is
				    // parsed from it; getDebugDaemonHost returns null when that string lacks the
				    // host marker.
				    sessionManagerConnectionString = DebugLaunchHelpers.ConnectionStringFromConnectionName(connectionName);
				    debugDaemonHost = getDebugDaemonHost(sessionManagerConnectionString);
				    debugDaemonPort = smconfig.Port;
				    daemonHost = debugDaemonHost;
				    daemonPort = smconfig.Port;
			    } //else if (connection name given)
			    else
			    {
				    // Without a configured host or connection name, the routine's own connection
				    // string is parsed for the daemon host and also acts as the session-manager
				    // connection string.
				    debugDaemonHost = getDebugDaemonHost(connString);
				    debugDaemonPort = smconfig.Port;
				    daemonHost = debugDaemonHost;
				    daemonPort = smconfig.Port;
				    sessionManagerConnectionString = connString;
			    } //else part of if (debugDaemonHost.Trim().Length > 0)

			    // daemonHost is null only when getDebugDaemonHost found no marker; the exception
			    // reaches the outer catch and is reported with the localized message.
			    if (daemonHost == null)
			    {
				    throw new Exception(CNLS.loadString(Resources.DebugDaemonHostNotFound));
			    } //if (daemonHost == null)

			    try
			    {
				    // A local-host literal is swapped for this machine's first IPv4 address, so
				    // the IPAddress.Parse in isSocketValid and the debug-info string get a numeric
				    // address. Resolution errors are ignored and leave the value unchanged.
				    if (daemonHost.Trim().Equals(Resources.LocalHost))
				    {
					    System.Net.IPAddress[] hosts = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
					    for (int i = 0; i < hosts.Length; i++)
					    {
						    if (hosts[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
						    {
							    daemonHost = hosts[i].ToString();
							    break;
						    } //if (hosts[i].AddressFamily == AddressFamily.InterNetwork)
					    } //for (int i=0; i<hosts.Length; i++)
				    } //if (local host)
			    }
			    catch (Exception)
			    {
			    }
				
			    // Create the debugging settings
			    String strConnection = vsProc.VsConnectionInst.GetXml();
                // The connection XML is corrected by the package before it seeds the settings
                // together with the debug and handshake library names from the resources.
                strConnection = DebuggerPackage.CorrectConnectionStringInConnectionXml(strConnection);
			    m_settings = DebugLaunchHelpers.CreateDebuggingSettings(strConnection,
							    Resources.DebugLibrary,
							    sessionManagerConnectionString,
							    daemonPort,
							    Resources.HandshakeLibrary);

			    // This is true in every branch that passed the null check, unless the host came
			    // back empty. With a configured host it stores the host as typed, untrimmed and
			    // unresolved; in the other branches it stores the resolved address.
			    if (debugDaemonHost.Trim().Length > 0)
			    {
				    m_settings.setDebuggerDaemonHost(debugDaemonHost);
				    m_settings.setDebuggerDaemonPort(debugDaemonPort);
				    m_settings.AlternateHost = debugDaemonHost;
			    } //if (debugDaemonHost.Trim().Length > 0)

			    // These are seeds for the debug-info string. Client id, connection id and the rest
			    // can be overwritten later by CrackDebugInfo with the connection's own values.
			    uint processId = (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
			    uint threadId = (uint)System.Threading.Thread.CurrentThread.ManagedThreadId;
			    uint connectionId = 0;
			    ushort traceLevel = m_settings.getTraceLevel();
			    String clientId = "";

			    if (m_daemonManager == null)
			    {
				    // The factory takes the settings by reference, so it may replace m_settings
				    // with another instance.
				    m_daemonManager = DaemonManagerFactoryUD.CreateDaemonManager(ref m_settings);
			    } //if (m_daemonManager == null)

			    // For a lookup-type daemon manager, the host must parse as an IP address.
			    // isSocketValid throws otherwise, and the outer catch reports it. The resolved
			    // host, port and session-manager string then override what was set above before
			    // TaskSet runs.
			    if (m_daemonManager is ILookupDaemonHost)
			    {
				    if (!isSocketValid(daemonHost, daemonPort))
				    {
					    return;
				    } //if (!isSocketValid(daemonHost, daemonPort))
				    m_settings.setSessionManagerConnectionString(sessionManagerConnectionString);
				    m_settings.setDebuggerDaemonHost(daemonHost);
				    m_settings.setDebuggerDaemonPort(daemonPort);
				    m_settings.AlternateHost = daemonHost;
				    ((ILookupDaemonHost)m_daemonManager).TaskSet();
			    } //if (m_daemonManager is ILookupDaemonHost)

			    // The formatted debug info is given to the provider's connection pool before the
			    // connection is opened, so the new connection is created carrying it.
			    m_debugInfo = string.Format(Resources.DebugInfoFormat, daemonHost, daemonPort, clientId, processId, threadId, connectionId, traceLevel);
			    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.LaunchDebugger, 0, m_debugInfo);
			    // Only the Informix invariant name selects IfxConnPool; every other provider goes
			    // to DB2ConnPool.
			    if (!invariantName.Equals(Resources.InformixInvariantName))
			    {
				    DB2ConnPool.SetDebugInfo(m_debugInfo);
			    }
			    else
			    {
				    IfxConnPool.SetDebugInfo(m_debugInfo);
			    } //if (!invariantName.Equals(Resources.InformixInvariantName))

			    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.LaunchDebugger, 0);
			    // The connection is opened after SetDebugInfo, which is the order that lets it
			    // pick up the debug info.
			    m_spConnection = m_connectionPool.NewConnection();
			    if (m_spConnection is DB2Connection)
			    {
				    // If the DB2 connection reports non-empty internal info, that string replaces
				    // the locally built one; either way, the final string is stored in the
				    // settings.
				    String internalInfo = ((DB2Connection)m_spConnection).InternalProperty2;
				    if (internalInfo.Trim().Length > 0)
				    {
					    m_debugInfo = internalInfo;
				    }
				    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.LaunchDebugger, 0, m_debugInfo);
				    m_settings.setDebugInfoString(m_debugInfo);
			    } //if (m_spConnection is DB2Connection)
			    else if (m_spConnection is IfxConnection)
			    {
				    // This is the same replacement for an Informix connection; other connection
				    // types keep the locally formatted string and do not update the settings.
				    String internalInfo = ((IfxConnection)m_spConnection).InternalProperty2;
				    if (internalInfo.Trim().Length > 0)
				    {
					    m_debugInfo = internalInfo;
				    }
				    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.LaunchDebugger, 0, m_debugInfo);
				    m_settings.setDebugInfoString(m_debugInfo);
			    } //else if (m_spConnection is IfxConnection)

			    // Parses the final debug-info string back into the locals by reference. From here
			    // on, the host, port, client id, process, thread and connection ids reflect what
			    // the connection reported.
			    UnifiedDebugger.CrackDebugInfo(m_debugInfo, ref daemonHost, ref daemonPort, ref clientId, ref processId, ref threadId, ref connectionId, ref traceLevel);

			    // Clears the pool's debug info after the session connection is open, so later
			    // connections from the same provider pool are not tagged. Failures here are
			    // ignored.
			    try
			    {
				    if (invariantName.Equals(Resources.InformixInvariantName))
				    {
					    IfxConnPool.SetDebugInfo("");
					    IfxConnPool.SetDebugInfo(null);
				    }
				    else
				    {
					    DB2ConnPool.SetDebugInfo("");
					    DB2ConnPool.SetDebugInfo(null);
				    }
			    }
			    catch (Exception)
			    {
			    }

			    // The client id becomes the resource format applied to the parsed client id and
			    // process id; this combined value names the client session.
			    clientId = string.Format(Resources.ClientIdFormat, clientId, processId);
			    // AttachConnection wraps the raw connection as a VSConnection for the dialog.
			    // DetachConnection is called right after, the Attach/Detach pairing used
			    // throughout this class.
			    VSConnection vsCon = m_connectionPool.AttachConnection(m_spConnection);
			    m_spTransaction = null;
			    if (vsCon == null)
			    {
				    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.LaunchDebugger, VsaiDB2Trace.DataNames.EXCEPTION, 0);
				    throw new ConnectionNotFoundException();
			    } //if (vsCon == null)

			    m_procedureOptions = null;
			    // The dialog returns the chosen options through the out parameter into
			    // m_procedureOptions. When it returns false, nothing further is started, and only
			    // a trace line is written.
			    bool accepted = RunProcedureOptionsDialog(procedureName, procedureSchema, specificName, null, vsCon);
			    m_connectionPool.DetachConnection();
			    vsCon = null;

			    if (!accepted)
			    {
				    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.LaunchDebugger, 0);
			    }
			    else
			    {
				    m_settings.setRoutineName(procedureName);
				    m_settings.setRoutineSchema(ProcedureSchema);
				    if (version != null)
				    {
					    m_settings.setVersion(version);
				    } //if (version != null)

				    // Store the connection pool and proc id
				    m_connectionPoolName = Guid.NewGuid().ToString(Resources.CommandShowConnectionsCaption);
				    ObjectMap.RegisterObject (m_connectionPoolName, m_connectionPool);
				    m_settings.setConnectionPoolName(m_connectionPoolName);
				
				    String stopEventName = m_settings.getStopEventName();
				    // Named, manual-reset and initially unsignalled. Once set, it stays set for
				    // every waiter until closed. run, TaskCompleted and OnModeChange set it to
				    // abort the session.
				    m_stopEvent = new EventWaitHandle(false, EventResetMode.ManualReset, stopEventName);

				    // Start the daemon manager
				    DebugLaunchHelpers.startDaemonManager(ref m_daemonManager, ref m_settings);

				    // RunScript returns true for an empty or null prescript; only a script that
				    // produced log text returns false and skips starting the session.
				    if (RunScript(this.m_spConnection, m_procedureOptions.prescript))
				    {
					    m_settings.setProcessID(processId.ToString());
					    m_settings.setThreadID(threadId.ToString());
					    m_settings.setConnectionID(connectionId.ToString());
					    m_settings.setClientID(clientId.ToString());

					    // Two references are taken: TaskCompleted releases one and OnModeChange
					    // the other, and the failure path below releases both.
					    m_debugger = new UnifiedDebugger(m_settings, m_connectionPool);
					    m_debugger.AddRef();
					    m_debugger.AddRef();
					    DebuggerPackage.SetStatusBarText(ResourceIDs.StatusStartingSession);
					    // Initialize runs before StartClientSession, which uses the client id,
					    // host and port parsed from the debug info.
					    m_debugger.Initialize();
					    m_debugger.StartClientSession(clientId, daemonHost, daemonPort);

					    // The client transaction is registered under a generated name, and the
					    // name goes into the settings. OnModeChange unregisters it, as does the
					    // next launch.
					    m_transactionName = Guid.NewGuid().ToString(Resources.TransactionNameFormat);
					    ObjectMap.RegisterObject (m_transactionName, m_debugger.ClientTransaction);
					    m_settings.setTransactionName(m_transactionName);

					    try
					    {
						    // If the engine fails to start, the session is undone in reverse: end
						    // the client session, drop both references, unadvise debugger events
						    // if a cookie was obtained, stop the daemon manager, then rethrow for
						    // the outer report.
						    StartDebugger(m_settings);
					    }
					    catch (Exception ex)
					    {
						    VsaiDB2Trace.FncData(6, 3, ex.Message);
						    DebuggerPackage.SetStatusBarText(ResourceIDs.StatusStoppingSession);
						    m_debugger.EndClientSession(clientId, daemonHost, daemonPort);
						    m_debugger.Release();
						    m_debugger.Release();
						    if (m_dwDebuggerEventsCookie != 0)
						    {
							    vsDebugger.UnadviseDebuggerEvents(m_dwDebuggerEventsCookie);
							    m_dwDebuggerEventsCookie = 0;
						    } //if (m_dwDebuggerEventsCookie != 0)
						    DebugLaunchHelpers.stopDaemonManager(ref m_daemonManager);
						    throw;
					    }

					    // Runs only after StartDebugger returned, so the routine executes with the
					    // debug engine already attached.
					    run();
				    } //if (RunScript(this.m_spConnection, m_procedureOptions.prescript))
			    } //else part of if (!accepted)
		    }
		    catch (Exception ex)
		    {
			    // Every failure from the try block ends here; it is traced with its HRESULT and
			    // shown to the user, and LaunchDebugger returns normally.
			    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.LaunchDebugger, VsaiDB2Trace.DataNames.EXCEPTION, ex.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(ex));
			    DebuggerPackage.s_Instance.ReportException(ex, ResourceIDs.StepIntoExceptionCaption);
		    }
		    VsaiDB2Trace.TraceExit(traceDebugger);
	    } //LaunchDebugger (5 param)

        public static bool isSocketValid(String sHost, ushort sPort)
        {
	        try
	        {
		        System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(sHost);
	        }
	        catch (System.FormatException se)
	        {
		        string message = CNLS.loadString(Resources.DebugInvalidTCPIP);
		        message = string.Format(message,sHost,sPort);
		        message = message + Resources.Newline + se.Message;
		        throw new Exception(message);
	        }

	        return true;
        } //isSocketValid

        /// <summary>
        /// Finds the first occurrence of the PlusSign resource and starts the host text 7
        /// characters after its start. For example, with the marker at index 10, the text begins at
        /// index 17 and is cut at the next left parenthesis. If no parenthesis follows, Substring
        /// throws. Returns null without the marker.
        /// </summary>
        public static String getDebugDaemonHost(String sessionManagerConnectionString)
        {
	        String hostString = null;
	        int hostStringBegin;
	        hostStringBegin = sessionManagerConnectionString.IndexOf(Resources.PlusSign);

	        if (hostStringBegin > -1)
	        {
		        hostString = sessionManagerConnectionString.Substring(hostStringBegin+7);
		        int hostStringEnd = hostString.IndexOf(Resources.LeftParenthesis);
		        hostString = hostString.Substring(0, hostStringEnd);
	        } //if (hostStringBegin > -1)

	        if (hostString != null)
	        {
		        // A DNS failure is not caught here, so it propagates to the caller. If no IPv4
		        // address is found, the parsed name is returned unchanged.
		        System.Net.IPAddress[] hosts = System.Net.Dns.GetHostAddresses(hostString);
		        for (int i = 0; i < hosts.Length; i++)
		        {
			        if (hosts[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
			        {
				        hostString = hosts[i].ToString();
				        break;
			        } //if (hosts[i].AddressFamily == AddressFamily.InterNetwork)
		        } //for (int i=0; i<hosts.Length; i++)
	        } //if (hostString != null)
	        return hostString;
        } //getDebugDaemonHost

	    private void CheckSessionManagerSupport(VSConnection m_connection)
	    {
		    // Nothing to check without a connection.
		    if (m_connection == null) return;
		    // If session manager is not supported, DB2 only.
		    // Throw exception SessionManagerNotSupportedException
		    if ( !m_connection.ListOfFeatures.IsFeatureSupported(ProviderFeature.SESSION_MANAGER) )
		    {
			    // Raised when the connection's provider does not list the session-manager feature;
			    // a null connection passes without a check.
			    throw new SessionManagerNotSupportedException();
		    } //if ( !m_connection.ListOfFeatures.IsFeatureSupported(ProviderFeature.SESSION_MANAGER) )
	    } //CheckSessionManagerSupport

	    // Get debugger status
        public void QueryStatusDebug(VSProc vsProc,
		                String procedureName,
		                String procedureSchema,
		                String specificName,
		                out bool visible,
		                out bool enabled)
        {
		    // Computes two flags. visible needs design mode, provider support for the unified
		    // debugger, and server metadata whose specificName equals the debug-on resource.
		    // enabled additionally needs the routine's debug mode to be Standard, or no mode
		    // information at all.
		    VsaiDB2Trace.FncEntry(7);

            visible = true;
            enabled = true;

            // The debugger can only be launched from design mode
            _DTE _dte = (_DTE)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(_DTE));
            // Any debugger mode other than design, whether running or at a break, leaves both
            // flags false.
            bool debugModeDesign = (_dte.Debugger.CurrentMode == dbgDebugMode.dbgDesignMode);
            bool existsSpecificName = false;
            bool execSupportsSpecificName = false;
            bool sessionMgrSupported = false;

            VSConnection proc_connection = vsProc.VsConnectionInst;

	        String uniqueName = null;
	        String serverXml = null;
	        XmlDocument xdoc = null;
	        XmlNode specificNameXmlNode = null;
	        XmlNode routineInfoXmlNode = null;
	        String specificNameStr = null;
	        String routineInfoStr = null;

	        if (proc_connection != null)
	        {
		        // A routine without a connection keeps sessionMgrSupported false, which hides the
		        // command.
		        sessionMgrSupported = proc_connection.ListOfFeatures.IsFeatureSupported(ProviderFeature.UNIFIED_DEBUGGER);
	        }

	        if (debugModeDesign && sessionMgrSupported)
	        {
		        // The cache is looked up by specific name only when the routine type supports
		        // specific names; otherwise, by procedure name.
		        if (vsProc.SupportsSpecificName())
		        {
			        uniqueName = specificName;
		        }
		        else
		        {
			        uniqueName = procedureName;
		        } // if (vsProc.SupportsSpecificName())

		        VSCache.Model cache = VSCache.Model.createMaster();
		        serverXml = cache.GetVSServerObject(vsProc, procedureSchema, uniqueName);

		        VsaiDB2Trace.FncData(7, 1, serverXml);

		        String[] values = procedureSchema.Split('.');
		        procedureSchema = values[0];

		        // It defaults to true, so missing or empty server XML, or XML without a prop node,
		        // leaves enabled depending on visible alone.
		        execSupportsSpecificName = true;
		        if ((serverXml != null) && (serverXml.Length > 0))
		        {
			        xdoc = new XmlDocument();
			        xdoc.LoadXml(serverXml);

			        specificNameXmlNode = xdoc.SelectSingleNode("/coll/specificName");
			        if (specificNameXmlNode != null)
			        {
				        specificNameStr = specificNameXmlNode.InnerText.Trim();

				        // The exact comparison is tried first; the fallback compares the
				        // upper-cased text, so text differing from the resource only by letter
				        // case still matches when the resource is upper case.
				        existsSpecificName = (Resources.DebugOn).Equals(specificNameStr);
				        if (!existsSpecificName)
				        {
					        existsSpecificName = (Resources.DebugOn).Equals(specificNameStr.ToUpper().Trim());
				        }
			        } //if (specificNameXmlNode != null)

			        routineInfoXmlNode = xdoc.SelectSingleNode("/coll/prop");
			        if (routineInfoXmlNode != null)
			        {
                        IBMObjects.ProcedureAndRoutineInfo info = new IBMObjects.ProcedureAndRoutineInfo();
				        routineInfoStr = routineInfoXmlNode.InnerText.Trim();

				        // An empty /coll/prop node falls back to the resource XPath. If that node
				        // is also missing, the empty text is passed on to getPropertyValue.
				        if ((routineInfoStr == null) || (routineInfoStr.Trim().Length == 0))
				        {
					        routineInfoXmlNode = xdoc.SelectSingleNode(Resources.RoutineInfoXPath);
					        if (routineInfoXmlNode != null)
					        {
						        routineInfoStr = routineInfoXmlNode.InnerText.Trim();
					        }
				        } //if (routineInfoStr is empty)

				        // The property text is mapped to a debug-mode option; any value other than
				        // Standard disables the command while leaving it visible.
				        execSupportsSpecificName = (info.getPropertyValue(routineInfoStr) ==
			                                       IBMObjects.DebugModeOptions.Standard);
			        } //if (routineInfoXmlNode != null)
		        } //if (serverXml.Length > 0)
	        } //if (debugModeDesign && sessionMgrSupported)

	        // Example: design mode, feature supported and matching specificName, but a
	        // non-Standard debug mode give visible true and enabled false, so the command shows
	        // greyed out.
	        visible = (debugModeDesign && sessionMgrSupported && existsSpecificName);
	        enabled = (visible && execSupportsSpecificName);
        } //QueryStatusDebug (with 6 param)

        // Get debugger status
        public void QueryStatusDebug(String procedureName,
		                String procedureSchema,
		                String specificName,
		                out bool visible,
		                out bool enabled)
        {
            // The debugger can only be launched from design mode
            _DTE _dte = (_DTE)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(_DTE));
            // Without a VSProc, the status depends only on the debugger being in design mode.
            bool debugModeDesign = (_dte.Debugger.CurrentMode == dbgDebugMode.dbgDesignMode);
            bool existsSpecificName = false;
            bool execSupportsSpecificName = false;

            visible = enabled = true;
            if (debugModeDesign)
            {
                existsSpecificName = true;
                execSupportsSpecificName = true;
            }

            // Both flags end up equal to debugModeDesign, since the other two terms are true
            // exactly when it is.
            visible = enabled = (existsSpecificName && execSupportsSpecificName && debugModeDesign);
        } //QueryStatusDebug

        private bool RunProcedureOptionsDialog(String procedureName,
		                String schemaName,
		                String uniqueName,
		                String version,
		                VSConnection spConnection)
	    {
		    VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.RunProcedureDialog);
		    // The helper fills m_procedureOptions directly through out; the trace exit records 1
		    // for accepted and 0 for cancelled.
		    bool ret = DebugLaunchHelpers.RunProcedureOptionsDialog(spConnection,
			                        procedureName,
			                        schemaName,
			                        uniqueName,
			                        version,
			                        out m_procedureOptions);
		    VsaiDB2Trace.TraceExit (traceDebugger, ret?1:0);
		    return ret;
	    } //RunProcedureOptionsDialog

        // Launch debug mode. Hands the debugging settings over to the Visual Studio debug engine,
        // which then starts the debugging session.
        private void StartDebugger(DebuggingSettings settings)
        {
            // Traces entry; the finally block traces exit on both success and exception.
            VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.StartDebugger);

            try
            {
                IntPtr basePointer = IntPtr.Zero;
                IntPtr ptrLibrary = IntPtr.Zero;
                IntPtr ptrSchema = IntPtr.Zero;

                try
                {
                    // The package session starts with these settings before the engine is
                    // launched; OnModeChange ends it with EndSession.
                    DebuggerPackage.s_Instance.session.StartSession(settings);

                    IVsDebugger debugger = DebuggerPackage.s_Instance.GetService<IVsDebugger>();
                    // The missing-service exception goes through the catch below, and from there
                    // to LaunchDebugger's cleanup path.
                    if (debugger == null)
                    {
					    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.StartDebugger, 0, 0);
                        throw new NullReferenceException();
                    }

				    int result;

                    // Create the virtual project, if it doesn't already exist, so that we can debug
                    // without an open project
					System.Reflection.Assembly.LoadFile(System.IO.Path.Combine(VSHelperFncs.GetToolsInstallPath(),
						DebugOutputPane.PackageDllName));
                    // The assembly is loaded from the tools install path just before, so the
                    // virtual project can be created.
                    DebuggerPackage.s_Instance.CreateVirtualProject();

                    // Prepare data to pass to debug engine
                    int size = 100;
                    // AllocCoTaskMem does not clear memory, so the loop below zeroes all 100 bytes
                    // before any fields are written.
                    basePointer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(size);
                    // The block is addressed through int arithmetic; each address, including the
                    // BSTR pointers below, is stored as a 4-byte value.
                    int basePointerInt = basePointer.ToInt32();
                    int ptr = basePointerInt;
                    for (int i = basePointerInt; i < basePointerInt + size; i++)
                    {
                        System.Runtime.InteropServices.Marshal.WriteByte((IntPtr)i, 0);
                    } //for (clear the structure)

                    // Set up structure.
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, size); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 1); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;
					//Debugger guid..
                    byte[] bytes = (new Guid(Resources.DebuggerGUIDString)).ToByteArray();
                    for (int i=0; i<bytes.Length; i++)
                    {
                        System.Runtime.InteropServices.Marshal.WriteByte((IntPtr)ptr, bytes[i]); ptr++;
                    } //for (int i=0; i<bytes.Length; i++)
                    // The settings XML travels to the engine as a BSTR at offset 32; it is freed
                    // with FreeBSTR once LaunchDebugTargets returns.
                    ptrLibrary = System.Runtime.InteropServices.Marshal.StringToBSTR(settings.asXML());
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, ptrLibrary.ToInt32()); ptr += 4;

                    string handshakeString = settings.getRoutineNameAndSchema();
                    // The routine name and schema go at offset 36 as a second BSTR and are freed
                    // the same way.
                    ptrSchema = System.Runtime.InteropServices.Marshal.StringToBSTR(handshakeString);
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, ptrSchema.ToInt32()); ptr += 4;

                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;
                    for (int i=0; i<16; i++)
                    {
                        System.Runtime.InteropServices.Marshal.WriteByte((IntPtr)ptr, 0); ptr++;
                    } //for (int i=0; i<16; i++)

                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 512); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;
                    System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)ptr, 0); ptr += 4;

                    // set up the debugging information
                    AdviseDebugEvents(debugger);
                    // The task manager is optional; without it, no mode-change task is queued.
                    ITaskManager taskManager = DebuggerPackage.s_Instance.GetService<ITaskManager>();

                    // set debug mode
                    if (taskManager != null)
                    {
                        // Queues the change to break mode, so the session is marked as starting in
                        // break mode.
                        taskManager.AddTask(new DebugModeChangeTask(
                            ResourceIDs.StartingDebugger,
                            DBGMODE.DBGMODE_Break
                            ));
                    } //if (taskManager != null)

					if (m_environment != null)
					{
						// The environment leaves design state before the launch, and the failure
						// branch below puts it back.
						m_environment.ChangeDebugState(DebugState.OUT_OF_DESIGN);
					} //if (m_environment != null)

                    // One target is launched from the packed block; a failed HRESULT is turned
                    // into an exception only after the buffers are freed.
                    result = debugger.LaunchDebugTargets(1, basePointer);
					if (Microsoft.VisualStudio.ErrorHandler.Failed(result))
					{
						// Back to design mode, the launch did not succeed
						if (m_environment != null)
						{
							m_environment.ChangeDebugState(DebugState.IN_DESIGN);
						} //if (m_environment != null)
					} //if (Microsoft.VisualStudio.ErrorHandler.Failed(result))

                    // Free up resources
                    if (basePointer != IntPtr.Zero)
                    {
                        // Each buffer is freed and its pointer reset to zero.
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(basePointer);
                        basePointer = IntPtr.Zero;
                    }
                    if (ptrLibrary != IntPtr.Zero)
                    {
                        System.Runtime.InteropServices.Marshal.FreeBSTR(ptrLibrary);
                        ptrLibrary = IntPtr.Zero;
                    }
                    if (ptrSchema != IntPtr.Zero)
                    {
                        System.Runtime.InteropServices.Marshal.FreeBSTR(ptrSchema);
                        ptrSchema = IntPtr.Zero;
                    }

					if (Microsoft.VisualStudio.ErrorHandler.Failed(result))
					{
					    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.StartDebugger, 1, result);
					    // GetExceptionForHR turns the failed HRESULT into an exception; after
					    // tracing in the catch, it is rethrown to LaunchDebugger, which undoes the
					    // session.
					    throw System.Runtime.InteropServices.Marshal.GetExceptionForHR(result);
					} //if (Microsoft.VisualStudio.ErrorHandler.Failed(result))
                }
                catch (Exception ex)
                {
					VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.StartDebugger, VsaiDB2Trace.DataNames.EXCEPTION, ex.ToString());
					throw ex;
                }
            }
            finally
            {
                VsaiDB2Trace.TraceExit(traceDebugger);
            }
        } // StartDebugger

        private bool RunScript(DbConnection connection, string script)
        {
            VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.RunScript);
            // Returns true for a null or empty script. Otherwise, it returns true only when
            // ExecuteScript returns null, so any log text counts as failure. A null connection
            // throws ArgumentNullException.
            bool success = true;
            try
            {
	            VSConnection vsCon = null;

	            if (connection == null)
	            {
		            VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.RunScript, VsaiDB2Trace.DataNames.EXCEPTION, 0);
		            throw new ArgumentNullException(Resources.ConnectionArgumentName);
	            } //if (connection == null)

	            if ( (null == script) || (script.Length <= 0))
	            {
		            return success;
	            } //if ( (null == script) || (script.Length <= 0))

	            // Detach the connection before running the script
	            vsCon = m_connectionPool.AttachConnection(connection);
	            if (vsCon == null)
	            {
		            VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.RunScript, VsaiDB2Trace.DataNames.EXCEPTION, 0);
		            throw new NoConnectionAvailableException();
	            } //if (vsCon == null)
	            VSProc proc = vsCon.ProceduresFolderProvider;

	            m_connectionPool.DetachConnection();
	            vsCon = null;

	            // Exceptions from the script propagate to the caller; the finally block still
	            // traces the result.
	            String logTxt = proc.ExecuteScript(script);
	            success = (null == logTxt);
	            return success;
            } //try
            finally
            {
                VsaiDB2Trace.TraceExit(traceDebugger, success?1:0);
            } //try-finally
        } //RunScript

        internal void SetDataSet(DataSet dataSet)
        {
            VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.SetDataSet);
            // Stores the data set under m_lock, so it is not replaced while another locked section
            // reads the shared fields.
            lock(m_lock)
            {
                VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.SetDataSet, 0);
                m_dataSet = dataSet;
            }
            VsaiDB2Trace.TraceExit (traceDebugger);
        } //SetDataSet

	    internal int AdviseDebugEvents(IVsDebugger debugger)
	    {
		    VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.AdviseDebugEvents);
		    int result = VSConstants.S_OK;
		    if (debugger == null)
		    {
			    // With no debugger, E_POINTER is returned and the cookie stays 0, so OnModeChange
			    // ignores mode changes.
			    result = VSConstants.E_POINTER;
		    } //if (debugger == null)
		    else
		    {
			    // cookie!
			    result = debugger.AdviseDebuggerEvents(this, out m_dwDebuggerEventsCookie);
		    } //else part of if (debugger == null)
		    VsaiDB2Trace.TraceExit (traceDebugger, result);
		    return result;
	    } //AdviseDebugEvents

	    /// <summary>
	    /// Show the data in the grid as part of a thread worker
	    /// </summary>
	    private void ShowResultsInDataGrid(DataSet ds)
	    {
		    VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.ShowResultsInDataGrid);

		    VSCommand cmd = null;
		    String schemaName = null;
		    String procedureName = null;
		    String dataConnectionName = null;
		    VSConnection vsConn = null;
		    string uniqueName = null;

		    try
		    {
			    // The command, names and connection wrapper are taken under the lock; the grid
			    // call itself runs outside the lock.
			    lock(m_lock)
			    {
				    cmd = m_procedureOptions.command;
				    schemaName = m_schemaName;
				    procedureName = this.m_procedureName;
				    vsConn = m_connectionPool.AttachConnection(m_spConnection);
				    if (vsConn == null)
				    {
					    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.ShowResultsInDataGrid, 0);
					    // This throw happens before vsConn is assigned a value, so the finally
					    // block skips DetachConnection.
					    throw new NoConnectionAvailableException();
				    } //if (vsConn == null)

				    uniqueName = m_specificName;
			    } //lock()
			    dataConnectionName = vsConn.DataConn.Name;
			    // Invoke runs the grid display on the viewer's thread and blocks this task thread
			    // until it returns.
			    m_dataSetViewer.ShowDataSetInGrid(cmd, ds, schemaName, procedureName, dataConnectionName, vsConn, uniqueName);
		    } //try
		    finally
		    {
			    // Detaches only what was attached, including when the grid display throws.
			    if (vsConn != null)
			    {
				    m_connectionPool.DetachConnection();
				    vsConn = null;
			    } //if (vsConn != null)
		    } //finally

		    VsaiDB2Trace.TraceExit (traceDebugger);
	    } //ShowResultsInDataGrid

		/// <summary>
		/// Callback routine to inform client of debug mode change events in vsdebugger.
		/// </summary>
		/// <param name="dbgmodeNew">New debug mode in visual studio debugger.</param>
		public int OnModeChange(DBGMODE dbgmodeNew)
		{
		    VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.OnModeChange);
		    // The trace records the new mode without the Enc flag.
		    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.OnModeChange, 0, (dbgmodeNew & ~DBGMODE.DBGMODE_Enc).ToString());

		    IVsDebugger debugger = null;
		    int result = VSConstants.S_OK;

		    try
		    {
			    // Cleanup runs only when this instance holds a debugger-events cookie and the
			    // masked mode is Design, i.e. after a launched session returns to design mode.
			    if (Microsoft.VisualStudio.ErrorHandler.Succeeded(result)
				    && (m_dwDebuggerEventsCookie != 0)
				    && (DBGMODE.DBGMODE_Design == (dbgmodeNew & ~DBGMODE.DBGMODE_Enc)))
			    {
				    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.OnModeChange, 0);

				    if (m_environment != null)
				    {
					    m_environment.ChangeDebugState(DebugState.IN_DESIGN);
				    } //if (m_environment != null)

				    // Only the DB2 pool's debug info is cleared here, so later DB2 connections are
				    // opened without it.
				    DB2ConnPool.SetDebugInfo("");

                    if (m_dwDebuggerEventsCookie != 0)
                    {
                        debugger = DebuggerPackage.s_Instance.GetService<IVsDebugger>();
                        if (debugger != null)
                        {
                            // Unadvising and zeroing the cookie makes later mode changes skip this
                            // cleanup block.
                            result = debugger.UnadviseDebuggerEvents(m_dwDebuggerEventsCookie);
                            m_dwDebuggerEventsCookie = 0;
                        }
                        else
                        {
                            result = VSConstants.E_FAIL;
                        } //if (debugger != null)
                    } //if (m_dwDebuggerEventsCookie != 0)

				    if (m_debugger != null)
				    {
					    if (m_stopEvent != null)
					    {
						    // Setting the stop event signals any waiter that the session is being
						    // aborted.
						    m_stopEvent.Set();
					    } //if (m_stopEvent != null)

					    try
					    {
						    String host = m_settings.getDebuggerDaemonHost();
						    int port = m_settings.getDebuggerDaemonPort();
						    String clientId = m_settings.getClientID();
						    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.OnModeChange, 0);
						    DebuggerPackage.SetStatusBarText(ResourceIDs.StatusStoppingSession);
						    // A failure to end the client session is traced and swallowed, so the
						    // release and daemon shutdown below still run.
						    m_debugger.EndClientSession(clientId, host, port);
					    }
					    catch (Exception ex)
					    {
						    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.OnModeChange, VsaiDB2Trace.DataNames.EXCEPTION, ex.ToString());
					    } //try-catch
				    } //if (m_debugger != null)
				    else
				    {
					    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.OnModeChange, 0);
				    } //else part of if (m_debugger != null)

				    if (m_debugger != null)
				    {
					    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.OnModeChange, 1);
					    // Drops one of the two references taken at launch; the field is cleared
					    // only when the count reaches zero, leaving TaskCompleted's reference
					    // usable.
					    if (m_debugger.Release() == 0)
					    {
						    m_debugger = null;
					    }
				    } //if (m_debugger != null)

				    try
				    {
					    if (m_daemonManager != null)
					    {
						    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.OnModeChange, 0);
						    // The daemon manager is stopped even if ending the client session
						    // failed.
						    DebugLaunchHelpers.stopDaemonManager(ref m_daemonManager);
					    } //if (m_daemonManager != null)
				    }
				    catch (Exception ex)
				    {
					    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.OnModeChange, VsaiDB2Trace.DataNames.EXCEPTION, ex.ToString());
				    } //try-catch

				    DebuggerPackage.SetStatusBarText(ResourceIDs.StatusNotRunning);

				    lock(m_lock)
				    {
					    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.OnModeChange, 0);

					    if (m_task != null)
					    {
						    try
						    {
							    // The task stops notifying this listener, so late callbacks from
							    // the finished task do not reach it.
							    m_task.RemoveListener(this);
						    }
						    catch (Exception ex)
						    {
							    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.OnModeChange, VsaiDB2Trace.DataNames.EXCEPTION, ex.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(ex));
						    }
						    m_task = null;
					    } //if (m_task != null)

					    if (m_stopEvent != null)
					    {
						    // Close releases this handle to the named stop event after it was set
						    // above.
						    m_stopEvent.Close();
						    m_stopEvent = null;
					    } //if (m_stopEvent != null)

					    if (m_transactionName != null)
					    {
					    	ObjectMap.UnregisterObject (m_transactionName);
					    	m_transactionName = null;
					    } //if (m_transactionName != null)

					    // Ends the package session begun by StartSession in StartDebugger, while
					    // still holding the lock.
					    DebuggerPackage.s_Instance.session.EndSession();
				    } //lock()
			    } //if (back in design mode)
		    } //try
		    catch (Exception ex)
		    {
				// report the error
				result = System.Runtime.InteropServices.Marshal.GetHRForException(ex);

				VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.OnModeChange, VsaiDB2Trace.DataNames.EXCEPTION, ex.ToString(), result);

		    } //try-catch
		    finally
		    {
				VsaiDB2Trace.TraceExit (traceDebugger, result);
			} //finally

		    // Returns S_OK, or the HRESULT of the caught exception, to the Visual Studio debugger.
		    return result;
		} //OnModeChange

		/// <summary>
		/// Runs the procedure under the debugger.
		/// </summary>
		public void run()
		{
		    VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.Run);
		    try
		    {
			    bool stopped = false;
			    lock(m_lock)
			    {
				    // m_stopped is read under the lock because TaskCompleted sets it from the task
				    // thread.
				    stopped = m_stopped;
			    }

			    VSConnection vsCon = null;
			    if (!stopped)
			    {
				    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.Run, 0);
				    vsCon = m_connectionPool.AttachConnection(m_spConnection);
			    } //if (!stopped)

			    if (stopped)
			    {
				     // Being here means we are BEING CANCELLED. Don't need to do anything
				    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.Run, 1);
				     // A session already marked stopped only signals the stop event; the routine
				     // is not executed.
				     m_stopEvent.Set();
			    } //if (stopped)
			    else
			    {
				    if (vsCon == null)
				    {
					    VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.Run, 0);
					    throw new NoConnectionAvailableException();
				    } //if (vsCon == null)
				    // Debug mode is switched on for the connection before the command runs;
				    // TaskCompleted switches it off again.
				    vsCon.DebugOn = true;
				    m_connectionPool.DetachConnection();
				    vsCon = null;
				    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.Run, 0);
				    ExecuteCommandDebug();
			    } //else part of if (stopped)
		    } //try
		    catch (Exception ex)
		    {
				VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.Run, VsaiDB2Trace.DataNames.EXCEPTION, ex.ToString());
				try
				{
					// Errors are written to the debug output pane, and the stop event is set so
					// the session is aborted.
					DebuggerPackage.s_Instance.WriteDebugMessage(ex.Message + Environment.NewLine);
					m_stopEvent.Set();
				} //try
				catch (Exception e)
				{
					VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.Run, 1,
						VsaiDB2Trace.DataNames.EXCEPTION, e.ToString());
				} //try-catch
		    } //try-catch
		    finally
		    {
			    VsaiDB2Trace.TraceExit (traceDebugger);
		    } //try-finally
		} //run

		private void ExecuteCommandDebug()
		{
		    VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.ExecuteCommandDebug);
		    // Status shows the session as running before the command is prepared.
		    DebuggerPackage.SetStatusBarText(ResourceIDs.StatusRunningSession);
		    string uniqueName = this.m_settings.getRoutineNameAndSchema();
		    try
		    {
			    // The options command is bound to the session connection and a new transaction. A
			    // CommandTimeout of 0 means ADO.NET waits without limit, so pauses in the debugger
			    // do not time out the call.
			    VSCommand cmd = m_procedureOptions.command;
			    cmd.DbCommandInst.Connection = m_spConnection;
			    m_spTransaction = m_spConnection.BeginTransaction();
			    cmd.DbCommandInst.Transaction = m_spTransaction;
			    cmd.DbCommandInst.CommandTimeout = 0;

                TaskServerDataAccess taskServerDataAccess = new TaskServerDataAccess();

                VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.ExecuteCommandDebug, 0);
                TaskManager mgr = TaskManager.createTaskManager();

                // Having retrieved the options, we create a procedure to launch, and an task
                RuntimeSettingsRoutine rsr =
                    new RuntimeSettingsRoutine(null, null, m_procedureOptions.command, VSTransactionOption.NEW);

			    // The connection is attached for the version command and task creation, then
			    // detached once the task exists.
			    VSConnection vsCon = m_connectionPool.AttachConnection(m_spConnection);
			    if (vsCon == null)
			    {
				    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.ExecuteCommandDebug, VsaiDB2Trace.DataNames.EXCEPTION, 0);
				    throw new NoConnectionAvailableException();
			    } //if (vsCon == null)

			    if (m_settings.hasVersion())
			    {
				    // The version setting runs on the same transaction as the routine, so the
				    // debugged call uses the requested routine version.
				    this.SetCurrentRoutineVersion(vsCon, m_spTransaction, m_settings.getVersion());
			    } //if (m_settings.hasVersion())

			    // The true flag and the RuntimeSettingsRoutine with the NEW transaction option
			    // describe how the task runs the command; the task is created here but not
			    // started.
			    m_task = taskServerDataAccess.createTaskExecuteProcedure(rsr, mgr, vsCon, true);
			    m_connectionPool.DetachConnection();
			    vsCon = null;

			    // Name the task so the debugger knows which one to supply data to,
			    // if more than one task is running and passes various
			    // callbacks.
			    m_task.SetTaskTitle(uniqueName);

			    // Make sure we get notified
			    if (m_task != null)
			    {
				    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.ExecuteCommandDebug, 0);
				    try
				    {
					    // The listener is added before RunAsync, so completion, messages and
					    // result sets of this run reach this instance.
					    m_task.AddListener(this);

					    lock (m_lock)
					    {
						    // m_executingCommand is stored under the lock; TaskCompleted clears it
						    // under the same lock.
						    m_executingCommand = m_procedureOptions.command.DbCommandInst;
					    } //lock()

					    // RunAsync returns at once; the routine's outcome arrives through
					    // TaskCompleted.
					    m_task.RunAsync();
					    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.ExecuteCommandDebug, 0);
				    } //try
				    catch (Exception ex)
				    {
					    VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.ExecuteCommandDebug, VsaiDB2Trace.DataNames.EXCEPTION, ex.ToString());
					    throw ex;
				    } //try-catch
			    } //if (m_task != null)
		    } //try
		    finally
		    {
				VsaiDB2Trace.TraceExit (traceDebugger);
		    } //finally
		}

		/// <summary>
		/// Callback from task when it has finished running. Finishes the transaction, releases the
		/// debugger and the connection, and stops the debugger when the task did not complete normally.
		/// </summary>
        public override bool TaskCompleted(Object sender, TaskCompletedEventArgs eventData)
        {
            VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.TaskCompleted);

            // get task name
            if (sender is IBM.Data.Tools.Task.Common.Task)
            {
                // The task title is traced, or the null resource string if it has none.
                String taskName = ((IBM.Data.Tools.Task.Common.Task)sender).GetTaskTitle();
                VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 0, taskName ?? Resources.NullString);
            } //if (sender is Task)

            bool ret = false;

            lock (m_lock)
            {
			try
			{
                bool stopped = false;
                lock(m_lock)
	            {
		            // Only the first completion flips m_stopped and runs the cleanup; later calls
		            // find it set and return false. A new launch resets the flag.
		            stopped = m_stopped;
		            if (!stopped)
		            {
			            m_stopped = true;
			            m_executingCommand = null;
		            } //if (!stopped)
	            } //lock()

	            if (!stopped)
	            {
		            try
		            {
			            VSConnection vsCon = m_connectionPool.AttachConnection(m_spConnection);
			            if (vsCon == null)
			            {
				            VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, VsaiDB2Trace.DataNames.EXCEPTION, 0);
			            }
			            else
			            {
				            // Debug mode is turned off, and, for a versioned run, the current
				            // routine version is reset with an empty string on the session
				            // transaction.
				            vsCon.DebugOn = false;
				            if (m_settings.hasVersion())
				            {
					            SetCurrentRoutineVersion(vsCon, m_spTransaction, "");
				            } //if (m_settings.hasVersion())
				            m_connectionPool.DetachConnection();
				            vsCon = null;
			            } //else part of if (vsCon == null)
		            }
		            catch (Exception ex)
		            {
			            // A failure here is traced only, so the transaction is still finished
			            // below.
			            VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, VsaiDB2Trace.DataNames.EXCEPTION, ex.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(ex));
		            } //try-catch

			        #region commit
		            // Any completion code except ERROR runs the postscript and then commits or
		            // rolls back as chosen in the options dialog.
		            if (eventData.CompletionCode != TaskCompletionCode.ERROR)
		            {
			            VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 4);
			            RunScript(m_spConnection, m_procedureOptions.postscript);

			            if (m_procedureOptions.commitAfterExecute)
			            {
					        VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 5);
					        m_spTransaction.Commit();
				        }
			            else
			            {
					        VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 6);
					        m_spTransaction.Rollback();
				        } //if (m_procedureOptions.commitAfterExecute)
			            m_spTransaction = null;
		            } //if (eventData.CompletionCode != TaskCompletionCode.ERROR)
		            else
		            {
			            VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 1);

			            if (m_spTransaction != null)
			            {
				            // If the connection is no longer open, the transaction is only traced,
				            // and m_spTransaction is still dropped below.
				            if ((m_spTransaction.Connection.State & System.Data.ConnectionState.Open) != System.Data.ConnectionState.Open)
				            {
					            VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 8, Resources.ConninectionState + m_spTransaction.Connection.State);
				            }
				            // If the connection is still executing or fetching, the procedure has
				            // outstanding results and the transaction is left as it is.
				            else if (((m_spTransaction.Connection.State & System.Data.ConnectionState.Executing) != 0)
					            || ((m_spTransaction.Connection.State & System.Data.ConnectionState.Fetching) != 0))
				            {
					            VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 1, Resources.ConnectionStateFetching + m_spTransaction.Connection.State);
				            }
				            else
				            {
					            VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 6);
					            m_spTransaction.Rollback();
				            } //if (connection state)

				            VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 9, Resources.FreeingTransaction);
				            m_spTransaction = null;
			            } //if (m_spTransaction != null)
			            else
			            {
				            VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 2);
			            } //else part of if (m_spTransaction != null)

			            DTE dte = (DTE)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE));
			            EnvDTE.Debugger _debugger = dte.Debugger;
			            VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 12, Resources.CallingStopOnDebugger);
	        	        try
	    	            {
		        	        // Stop with false returns without waiting for the debugger to break or
		        	        // end.
		        	        _debugger.Stop(false /* don't wait for break or end */ );
	    	            }
		                catch (Exception ex)
		                {
				            VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, VsaiDB2Trace.DataNames.EXCEPTION + Resources.ExceptionOnStop, ex.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(ex));
                            // If we cannot call the stop, we'll have to signal the debugger thread
                            // to stop for us
				            m_stopEvent.Set();
		                }
		            } //else part of if (eventData.CompletionCode != TaskCompletionCode.ERROR)
                    #endregion commit

		            if (m_debugger != null)
		            {
				        VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 10, Resources.ReleasingDebugger);
				        // Drops the reference taken for the task side; OnModeChange releases the
				        // other one.
				        if (m_debugger.Release() == 0)
				        {
					        m_debugger = null;
				        }
			        } //if (m_debugger != null)

			        if (m_spConnection != null)
			        {
				        VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 7, Resources.ReturningConnection);
				        // The connection goes back to the pool, and the field is cleared so later
				        // callbacks cannot reuse it.
				        m_connectionPool.ReturnConnection(m_spConnection);
				        m_spConnection = null;
			        } //if (m_spConnection != null)
			        else
			        {
				        VsaiDB2Trace.TraceData(traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, 11);
			        } //else part of if (m_spConnection != null)

			        // The base listener is notified only on the first completion, and its result
			        // is the value returned.
			        ret = base.TaskCompleted(sender, eventData);
	            } //if (!stopped)
			} //try
		    catch (Exception ex)
		    {
				// Exceptions are traced and swallowed, so the listener returns false instead of
				// throwing into the task manager.
				VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.TaskCompleted, VsaiDB2Trace.DataNames.EXCEPTION, ex.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(ex));
		    } //try-catch
            } //lock()
			VsaiDB2Trace.TraceExit (traceDebugger, ret?1:0);
			return ret;
		} //TaskCompleted

        private void SetCurrentRoutineVersion(VSConnection vsCon, DbTransaction transaction, String version)
        {
			// The provider supplies the version command; with no command, nothing runs.
			VSCommand cmd = vsCon.ProceduresFolderProvider.GetSetCurrentRoutineVersion(version);
			if (null == cmd) return;

			// The command joins the given transaction, so the version change applies within the
			// debugged unit of work.
			cmd.DbCommandInst.Transaction = transaction;
			cmd.ExecuteCommand();
		} //SetCurrentRoutineVersion

        // Override some methods in TaskListener
        public override bool TaskAdded(object sender, AddRemoveTaskEventArgs eventData)
        {
			VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.TaskAdded);
			// Traces the call and otherwise passes it through to the base listener.
			bool ret = base.TaskAdded(sender, eventData);
			VsaiDB2Trace.TraceExit (traceDebugger, ret?1:0);
			return ret;
		} //TaskAdded

        public override bool TaskMessageAdded(object sender, MessageEventArgs eventData)
        {
			VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.TaskMessageAdded);
			String bufPostText = eventData.Message;
			VsaiDB2Trace.TraceData (traceDebugger, VsaiDB2Trace.MethodNames.TaskMessageAdded, 0, bufPostText);
			// Each task message is also written to the debug output, followed by a newline.
			DebugOutput.OutputDebugString (bufPostText + Environment.NewLine);
			bool ret = base.TaskMessageAdded(sender, eventData);
			VsaiDB2Trace.TraceExit (traceDebugger, ret?1:0);
			return ret;
		} //TaskMessageAdded

        public override bool TaskResultSetAdded(object sender, ResultsetEventArgs eventData)
        {
			VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.TaskResultSetAdded);
			bool ret = false;

			// The result set is shown in the grid before the base listener sees it, and this task
			// thread blocks until the grid call returns.
			this.ShowResultsInDataGrid(eventData.Result);
			ret = base.TaskResultSetAdded(sender, eventData);

			VsaiDB2Trace.TraceExit (traceDebugger, ret?1:0);
			return ret;
		} //TaskResultSetAdded

        public override bool TaskRemovePending(TaskManager taskManager, IBM.Data.Tools.Task.Common.Task oldTask)
        {
			VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.TaskRemovePending);
			// Traces the call and passes it to the base listener unchanged.
			bool ret = base.TaskRemovePending(taskManager, oldTask);
			VsaiDB2Trace.TraceExit (traceDebugger, ret?1:0);
			return ret;
		} //TaskRemovePending

        public override bool TaskRemoved(object sender, AddRemoveTaskEventArgs eventData)
        {
			VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.TaskRemoved);
			// Traces the call and passes it to the base listener unchanged.
			bool ret = base.TaskRemoved(sender, eventData);
			VsaiDB2Trace.TraceExit (traceDebugger, ret?1:0);
			return ret;
		} //TaskRemoved

        public override void TaskManagerShuttingDown(TaskManager taskManager)
        {
			VsaiDB2Trace.TraceEntry (traceDebugger, this, fileName, VsaiDB2Trace.MethodNames.TaskManagerShuttingDown);
			// Traces the call and passes it to the base listener.
			base.TaskManagerShuttingDown(taskManager);
			VsaiDB2Trace.TraceExit (traceDebugger);
		} //TaskManagerShuttingDown

        /// <summary>
        /// Control used to show result sets in the grid on the thread that created it.
        /// </summary>
        private class DataSetViewer : Control
        {
            /// <summary>
            /// Delegate invoked through Control.Invoke so the grid helper runs on the thread that
            /// owns this control.
            /// </summary>
            private DataSetShower m_dataSetShower;

            /// <summary>
            /// The viewer is constructed on LaunchDebugger's thread, which then owns its handle.
            /// </summary>
            public DataSetViewer()
            {
                // CreateControl creates the window handle at once; Invoke needs a handle to
                // marshal calls from the task thread.
                CreateControl();
                m_dataSetShower = new DataSetShower(_ShowDataSetInGrid);
            }

            private void _ShowDataSetInGrid(VSCommand cmd, DataSet ds, string schemaName, string procedureName, string dataConnectionName, VSConnection vsConn, string uniqueName)
            {
                // Runs on the control's thread and hands everything to the shared grid helper.
                DebugLaunchHelpers.ShowResultsInDataGrid(cmd, ds, schemaName, procedureName, dataConnectionName, vsConn, uniqueName);
            } //_ShowDataSetInGrid

            public void ShowDataSetInGrid(VSCommand cmd, DataSet ds, string schemaName, string procedureName, string dataConnectionName, VSConnection vsConn, string uniqueName)
            {
                // Invoke is synchronous: the task thread waits until the grid helper finishes, and
                // exceptions from it come back through this call.
                Invoke(m_dataSetShower, new object[] { cmd, ds, schemaName, procedureName, dataConnectionName, vsConn, uniqueName });
            } //ShowDataSetInGrid

            /// <summary>
            /// The delegate signature matches _ShowDataSetInGrid argument for argument, in the
            /// order of the object array passed to Invoke.
            /// </summary>
            private delegate void DataSetShower(VSCommand cmd, DataSet ds, string schemaName, string procedureName, string dataConnectionName, VSConnection vsConn, string uniqueName);
        } //DataSetViewer
    } //UnifiedDebugLaunch
} //IBM.Data.Tools.Debugger.Unified
