/*
 * Launches the routine debugger for a DB2 stored procedure from Visual Studio and runs the
 * procedure inside that debug session. LaunchDebugger first validates the names and shows the
 * procedure options dialog. It then builds DebuggingSettings with a session ID and two named
 * events, runs any prescript, and calls StartDebugger, which advises a DebugEventsHandler and
 * passes a hand-built target buffer to IVsDebugger.LaunchDebugTargets. A RunnerThread blocks on
 * the start event, executes the procedure through a DB task tied to the session ID, hands any
 * single DataSet to the handler and sets the stop event. When Visual Studio returns to design
 * mode, the handler runs the postscript, shows the results, unadvises itself and deletes routine
 * breakpoints.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using EnvDTE;
using IBM.Data.DB2;
using IBM.Data.Informix;
using IBM.Data.Tools;
using IBM.Data.Tools.db2psmd;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vdbax;
using IBM.Data.Tools.db2vdbtk;
using IBM.Data.Tools.db2vtask;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.IBMObjects;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Package.Common;
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.VSCache;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using ErrorHandler=Microsoft.VisualStudio.ErrorHandler;


namespace IBM.Data.Tools.Debugger.DB2v8
{
  using Thread = System.Threading.Thread;

  /// <summary>
  /// Provides an implementation of the IDebugLaunch interface, 
  /// to launch the Stored Procedure Builder Routine Debugger 
  /// (studio debugger).
  /// </summary>
  [AutomationProxy(true), ComVisible(true), Guid("b541653b-3392-4ec9-8d7a-b8d8511bf344")]
  public class DB2DebugLaunch : IDebugLaunch
  {
    /// <summary>
    /// Debug environment service whose state is switched to Executing before a launch and back to
    /// Ready afterwards; it may be null, so every use below is guarded.
    /// </summary>
    private DebugEnvironment m_environment;

    /// <summary>
    /// Constructor
    /// </summary>
    internal DB2DebugLaunch()
    {
      // The as cast yields null when the service is absent or is not a DebugEnvironment, which is
      // why each later use of m_environment checks for null first.
      m_environment = DebuggerPackage.s_Instance.TryGetService<IDebugEnvironment>() as DebugEnvironment;
    }

		/// <summary>
		/// One trace router per traced method, bracketing it with Entry and Exit calls and Error or
		/// Info in between; the nested classes reuse these static routers.
		/// </summary>
		private static readonly TraceRouter LaunchDebuggerTrace = new TraceRouter();
		private static readonly TraceRouter ExecuteWithoutDebuggingTrace = new TraceRouter();
		private static readonly TraceRouter QueryStatusDebugTrace = new TraceRouter();
		private static readonly TraceRouter QueryStatusExecuteTrace = new TraceRouter();
		private static readonly TraceRouter RunProcedureOptionsDialogTrace = new TraceRouter();
		private static readonly TraceRouter CreateDebuggingSettingsTrace = new TraceRouter();
		private static readonly TraceRouter StartDebuggerTrace = new TraceRouter();
		private static readonly TraceRouter RunScriptTrace = new TraceRouter();
		private static readonly TraceRouter SetDataSetTrace = new TraceRouter();
		private static readonly TraceRouter runTrace = new TraceRouter();
		private static readonly TraceRouter ExecuteCommandDebugTrace = new TraceRouter();
		private static readonly TraceRouter AdviseDebugEventsTrace = new TraceRouter();
		private static readonly TraceRouter ShowResultsInDataGridTrace = new TraceRouter();
		private static readonly TraceRouter OnModeChangeTrace = new TraceRouter();
		private static readonly TraceRouter DebugEventsHandlerTrace = new TraceRouter();
		private static readonly TraceRouter RunnerThreadTrace = new TraceRouter();
		private static readonly TraceRouter RunnerThreadInitTrace = new TraceRouter();
		private static readonly TraceRouter BumperThreadRunTrace = new TraceRouter();
		private static readonly string fileName = "";

		#region IDebugLaunch

		/// <summary>
		/// See <see cref="IDebugLaunch.LaunchDebugger"/>.
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="procedureName"></param>
		/// <param name="procedureSchema"></param>
		/// <param name="specificName"></param>
		public void LaunchDebugger(VSConnection connection, string procedureName, string procedureSchema, string specificName)
		{
			ProcedureOptions procedureOptions = null;
			bool result = false;
			VSCommand setSessionCommand = null;
			VSCommand cleanupSessionCommand = null;
			DebuggingSettings settings = null;
			EventWaitHandle startEvent = null;
			EventWaitHandle stopEvent = null;
			DebugEventsHandler handler = null;

			LaunchDebuggerTrace.Entry(ResourceStrings.DB2DebugLaunch_LaunchDebugger_String, TraceRouter.Component.Debugger, 1, fileName, 0);
			try
			{

				// Null and empty schema or specific names are rejected before any UI or daemon
				// work; these exceptions land in the catch below and are reported there rather
				// than thrown to the caller.
				if (procedureSchema == null)
					throw new SchemaNameNotSpecifiedException();

				if (procedureSchema == "")
					throw new SchemaNameNotSpecifiedException();

				if (specificName == null)
					throw new SpecificNameNotSpecifiedException();

				if (specificName == "")
					throw new SpecificNameNotSpecifiedException();

				// The connection is checked only after the names, so a call with every argument
				// missing reports the schema error first.
				if (connection == null)
				{
					LaunchDebuggerTrace.Error(0, ResourceStrings.DB2DebugLaunch_LaunchDebugger_String, 0);
					throw new ConnectionNotFoundException();
				}

				// The dialog fills procedureOptions with the command and its parameter values, the
				// pre- and postscripts and the commit choice; a false result is treated as a
				// cancel.
				result = RunProcedureOptionsDialog ( connection, procedureName, procedureSchema,
					specificName, out procedureOptions ) ;

				if ( false == result )
				{
					LaunchDebuggerTrace.Info(0, ResourceStrings.DB2DebugLaunch_LaunchDebugger_String);
					// A cancel becomes the exception for OLE_E_PROMPTSAVECANCELLED, so it goes
					// through the same catch and report path as any other failure.
					throw Marshal.GetExceptionForHR(Microsoft.VisualStudio.VSConstants.OLE_E_PROMPTSAVECANCELLED);
				}

				// Must run before the events are created, because the session ID and both event
				// names are generated inside it; it may also start a debugger daemon through the
				// connection.
				CreateDebuggingSettings(connection, procedureSchema,
					procedureName, out settings, out setSessionCommand, out cleanupSessionCommand);

				VSCommand command = procedureOptions.command;

				string startEventName = settings.getStartEventName();
				string stopEventName = settings.getStopEventName();

				// Named, manual-reset, initially unset events: the names travel inside the
				// settings XML passed to the launch, so any holder of a name can open the event,
				// and once set it stays set for every waiter.
				startEvent = new EventWaitHandle(false, EventResetMode.ManualReset, startEventName);
				stopEvent = new EventWaitHandle(false, EventResetMode.ManualReset, stopEventName);

				// The handler is built before StartDebugger because StartDebugger advises it for
				// debugger events; it keeps the postscript and stop event for the return to design
				// mode.
				handler = new DebugEventsHandler(connection, command, procedureName, 
					procedureSchema, specificName, procedureOptions.postscript, stopEvent, m_environment);

				// If we have a prescript configured on our procedure options, execute 
				// it prior to starting the debugger.
				if (RunScript(connection, procedureOptions.prescript) == false)
				{
					// A failed prescript ends the launch without a report: the events are closed
					// and neither the debugger nor the runner thread is started.
					startEvent.Close();
					stopEvent.Close();
					return;
				}

				// Throws on any launch failure, which skips creating the runner thread and sends
				// control to the catch below.
				StartDebugger(settings, handler);

				// Lets create a new thread to wait for the debugger to start the session.
				// Once the session has started correctly, we will attach it to the engine.
				RunnerThread runnerThread = new RunnerThread(procedureOptions, settings, setSessionCommand, 
					cleanupSessionCommand, handler, startEvent, stopEvent);
				// Start returns at once; the runner thread blocks on the start event, so
				// LaunchDebugger does not wait for the procedure to run.
				runnerThread.Start();
			}
			catch (System.Exception ex)
			{
			  // The events are closed here only on failure; after a successful launch they stay
			  // open for the handler and the runner thread.
			  if (startEvent != null) startEvent.Close();
			  if (stopEvent != null) stopEvent.Close();
			  LaunchDebuggerTrace.Error(0, ex.ToString(), 0);
			  // Every failure, including a cancelled dialog, is shown to the user under the
			  // step-into caption and is not rethrown.
			  DebuggerPackage.s_Instance.ReportException(ex , IBM.Data.Tools.Debugger.ResourceIDs.StepIntoExceptionCaption );
			}
			finally
			{
				LaunchDebuggerTrace.Exit(0, 0);
			}
		}

    /// <summary>
    /// See <see cref="IDebugLaunch.ExecuteWithoutDebugging"/>.
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="procedureName"></param>
    /// <param name="schemaName"></param>
    /// <param name="uniqueName"></param>
    public void ExecuteWithoutDebugging(VSConnection connection, string procedureName, string schemaName, string uniqueName)
    {
			// Only adds tracing around the shared helper; no debug session or daemon is involved
			// in this path.
			ExecuteWithoutDebuggingTrace.Entry(ResourceStrings.DB2DebugLaunch_ExecuteWithoutDebugging_String, TraceRouter.Component.Debugger, 3, fileName, 0);
      DebugLaunchHelpers.ExecuteWithoutDebugging(connection, procedureName, schemaName, uniqueName);
      ExecuteWithoutDebuggingTrace.Exit(0, 0);
    }

		/// <summary>
		/// See <see cref="IDebugLaunch.QueryStatusDebug"/>.
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="procedureName"></param>
		/// <param name="procedureSchema"></param>
		/// <param name="specificName"></param>
		/// <param name="visible"></param>
		/// <param name="enabled"></param>
		public void QueryStatusDebug(VSConnection connection, string procedureName, string procedureSchema, string specificName, out bool visible, out bool enabled)
		{
			QueryStatusDebugTrace.Entry(ResourceStrings.DB2DebugLaunch_QueryStatusDebug_string1, TraceRouter.Component.Debugger, 7, fileName, 0);

			// Both flags start false, so a return or caught exception before they are set leaves
			// the command hidden and disabled.
			visible = false;
			enabled = false;
			try
			{
				#region "Do nothing if we're currently debugging."
				// Get a reference to the VS DTE COM object
				_DTE topLevelDTE = DebuggerPackage.s_Instance.GetService<_DTE>();

				// Check if we are currently debugging
				bool currentlyDebugging = (topLevelDTE.Debugger.CurrentMode != EnvDTE.dbgDebugMode.dbgDesignMode);

				// If so, then don't try to launch a debug session,
				// because the parent DTE object handles it.
				if (currentlyDebugging)
				{
					return;
				}
				#endregion

				// Only connections whose provider supports stored procedures with parameters get
				// the debug command; any other connection, or null, goes to the else branch.
				if (connection != null && connection.IsFeatureSupported(ProviderFeature.StoredProcedureWithParameters))
				{
					string connectionXml = connection.GetXml();
					connectionXml = DebuggerPackage.CorrectConnectionStringInConnectionXml(connectionXml);

					DebuggingSettings settings = new DebuggingSettings();
					settings.setConnectionXml(connectionXml);
					DaemonManagerFactory.CreateDaemonManager(settings);

					// From here both flags are true, and every early return or caught exception
					// below keeps them so; only a debug mode other than Allow clears enabled.
					visible = enabled = true;

					// Look up the debug mode of the routine on the server;
					// debugging is only enabled when the routine allows it.
					VSProc procProvider = connection.ProceduresFolderProvider;
					// When the provider supports specific names, the routine is looked up by
					// specificName; otherwise procedureName is used with the same schema.
					string routineName = procProvider.SupportsSpecificName() ? specificName : procedureName;

					Model model = Model.createMaster();
					string serverObjectXml = model.GetVSServerObject(procProvider, procedureSchema, routineName);

					if (serverObjectXml == null || serverObjectXml.Length <= 0)
						return;

					XmlDocument document = new XmlDocument();
					document.LoadXml(serverObjectXml);
					XmlNode node = document.SelectSingleNode(ResourceStrings.DB2DebugLaunch_QueryStatusDebug_XPath1);

					if (node == null)
						return;

					DebugModeConverter converter = new DebugModeConverter();
					string debugMode = node.InnerText.Trim();

					// When the first node holds only whitespace, the second XPath is read as the
					// source of the debug mode instead.
					if (debugMode.Length == 0)
					{
						node = document.SelectSingleNode(ResourceStrings.DB2DebugLaunch_QueryStatusDebug_XPath2);
						debugMode = node.InnerText.Trim();
					}

					// Only the converted value Allow enables the command; any other mode leaves it
					// visible but disabled.
					enabled = converter.ToDebugMode(debugMode) == RoutineProperties.DebugModeOptions.Allow;
				}

				else
				{
					// this is not a stored procedure
					// hide and disable it
					visible = false;
					enabled = false;
				}
			}
			catch (System.Exception ex)
			{
			  // Exceptions are only traced, so a status query never throws to the shell and the
			  // flags keep the values already reached.
			  QueryStatusDebugTrace.Error(0, ex.ToString(), 0);
			}
			finally
			{
				QueryStatusDebugTrace.Exit(0, 0);
			}
		}

    /// <summary>
    /// See <see cref="IDebugLaunch.QueryStatusDebug"/>.
    /// </summary>
    /// <param name="procedureName"></param>
    /// <param name="procedureSchema"></param>
    /// <param name="specificName"></param>
    /// <param name="visible"></param>
    /// <param name="enabled"></param>
    public void QueryStatusDebug(string procedureName, string procedureSchema, string specificName, out bool visible, out bool enabled)
    {
			QueryStatusDebugTrace.Entry(ResourceStrings.DB2DebugLaunch_QueryStatusDebug_string1, TraceRouter.Component.Debugger, 7, fileName, 0);

			visible = false;
			enabled = false;
			try
			{
				#region "Do nothing if we're currently debugging."
				// Get a reference to the VS DTE COM object
				_DTE topLevelDTE = DebuggerPackage.s_Instance.GetService<_DTE>();

				// Check if we are currently debugging
				bool currentlyDebugging = (topLevelDTE.Debugger.CurrentMode != EnvDTE.dbgDebugMode.dbgDesignMode);

				// If so, then don't try to launch a debug session,
				// because the parent DTE object handles it.
				if (currentlyDebugging)
				{
					return;
				}
				#endregion

				DebuggingSettings settings = new DebuggingSettings();
				// Without a connection, visibility and enablement both follow whether a daemon
				// manager built from default settings reports that it can start.
				IDaemonManager dmMgr = DaemonManagerFactory.CreateDaemonManager(settings);
				visible = enabled = dmMgr.canStart();

			}
			catch (System.Exception ex)
			{
			  QueryStatusDebugTrace.Error(0, ex.ToString(), 0);
			}
			finally
			{
				QueryStatusDebugTrace.Exit(0, 0);
			}

		}

		/// <summary>
		/// See <see cref="IDebugLaunch.QueryStatusExecute"/>.
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="procedureName"></param>
		/// <param name="procedureSchema"></param>
		/// <param name="specificName"></param>
		/// <param name="visible"></param>
		/// <param name="enabled"></param>
		public void QueryStatusExecute(VSConnection connection, string procedureName, string procedureSchema, string specificName, out bool visible, out bool enabled)
		{
			QueryStatusExecuteTrace.Entry(ResourceStrings.DB2DebugLaunch_QueryStatusExecute_string1, TraceRouter.Component.Debugger, 7, fileName, 0);


			visible = false;
			enabled = false;
			// The shared helper assigns both out values, replacing the false defaults set just
			// above.
			DebugLaunchHelpers.QueryStatusExecute(connection, procedureName, procedureSchema, specificName, out visible, out enabled);
			QueryStatusExecuteTrace.Exit(0, 0);
		}

    /// <summary>
    /// See <see cref="IDebugLaunch.QueryStatusExecute"/>.
    /// </summary>
    /// <param name="procedureName"></param>
    /// <param name="procedureSchema"></param>
    /// <param name="specificName"></param>
    /// <param name="visible"></param>
    /// <param name="enabled"></param>
    public void QueryStatusExecute(string procedureName, string procedureSchema, string specificName, out bool visible, out bool enabled)
    {
			QueryStatusExecuteTrace.Entry(ResourceStrings.DB2DebugLaunch_QueryStatusExecute_string1, TraceRouter.Component.Debugger, 7, fileName, 0);

			visible = false;
			enabled = false;
			DebugLaunchHelpers.QueryStatusExecute(procedureName, procedureSchema, specificName, out visible, out enabled);
			QueryStatusExecuteTrace.Exit(0, 0);
    }

		#endregion

		#region Internal Debug Launch Helper methods

		/// <summary>Launches the modal progress dialog that allow the end-user to specify the procedure parameters</summary>
		private static bool RunProcedureOptionsDialog(VSConnection vsConn, string procedureName, string schemaName, string uniqueName, out ProcedureOptions procedureOptions)
		{
			bool result = false;

			RunProcedureOptionsDialogTrace.Entry(ResourceStrings.DB2DebugLaunch_RunProcedureOptionsDialog_String1, TraceRouter.Component.Debugger, 3, fileName, 0);
			result = false;
			procedureOptions = null;
			// The null argument is passed through unchanged; the returned flag tells
			// LaunchDebugger whether options were obtained or the dialog was cancelled.
			result = DebugLaunchHelpers.RunProcedureOptionsDialog(vsConn, procedureName, schemaName, uniqueName, null, out procedureOptions);
			RunProcedureOptionsDialogTrace.Exit(0, result ? 1 : 0);
			return result;
		}

		private void CreateDebuggingSettings(VSConnection vsConn, string schemaName, string procedureName, out DebuggingSettings settings, out VSCommand setSessionCommand, out VSCommand cleanupSessionCommand)
		{
			CreateDebuggingSettingsTrace.Entry(ResourceStrings.DB2DebugLaunch_CreateDebuggingSettings_str1, TraceRouter.Component.Debugger, 3, fileName, 0);

			try
			{
				settings = new DebuggingSettings();
				long maxVariableLength = 0;
				long sessionTimeout = 0;

				// Set max variable length
				int maxVariableLengthLocal = 0;
				// Each preference falls back to its DebuggingSettings default when its getter
				// reports failure; for example, when GetSessionTimeout returns false,
				// DefaultSessionTimeout is used whatever sessionTimeoutTmp holds.
				bool success = DB2v8Preferences.GetMaximumVariableLength(out maxVariableLengthLocal);
				maxVariableLength = (success ? maxVariableLengthLocal : DebuggingSettings.DefaultMaxVariableLength);
				settings.setMaxVariableLength(maxVariableLength);

				// Set session timeout
				int sessionTimeoutTmp = 0;
				success = DB2v8Preferences.GetSessionTimeout(out sessionTimeoutTmp);
				sessionTimeout = (success ? sessionTimeoutTmp : DebuggingSettings.DefaultSessionTimeout);
				settings.setSessionTimeout(sessionTimeout);

				// Set log xml?
				bool logXMLBool = false;
				success = DB2v8Preferences.GetLogXML(out logXMLBool);
				bool logXML = (success ? logXMLBool : DebuggingSettings.DefaultLogXML);
				settings.setLogXML(logXML);

				// Now set the remaining values

				// Connection XML
				string connXML = vsConn.GetXml();
				// The connection XML is corrected before it is stored, the same step
				// QueryStatusDebug applies before creating a daemon manager.
				connXML = DebuggerPackage.CorrectConnectionStringInConnectionXml(connXML);

				settings.setConnectionXml(connXML);

				// RoutineName and RoutineSchema
				settings.setRoutineName(procedureName);
				settings.setRoutineSchema(schemaName);

				// SessionID and Start/StopEventName
				int sessionID = (int)(DateTime.Now.Ticks & 0x7FFFFFFF);
				// Each launch gets fresh GUID names in the 32-hex-digit n format, so separate
				// sessions never share start or stop events.
				string startEventName = Guid.NewGuid().ToString("n");
				string stopEventName = Guid.NewGuid().ToString("n");

				// The session ID keeps the low 31 bits of the current ticks, so it is never
				// negative; for example, ticks ending in 0x92345678 give 0x12345678. The same ID
				// goes to InitializeDebug and later keys the task informer.
				settings.setSessionID(sessionID);
				settings.setStartEventName(startEventName);
				settings.setStopEventName(stopEventName);


				// Get from process
				// Set debugger daemon host and port
				string debuggerDaemonHost = null;
				ushort debuggerDaemonPort = 0;

				// This method may result in instantiating and starting a debugger daemon.
				// This debugger daemon process is used to establish a session with 
				// the debugger daemon agent service to debug the target stored procedure.
				setSessionCommand = null;
				cleanupSessionCommand = null;
				// InitializeDebug returns the session set-up and clean-up commands and, when a
				// daemon is in use, its host and port.
				vsConn.InitializeDebug(sessionID, out setSessionCommand, out cleanupSessionCommand, out debuggerDaemonHost, out debuggerDaemonPort);

				// A non-empty host stores both host and port; otherwise both entries are removed,
				// so the settings never carry a port without a host.
				if (debuggerDaemonHost != null && debuggerDaemonHost.Length > 0)
				{
					settings.setDebuggerDaemonHost(debuggerDaemonHost);
					settings.setDebuggerDaemonPort(debuggerDaemonPort);
				}
				else
				{
					settings.removeDebuggerDaemonHost();
					settings.removeDebuggerDaemonPort();
				}

				// The final settings XML is traced, including the event names, session ID and
				// daemon address.
				CreateDebuggingSettingsTrace.Data(0, settings.asXML());
			}
			finally
			{
				CreateDebuggingSettingsTrace.Exit(0, 0);
			}
		}

		/// <summary>
		/// Launch the debugger (via the Debug Agent Daemon).
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="debugEventsHandler"></param>
		private void StartDebugger(DebuggingSettings settings, DebugEventsHandler debugEventsHandler)
		{
			StartDebuggerTrace.Entry(ResourceStrings.DB2DebugLaunch_StartDebugger_str1, TraceRouter.Component.Debugger, 3, fileName, 0);

			try
			{
				IVsDebugger debugger = DebuggerPackage.s_Instance.GetService<IVsDebugger>();

				// A missing IVsDebugger service is raised as NullReferenceException, which the
				// catch traces and rethrows to LaunchDebugger.
				if (debugger == null)
				{
					StartDebuggerTrace.Error(0, ResourceStrings.DB2DebugLaunch_StartDebugger_str1, 0);
					throw new NullReferenceException();
				}
				#region "Determine if the debugger daemon process is running, and if it can be started up again."

				IDaemonManager dmMgr = DaemonManagerFactory.CreateDaemonManager(settings);

				// If it cannot be started (for example, a running routine that 
				// was already launched for debugging needs to be debugged), then 
				// we need to tell the user.
				if (false == dmMgr.canStart())
				{
					throw new DaemonManagerNotFoundException();
				}

				// The daemon assembly is loaded from the tools install path and a virtual project
				// is created before the target buffer is built.
				Assembly debugDaemonAssembly = Assembly.LoadFile(System.IO.Path.Combine(VSHelperFncs.GetToolsInstallPath(), ResourceStrings.AssemblyToLoadFileName));
				DebuggerPackage.s_Instance.CreateVirtualProject();
				#endregion

				#region "Launch the debugger!"
				#region "Set up the information for the start debugger call"

				// Allocate and clear the launch buffer
				int count = 100;
				// The 100-byte buffer is laid out field by field as the single target record
				// passed to LaunchDebugTargets: four integers (16 bytes), the GUID (16), two BSTR
				// pointers (8), two integers (8), 16 zero bytes and nine integers (36), which adds
				// up to exactly 100 bytes.
				IntPtr bufferPtr = Marshal.AllocHGlobal(count);
				int bufferPtrInt = bufferPtr.ToInt32();

				int tmp = bufferPtrInt;
				// Every byte is zeroed first, so any field not written explicitly below reads as
				// zero.
				while (tmp < (bufferPtrInt + count))
				{
					Marshal.WriteByte(new IntPtr(tmp), 0);
					tmp++;
				}

				// Each field is written at the running address and bufferPtrInt is advanced by its
				// size, so the writes must stay in this order for the offsets to line up.
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), count); // Write buffer.Length to front of buffer.
				bufferPtrInt += 4;
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 1);
				bufferPtrInt += 4;
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;

				// The GUID parsed from the resource string is written in its 16-byte ToByteArray
				// form.
				byte[] guidBytes = new System.Guid(ResourceStrings.DebugCoreGuidKey).ToByteArray();

				// Copy the Debug Engine GUID bytes into the buffer.
				for (int i = 0; i < guidBytes.Length; i++)
				{
					Marshal.WriteByte(new IntPtr(bufferPtrInt), guidBytes[i]);
					bufferPtrInt++;
				}

				// The routine name with schema and the full settings XML are passed as BSTRs
				// allocated here and freed after the launch call.
				IntPtr str_schema = Marshal.StringToBSTR(settings.getRoutineNameAndSchema());
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), str_schema.ToInt32());
				bufferPtrInt += 4;

				IntPtr str_connXml = Marshal.StringToBSTR(settings.asXML());
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), str_connXml.ToInt32());
				bufferPtrInt += 4;

				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;

				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;

				for (int i = 0; i < 16; i++)
				{
					Marshal.WriteByte(new IntPtr(bufferPtrInt), 0);
					bufferPtrInt++;
				}

				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 512);
				bufferPtrInt += 4;
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;
				Marshal.WriteInt32(new IntPtr(bufferPtrInt), 0);
				bufferPtrInt += 4;

				#endregion

				// Set up the debug event callback object
				// and advise VS that we want to recieve events via its interface.
				debugEventsHandler.AdviseDebugEvents(debugger);

				// Call LaunchDebugTargets!
				if (m_environment != null)
					m_environment.ChangeDebugState(DebugState.Executing);

				// Executing is set before the launch and put back to Ready here only when
				// LaunchDebugTargets fails; after a success, OnModeChange restores Ready.
				int ret = debugger.LaunchDebugTargets(1, bufferPtr);

				if (Microsoft.VisualStudio.ErrorHandler.Failed(ret) && m_environment != null)
					m_environment.ChangeDebugState(DebugState.Ready);

				// The buffer and both BSTRs are freed once the call returns, whether it succeeded
				// or failed.
				if (bufferPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(bufferPtr);
					bufferPtr = IntPtr.Zero;
				}
				if (str_schema != IntPtr.Zero)
				{
					Marshal.FreeBSTR(str_schema);
					str_schema = IntPtr.Zero;
				}
				if (str_connXml != IntPtr.Zero)
				{
					Marshal.FreeBSTR(str_connXml);
					str_connXml = IntPtr.Zero;
				}

				// On failure the handler is unadvised so it receives no later mode changes, and
				// the HRESULT becomes an exception for LaunchDebugger to report.
				if (Microsoft.VisualStudio.ErrorHandler.Failed(ret))
				{
					StartDebuggerTrace.Error(0, ResourceStrings.DB2DebugLaunch_StartDebugger_str1, ret);
					debugEventsHandler.UnadviseDebugEvents(debugger);
					throw Marshal.GetExceptionForHR(ret);
				}

				#endregion
			}
			catch (System.Exception ex)
			{
				// Traced and rethrown so that LaunchDebugger's catch closes the events and reports
				// the failure.
				StartDebuggerTrace.Error(0, ex.ToString(), 0);
				throw ex;
			}
			finally
			{
				StartDebuggerTrace.Exit(0, 0);
			}
		}

		/// <summary>
		/// Runs a script through the connection's procedures folder provider; a null or empty
		/// script counts as success without touching the connection, and a non-null error text from
		/// ExecuteScript counts as failure.
		/// </summary>
		private static bool RunScript(VSConnection connection, string script)
		{
			bool success = true;

			RunScriptTrace.Entry(ResourceStrings.DB2DebugLaunch_RunScript_str1, TraceRouter.Component.Debugger, 3, fileName, 0);

			try
			{
				#region Sanity Check
				if (connection == null)
				{
					RunScriptTrace.Error(0, ResourceStrings.DB2DebugLaunch_RunScript_str1, 0);
					throw new ArgumentNullException(ResourceStrings.DB2DebugLaunch_RunScript_str1);
				}

				if (null == script || script.Length <= 0)
					return true;
				#endregion

				VSDbProviderObjectBase dpo = connection.ProceduresFolderProvider;
				string error = dpo.ExecuteScript(script);
				success = (error == null);
			}
			finally
			{
				RunScriptTrace.Exit(0, success ? 1 : 0);
			}

			return success;
		}

		#endregion

		/// <summary>
		/// Handler for debug events.  Used to fetch the result and parameter values after the execute sp task has completed in
		/// the debugger daemon process.
		/// </summary>
		internal class DebugEventsHandler : IVsDebuggerEvents
		{
			/// <summary>
			/// Extra location type, besides address breakpoints, whose breakpoints are deleted
			/// after a session ends.
			/// </summary>
			private const dbgBreakpointLocationType RoutineBreakpointLocationType = (dbgBreakpointLocationType)5;

			/// <summary>
			/// Every argument except postscript and environment must be non-null; each failure
			/// throws ArgumentNullException with the same resource text, which is traced and
			/// rethrown.
			/// </summary>
			internal DebugEventsHandler(VSConnection connection, VSCommand command, string procedureName, string schema, string specificName, string postscript, EventWaitHandle stopEvent, DebugEnvironment environment)
			{
				DebugEventsHandlerTrace.Entry(ResourceStrings.DB2DebugLaunch_DebugEventsHandler_Constructor_String, TraceRouter.Component.Debugger, 3, DB2DebugLaunch.fileName, 0);

				try
				{
					if (null == connection) { throw new ArgumentNullException(ResourceStrings.DB2DebugLaunch_DebugEventsHandler_Constructor_String); }
					if (null == command) { throw new ArgumentNullException(ResourceStrings.DB2DebugLaunch_DebugEventsHandler_Constructor_String); }
					if (null == procedureName) { throw new ArgumentNullException(ResourceStrings.DB2DebugLaunch_DebugEventsHandler_Constructor_String); }
					if (null == schema) { throw new ArgumentNullException(ResourceStrings.DB2DebugLaunch_DebugEventsHandler_Constructor_String); }
					if (null == specificName) { throw new ArgumentNullException(ResourceStrings.DB2DebugLaunch_DebugEventsHandler_Constructor_String); }
					if (null == stopEvent) { throw new ArgumentNullException(ResourceStrings.DB2DebugLaunch_DebugEventsHandler_Constructor_String); }

					m_connection = connection;
					m_command = command;
					m_procedureName = procedureName;
					m_schemaName = schema;
					m_specificName = specificName;
					m_postscript = postscript;
					m_stopEvent = stopEvent;
					m_environment = environment;
				}
				catch (System.Exception ex)
				{
					DebugEventsHandlerTrace.Error(0, ex.ToString(), 0);
					throw ex;
				}
				finally
				{
					DebugEventsHandlerTrace.Exit(0, 0);
				}
			}

			/// <summary>
			/// Called from the runner thread; the lock pairs with the reads and disposal in
			/// ShowResultsInDataGrid and OnModeChange on the event thread.
			/// </summary>
			internal void SetDataSet(DataSet dataSet)
			{
				SetDataSetTrace.Entry(ResourceStrings.DB2DebugLaunch_DebugEventsHandler_SetDataSet_String, TraceRouter.Component.Debugger, 3, DB2DebugLaunch.fileName, 0);
				lock (this)
				{
					SetDataSetTrace.Info(0, ResourceStrings.DB2DebugLaunch_DebugEventsHandler_SetDataSet_String);
					m_dataSet = dataSet;
				}
				SetDataSetTrace.Exit(0, 0);
			}

			/// <summary>
			/// Registers this object for debugger events and stores the cookie; a null debugger
			/// returns E_POINTER and leaves the cookie at zero, so OnModeChange then ignores every
			/// event.
			/// </summary>
			internal int AdviseDebugEvents(IVsDebugger debugger)
			{
				int result = 0;
				AdviseDebugEventsTrace.Entry(ResourceStrings.DB2DebugLaunch_DebugEventsHandler_AdviseDebugEvents_String, TraceRouter.Component.Debugger, 3, DB2DebugLaunch.fileName, 0);

				if (null == debugger)
					result = Microsoft.VisualStudio.VSConstants.E_POINTER;
				else
					result = debugger.AdviseDebuggerEvents(this, out m_dwDebuggerEventsCookie);

				AdviseDebugEventsTrace.Exit(0, result);
				return result;
			}

			/// <summary>
			/// Resetting the cookie to zero makes later OnModeChange calls return at once.
			/// </summary>
			internal void UnadviseDebugEvents(IVsDebugger debugger)
			{
				debugger.UnadviseDebuggerEvents(m_dwDebuggerEventsCookie);
				m_dwDebuggerEventsCookie = 0;
			}

			/// <summary>
			/// The fields are copied under the lock and the helper is called outside it, so the
			/// runner thread is not blocked while the grid is shown.
			/// </summary>
			private void ShowResultsInDataGrid()
			{
				VSCommand command = null;
				DataSet dataSet = null;
				string schemaName = null;
				string procedureName = null;
				string connectionName = null;
				VSConnection conn = null;
				string specificName = null;

				ShowResultsInDataGridTrace.Entry(ResourceStrings.DB2DebugLaunch_DebugEventsHandler_ShowResultsInDataGrid_String, TraceRouter.Component.Debugger, 3, DB2DebugLaunch.fileName, 0);

				lock (this)
				{
					command = m_command;
					dataSet = m_dataSet;
					schemaName = m_schemaName;
					procedureName = m_procedureName;
					connectionName = m_connection.DataConn.Name;
					conn = m_connection;
					specificName = m_specificName;
				}

				DebugLaunchHelpers.ShowResultsInDataGrid(command, dataSet, schemaName, procedureName, connectionName, conn, specificName);

				ShowResultsInDataGridTrace.Exit(0, 0);
			}

			public int OnModeChange(DBGMODE dbgmodeNew)
			{
				int retVal = 0;
				OnModeChangeTrace.Entry(ResourceStrings.DB2DebugLaunch_DebugEventsHandler_OnModeChange_String, TraceRouter.Component.Debugger, 3, ResourceStrings.DB2DebugLaunch_DebugEventsHandler_OnModeChange_String, 0);

				try
				{
					// Only handle the return to design mode of a session we advised.
					if (m_dwDebuggerEventsCookie == 0)
						return retVal;

					// Any bit set other than the Enc flag means a mode other than design, so the
					// handler returns and waits for a later call.
					if ((dbgmodeNew & ~DBGMODE.DBGMODE_Enc) != 0)
						return retVal;

					OnModeChangeTrace.Info(0, ResourceStrings.DB2DebugLaunch_DebugEventsHandler_OnModeChange_String);

					if (m_environment != null)
						m_environment.ChangeDebugState(DebugState.Ready);

					// A null or empty postscript returns at once with success; the script runs
					// before the results are read.
					DB2DebugLaunch.RunScript(m_connection, m_postscript);

					// If a postscript was running, allow some time for it
					// to complete.
					m_stopEvent.WaitOne(3000, false);

					// The stop event is set at the end of RunnerThread.run, so if the wait ended
					// on the signal, the runner has already stored its DataSet; after a 3000 ms
					// timeout it may still be null and then no grid is shown.
					DataSet dataSet = null;
					lock (this)
					{
						dataSet = m_dataSet;
					}

					if (dataSet != null)
					{
						OnModeChangeTrace.Info(0, ResourceStrings.DB2DebugLaunch_DebugEventsHandler_OnModeChange_String);
						ShowResultsInDataGrid();
					}
					else
					{
						OnModeChangeTrace.Info(0, ResourceStrings.DB2DebugLaunch_DebugEventsHandler_OnModeChange_String);
					}

					// The DataSet is disposed and cleared after display, so the same results are
					// shown at most once.
					lock (this)
					{
						if (m_dataSet != null)
						{
							m_dataSet.Dispose();
							m_dataSet = null;
						}
					}

					// If the debugger service is missing, the cookie stays set and retVal becomes
					// E_FAIL, which also skips the breakpoint removal below.
					if (m_dwDebuggerEventsCookie != 0)
					{
						IVsDebugger debugger = DebuggerPackage.s_Instance.GetService<IVsDebugger>();

						if (debugger != null)
						{
							retVal = debugger.UnadviseDebuggerEvents(m_dwDebuggerEventsCookie);
							m_dwDebuggerEventsCookie = 0;
						}
						else
						{
							retVal = Microsoft.VisualStudio.VSConstants.E_FAIL;
						}
					}

					if (Microsoft.VisualStudio.ErrorHandler.Succeeded(retVal))
					{
						// Remove the breakpoints that were set in the routine.
						_DTE dte = DebuggerPackage.s_Instance.GetService<_DTE>();

						// Only breakpoints whose language matches the resource string and whose
						// location type is an address or RoutineBreakpointLocationType are
						// deleted; other breakpoints are left in place.
						foreach (Breakpoint breakpoint in dte.Debugger.Breakpoints)
						{
							string language = breakpoint.Language;
							dbgBreakpointLocationType locationType = breakpoint.LocationType;

							if (language == ResourceStrings.DB2DebugLaunch_DebugEventsHandler_OnModeChange_BreakpointLanguage
								&& (locationType == dbgBreakpointLocationType.dbgBreakpointLocationTypeAddress
									|| locationType == RoutineBreakpointLocationType))
							{
								breakpoint.Delete();
							}
						}
					}
				}
				finally
				{
					OnModeChangeTrace.Exit(0, retVal);
				}

				return retVal;
			}

			// Private instance variables
			private uint m_dwDebuggerEventsCookie = 0;
		    /// <summary>
		    /// Written by the runner thread through SetDataSet and read and disposed by
		    /// OnModeChange, always under lock(this).
		    /// </summary>
		    private DataSet m_dataSet = null;
			private VSConnection m_connection;
			private VSCommand m_command;
			private string m_schemaName;
			private string m_procedureName;
			private string m_specificName;
			private string m_postscript;
			private EventWaitHandle m_stopEvent;
			private DebugEnvironment m_environment;
		}

		/// <summary>
		/// Create a new thread to wait for the debugger to start the session.
		/// Once the session has started correctly, we will attach it to the engine.
		/// </summary>
		internal class RunnerThread
		{
			/// <summary>
			/// procedureOptions, settings and handler are required; the session commands and both
			/// events are stored without a check.
			/// </summary>
			public RunnerThread(ProcedureOptions procedureOptions,
				DebuggingSettings settings, VSCommand setSessionCommand, VSCommand clearSessionCommand,
				DebugEventsHandler handler, EventWaitHandle startEvent, EventWaitHandle stopEvent)
			{
				RunnerThreadTrace.Entry(ResourceStrings.DB2DebugLaunch_RunnerThread_Constructor_String, TraceRouter.Component.Debugger, 3, DB2DebugLaunch.fileName, 0);

				try
				{
					if (null == procedureOptions) { throw new ArgumentNullException(ResourceStrings.DB2DebugLaunch_RunnerThread_Constructor_String); }
					if (null == settings) { throw new ArgumentNullException(ResourceStrings.DB2DebugLaunch_RunnerThread_Constructor_String); }
					if (null == handler) { throw new ArgumentNullException(ResourceStrings.DB2DebugLaunch_RunnerThread_Constructor_String); }

					init(procedureOptions, settings, setSessionCommand, clearSessionCommand, handler, startEvent, stopEvent);
				}
				catch (System.Exception ex)
				{
					RunnerThreadTrace.Error(0, ex.ToString(), 0);
					throw ex;
				}
				finally
				{
					RunnerThreadTrace.Exit(0, 0);
				}
			}

			/// <summary>
			/// The thread is created here but not started; Start must be called once afterwards to
			/// run it.
			/// </summary>
			private void init(ProcedureOptions procedureOptions,
				DebuggingSettings settings, VSCommand setSessionCommand, VSCommand clearSessionCommand,
				DebugEventsHandler handler, EventWaitHandle startEvent, EventWaitHandle stopEvent)
			{
				RunnerThreadInitTrace.Entry(ResourceStrings.DB2DebugLaunch_RunnerThread_init_string, TraceRouter.Component.Debugger, 3, DB2DebugLaunch.fileName, 0);

				try
				{
					// Initialize member variables.
					m_procedureOptions = procedureOptions;
					m_settings = settings;
					m_setSessionCommand = setSessionCommand;
					m_cleanupSessionCommand = clearSessionCommand;
					m_debugEventsHandler = handler;
					m_startEvent = startEvent;
					m_stopEvent = stopEvent;
					m_thread = new Thread(new ThreadStart(this.run));
				}
				finally
				{
					RunnerThreadInitTrace.Exit(0, 0);
				}
			}

			internal void Start()
			{
				m_thread.Start();
			}

			/// <summary>
			/// The flag is set before signalling, inside the same lock that run takes after waking,
			/// so a run woken by this signal always sees m_stopped as true.
			/// </summary>
			internal void Stop()
			{
				lock (this)
				{
					m_stopped = true;
					m_startEvent.Set();
				}
			}

			public void run()
			{
				runTrace.Entry(ResourceStrings.DB2DebugLaunch_RunnerThread_run_String, TraceRouter.Component.Debugger, 3, DB2DebugLaunch.fileName, 0);

				try
				{
					// Wait for debugging session to start.
					runTrace.Info(0, ResourceStrings.DB2DebugLaunch_RunnerThread_run_String);
					// Blocks without a timeout until the start event is set, either by Stop or by
					// any other holder of the named event.
					m_startEvent.WaitOne();
					bool stopped = false;

					// Synchronize, check stopped flag.
					lock (this)
					{
						// Check if stopped
						stopped = m_stopped;
					}

					// If not stopped, then execute the command; otherwise signal the stop event.
					if (!stopped)
					{
						runTrace.Info(0, ResourceStrings.DB2DebugLaunch_RunnerThread_run_String);

						// The DataSet, or null, is handed to the handler, which shows it when
						// Visual Studio returns to design mode.
						DataSet dataSet = ExecuteCommandDebug();
						m_debugEventsHandler.SetDataSet(dataSet);
					}
					else
					{
						runTrace.Info(0, ResourceStrings.DB2DebugLaunch_RunnerThread_run_String);
						m_stopEvent.Set();
					}
				}
				catch (Exception ex)
				{
					// Exceptions stop here because an exception escaping a thread's start method
					// ends the process.
					runTrace.Error(0, ex.ToString(), 0);
				}
				finally
				{
					try
					{
						runTrace.Info(0, ResourceStrings.DB2DebugLaunch_RunnerThread_run_String);

						// The stop event is set on every path, including the stopped and failed
						// ones; being manual-reset, setting it twice is harmless, and it releases
						// OnModeChange's wait.
						m_stopEvent.Set();
						runTrace.Info(0, ResourceStrings.DB2DebugLaunch_RunnerThread_run_String);
					}
					catch (Exception ex)
					{
						runTrace.Error(0, ex.ToString(), 0);
					}

					runTrace.Exit(0, 0);
				}
			}

			private DataSet ExecuteCommandDebug()
			{
				DataSet result = null;

				ExecuteCommandDebugTrace.Entry(ResourceStrings.DB2DebugLaunch_RunnerThread_ExecuteCommand_String, TraceRouter.Component.Debugger, 3, ResourceStrings.DB2DebugLaunch_RunnerThread_ExecuteCommand_String, 0);

				try
				{
					#region "Initialize member variables."
					String schemaProcName = m_settings.getRoutineNameAndSchema();
					String errorMessage = null;
					VSCommand command = m_procedureOptions.command;
					IDbDataParameter iParm = null;
					DB2Parameter dsParm;

					ArrayList objArrayParams = new ArrayList();
					IDataParameterCollection oleDbParms = command.DbCommandInst.Parameters;

					// Each parameter of the dialog's command is copied into a new DB2Parameter
					// with the same name, type, size, direction, nullability, precision, scale,
					// source column, version and value; the cast requires every parameter to be a
					// DB2Parameter.
					foreach (IDataParameter oParm in oleDbParms)
					{
						dsParm = (DB2Parameter)oParm;

						iParm = new DB2Parameter(dsParm.ParameterName
							, dsParm.DB2Type
							, dsParm.Size
							, dsParm.Direction
							, dsParm.IsNullable
							, dsParm.Precision
							, dsParm.Scale
							, dsParm.SourceColumn
							, dsParm.SourceVersion
							, dsParm.Value);

						objArrayParams.Add(iParm);
					}

					DBTaskFactory taskFactory = new DBTaskFactory();
					TaskDispatcher td;
					VSDBTaskInformer itask = null;
					DbCommitRollback commit = DbCommitRollback.Rollback;
					bool commitAfterCommand;
					#endregion

					#region "Create necessary task and task informer objects"
					ExecuteCommandDebugTrace.Info(0, ResourceStrings.DB2DebugLaunch_RunnerThread_ExecuteCommand_String);
					td = TaskDispatcher.Instance(null);

					// The command commits only when the options ask for it; otherwise it keeps the
					// Rollback default.
					commitAfterCommand = m_procedureOptions.commitAfterExecute;
					if (commitAfterCommand)
						commit = DbCommitRollback.Commit;

					int sessionID = m_settings.getSessionID();
					// The informer is keyed by the session ID as text, the same ID given to
					// InitializeDebug, and carries the copied parameters and the commit choice.
					itask = new VSDBTaskInformer(sessionID.ToString(), objArrayParams, commit);

					ExecuteCommandDebugTrace.Info(0, ResourceStrings.DB2DebugLaunch_RunnerThread_ExecuteCommand_String + schemaProcName);
					// The task runs the routine under its schema-qualified name with the same
					// settings as the debug launch; a null task becomes
					// TaskCreationFailedException.
					DBQueryTask dbTask = taskFactory.CreateTask(schemaProcName, itask, 0, null, td, m_settings);

					if (null == dbTask)
					{
						ExecuteCommandDebugTrace.Info(0, ResourceStrings.DB2DebugLaunch_RunnerThread_ExecuteCommand_String);
						throw new TaskCreationFailedException();
					}
					dbTask.SetTaskName(schemaProcName);
					#endregion "Create necessary task and task informer objects"

					#region "Execute the stored procedure"
					ExecuteCommandDebugTrace.Info(0, ResourceStrings.DB2DebugLaunch_RunnerThread_ExecuteCommand_String);

					try
					{
						ArrayList res = dbTask.InvokeTaskMultipleResults(out errorMessage);

						// Only a single result becomes the return value; for example, zero results
						// or two result sets both leave result null, so no grid is shown.
						if (res.Count == 1)
						{
							result = (DataSet)res[0];
						}
					}
					catch (System.Exception ex)
					{
						ExecuteCommandDebugTrace.Error(0, ex.ToString(), 0);
						throw ex;
					}

					ExecuteCommandDebugTrace.Info(0, ResourceStrings.DB2DebugLaunch_RunnerThread_ExecuteCommand_String);

					// A non-empty error message is written to the debug output and thrown as
					// TaskExecutionFailedException; run catches it, so the handler's DataSet stays
					// null.
					if (errorMessage != null && errorMessage.Length > 0)
					{
						DebuggerPackage.s_Instance.WriteDebugMessage(errorMessage + ResourceStrings.DB2DebugLaunch_RunnerThread_ExecuteCommand_String);
						throw new TaskExecutionFailedException(errorMessage);
					}
					#endregion
				}
				finally
				{
					ExecuteCommandDebugTrace.Exit(0, result == null ? 0 : 1);
				}

				return result;
			}

			// private instance members
			private ProcedureOptions m_procedureOptions;
			/// <summary>
			/// These fields are set once in init, before the thread starts, and are only read
			/// afterwards.
			/// </summary>
			private DebuggingSettings m_settings;
			private EventWaitHandle m_startEvent;
			private EventWaitHandle m_stopEvent;

			private Thread m_thread;
			private VSCommand m_setSessionCommand;
			private VSCommand m_cleanupSessionCommand;

			/// <summary>
			/// Written by Stop and read by run, both under lock(this).
			/// </summary>
			private bool m_stopped = false;

			private DebugEventsHandler m_debugEventsHandler;
		}

	}
}
