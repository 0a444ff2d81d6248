/*
 * Holds static helpers for the procedure debugger commands: running a stored procedure without
 * debugging and showing its results, deciding when the execute command is available, showing a
 * result set in a data view designer, collecting debug run options, starting and stopping the
 * debug daemon, and building the debugging settings. Both result paths open or reuse one designer
 * keyed by "schema.specificName", so a repeat run refreshes the same window. Daemon handling works
 * through a ref parameter: start creates the manager only when it is null, and stop nulls it out.
 * Each helper's trace object is created on entry and unwound before it returns.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Data;
using IBM.Data.Tools.IBMObjects;
using IBM.Data.Tools.GUI.Designers;
using IBM.Data.Tools.GUI.Designers.DataView;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Widgets;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.db2vcnui;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Debugger.Unified.Client;
using EnvDTE;

using IBM.Data.Tools.Provider.Package.Common;

namespace IBM.Data.Tools.Debugger
{
    /// <summary>
    /// Options gathered by RunProcedureOptionsDialog from the run options dialog in debug mode.
    /// </summary>
    class ProcedureOptions
    {
        /// <summary>
        /// Command object prepared by the dialog's parameter view, holding the procedure call and
        /// its parameter values.
        /// </summary>
        public VSCommand command;
        /// <summary>
        /// Text from the dialog's prescript box, copied as entered.
        /// </summary>
        public string prescript;
        /// <summary>
        /// Text from the dialog's postscript box, copied as entered.
        /// </summary>
        public string postscript;
        /// <summary>
        /// Checked state of the dialog's commit after execute option.
        /// </summary>
        public bool commitAfterExecute;
    }

    /// <summary>
    /// The class is hidden from COM; all members are static, so no instance is created.
    /// </summary>
    [ComVisible(false)]
    public class DebugLaunchHelpers
    {
        /// <summary>
        /// Private constructor so callers use only the static members.
        /// </summary>
        private DebugLaunchHelpers() {}

        /// <summary>
        /// Source file name passed to every MethodTrace created here.
        /// </summary>
        static private string fileName = "DebugLaunchHelpers.cs";

        /// <summary>
        /// Each call of ExecuteWithoutDebugging replaces this field with a new trace object.
        /// </summary>
        static private MethodTrace ExecuteWithoutDebuggingTrace = new MethodTrace();

        /// <summary>
        /// Validates the names and the connection, shows the run options dialog in execute mode,
        /// and on OK sends the result and command to a data view designer. Every exception,
        /// including the validation ones, is reported to the user through the package and not
        /// rethrown, so callers never see a failure.
        /// </summary>
        static internal void ExecuteWithoutDebugging(VSConnection vsConn, string procedureName, string schemaName, string uniqueName)
        {
            int
              iTraceItem = 0;

            // The entry trace made here is paired with the unwind in the finally block, so it is
            // unwound on every path.
            ExecuteWithoutDebuggingTrace = new MethodTrace(iTraceItem++, MethodTrace.Area.METHODENTRY, 3, fileName, "g_ExecuteWithoutDebugging");
            try
            {
                // The checks run in this order: schema name, then specific name, then connection;
                // the first one that fails decides which exception is reported.
                if (schemaName == null || schemaName == "")
                {
                    throw new SchemaNameNotSpecifiedException();
                }
                // *** we need a 3 part specific name
                if (uniqueName == null || uniqueName == "")
                {
                    throw new SpecificNameNotSpecifiedException();
                }
                if (vsConn == null)
                {
                    ExecuteWithoutDebuggingTrace.report(0, "connection is null!");
                    throw new ConnectionNotFoundException();
                }

                string displayName;
                // When the specific name and the procedure name are the same, only one is shown. A
                // null procedureName makes Equals return false and takes the concatenation branch.
                if (uniqueName.Equals(procedureName))
                {
                    displayName = uniqueName;
                }
                else
                {
                    displayName = uniqueName + "" + procedureName + "";
                }

                // The dialog lets the user enter parameter values and builds the command; nothing
                // is executed here if the user cancels.
                ProcedureRunOptionsDlg runOptDlg = new ProcedureRunOptionsDlg(ProcParamDataView.MODE.EXECUTE,
                                                                              vsConn,
                                                                              schemaName,
                                                                              uniqueName,
                                                                              procedureName);
                // The widget is taken before the dialog is shown so that its Result and vsCmd can
                // still be read after the dialog closes.
                ProcParamDataView view = runOptDlg.ProcedureRuntOptionWidget;
                runOptDlg.ShowDialog();
                // *** check to see if the user chose OK or CANCEL
                if (runOptDlg.DialogResult == DialogResult.OK)
                {
                    // A null result is replaced by an empty DataTable, so the designer always gets
                    // a data object in the first user data slot.
                    object result = view.Result;
                    if (result == null)
                    {
                        result = new DataTable();
                    }

                    // *** get the command object from the run opt dlg
                    VSCommand vsCmd = view.vsCmd;

                    // The designer is opened only if a data view hierarchy is found for this
                    // connection; otherwise the method ends without a message.
                    DataViewHierarchyAccessor viewHierarchy = null;
                    if (MVSDataHelpers.s_GetDataViewHierarchy(DebuggerPackage.s_Instance.GetService<DataProviderManager>(),
                                                              DebuggerPackage.s_Instance.GetService<DataExplorerConnectionManager>(),
                                                              DebuggerPackage.s_Instance.GetService<DataConnectionFactory>(),
                                                              vsConn,
                                                              out viewHierarchy))
                    {
                        // The designer reads user data by position: result, separator, schema,
                        // display name, command, connection name, connection, specific name,
                        // procedure name. ShowResultsInDataGrid builds the same layout, so both
                        // must change together.
                        object[] userData = new object[] { result, "\\", schemaName, displayName, vsCmd, vsConn.DataConn.Name, vsConn, uniqueName, procedureName };

                        // *** Is there already a results designer open for this procedure
                        IBMVSDesigner designer = IBMVSDesignerManager.FindDesigner(DataViewDesignerFactory.DataViewDesignerFactoryID, schemaName + "." + uniqueName);

                        // An open designer is reused: its user data and hierarchy are replaced,
                        // and then its first view is refreshed and activated. A second run of
                        // "S.P1", for example, updates the existing window and opens no new one.
                        if (designer != null)
                        {
                            designer.UserData = userData;
                            designer.DataViewHierarchy = viewHierarchy;

                            IBMVSDesignerView designerView = designer.ListOfDesignerViews[0] as IBMVSDesignerView;

                            // The refresh must follow the UserData assignment so that the view
                            // shows the new result and not the old one.
                            designerView.RefreshViewData();
                            ((IBMVSDesignerCore)designerView).Activate();
                            // Activate is called on the view first and then on the designer. Any
                            // error from the Focus call below, such as a failed cast to Control,
                            // is ignored because focus is only cosmetic.
                            designer.Activate();

                            // *** bring the window to the front
                            try
                            {
                                ((Control)designerView).Focus();
                            }
                            catch (Exception) { }
                        }
                        else
                        {
                            // A new designer gets the user data at launch and the hierarchy right
                            // after, so it ends up in the same state as a reused one.
                            designer = IBMVSDesignerManager.LaunchDesigner(DataViewDesignerFactory.DataViewDesignerFactoryID, schemaName + "." + uniqueName, (Core)null, "", userData, "");
                            designer.DataViewHierarchy = viewHierarchy;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The full exception text goes to the trace, and then the package shows it under
                // the execute caption.
                ExecuteWithoutDebuggingTrace.report(0, e.ToString());
                DebuggerPackage.s_Instance.ReportException(e, ResourceIDs.ExecuteExceptionCaption);
            }
            finally
            {
                ExecuteWithoutDebuggingTrace.unwind(0);
            }
        }

        /// <summary>
        /// Shared by both QueryStatusExecute overloads; each call replaces it.
        /// </summary>
        static private MethodTrace QueryStatusExecuteTrace = new MethodTrace();

        /// <summary>
        /// Sets visible and enabled to true only when the IDE debugger is in design mode. In break
        /// or run mode both stay false.
        /// </summary>
        static internal void QueryStatusExecute(VSConnection connection,
            string procedureName,
            string procedureSchema,
            string specificName,
            out bool visible,
            out bool enabled)
        {
            int
              iTraceItem = 0;

            QueryStatusExecuteTrace = new MethodTrace(iTraceItem++, MethodTrace.Area.METHODENTRY, 7, fileName, "g_QueryStatusExecute");
            // Both outputs start false, so if the DTE lookup or the mode check throws, the command
            // is hidden and disabled and the exception is only traced.
            visible = false;
            enabled = false;
            try
            {
                EnvDTE._DTE obj = DebuggerPackage.s_Instance.GetService<EnvDTE._DTE>();
                // Any debugger mode other than design mode counts as debugging here, including
                // break mode.
                bool isReallyDebugging = obj.Debugger.CurrentMode != dbgDebugMode.dbgDesignMode;

                if (isReallyDebugging)
                {
                    visible = false;
                    enabled = false;
                }
                else
                {
                    visible = true;
                    enabled = true;
                }
            }
            catch (Exception e)
            {
                QueryStatusExecuteTrace.report(0, e.ToString());
            }
            finally
            {
                QueryStatusExecuteTrace.unwind(0);
            }
        }

        /// <summary>
        /// Gives the same result as the overload that takes a connection, because it makes the same
        /// debugger mode check.
        /// </summary>
        static internal void QueryStatusExecute(string procedureName,
            string procedureSchema,
            string specificName,
            out bool visible,
            out bool enabled)
        {
            int
              iTraceItem = 0;

            QueryStatusExecuteTrace = new MethodTrace(iTraceItem++, MethodTrace.Area.METHODENTRY, 7, fileName, "g_QueryStatusExecute");
            visible = false;
            enabled = false;
            try
            {
                EnvDTE._DTE obj = DebuggerPackage.s_Instance.GetService<EnvDTE._DTE>();
                bool isReallyDebugging = obj.Debugger.CurrentMode != dbgDebugMode.dbgDesignMode;

                if (isReallyDebugging)
                {
                    visible = false;
                    enabled = false;
                }
                else
                {
                    visible = true;
                    enabled = true;
                }
            }
            catch (Exception e)
            {
                QueryStatusExecuteTrace.report(0, e.ToString());
            }
            finally
            {
                QueryStatusExecuteTrace.unwind(0);
            }
        }

        static private MethodTrace ShowResultsInDataGridTrace = new MethodTrace();

        /// <summary>
        /// Shows a data set in the data view designer for "schema.uniqueName", reusing an open one
        /// the same way ExecuteWithoutDebugging does. A null set, a set with no tables, or a
        /// missing hierarchy is only traced; the user sees no message.
        /// </summary>
        static internal void ShowResultsInDataGrid(VSCommand cmd, DataSet ds, string schemaName, string procedureName, string dataConnectionName, VSConnection vsConn, string uniqueName)
        {
            object[] userData = null;
            int
                iTraceItem = 0;
            IBMVSDesigner designer = null;

            ShowResultsInDataGridTrace = new MethodTrace(iTraceItem++, MethodTrace.Area.METHODENTRY, 3, fileName, "g_ShowResultsInDataGrid");

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    // procedureName fills both the display name slot and the last slot, in the
                    // positional layout the designer expects. vsConn must be non-null here because
                    // its DataConn is read.
                    userData = new object[] { ds, "\\", schemaName, procedureName, cmd, vsConn.DataConn.Name, vsConn, uniqueName, procedureName };

                    DataViewHierarchyAccessor viewHierarchy = null;
                    if (MVSDataHelpers.s_GetDataViewHierarchy(DebuggerPackage.s_Instance.GetService<DataProviderManager>(),
                                                              DebuggerPackage.s_Instance.GetService<DataExplorerConnectionManager>(),
                                                              DebuggerPackage.s_Instance.GetService<DataConnectionFactory>(),
                                                              vsConn,
                                                              out viewHierarchy))
                    {
                        // *** Is there already a results designer open for this procedure
                        designer = IBMVSDesignerManager.FindDesigner(DataViewDesignerFactory.DataViewDesignerFactoryID, schemaName + "." + uniqueName);

                        if (designer != null)
                        {
                            designer.UserData = userData;
                            designer.DataViewHierarchy = viewHierarchy;

                            // The first view in the designer's list is the one that gets refreshed
                            // and focused.
                            IBMVSDesignerView designerView = designer.ListOfDesignerViews[0] as IBMVSDesignerView;

                            designerView.RefreshViewData();
                            ((IBMVSDesignerCore)designerView).Activate();
                            designer.Activate();

                            // *** bring the window to the front
                            try
                            {
                                ((Control)designerView).Focus();
                            }
                            catch (Exception) { }
                        }
                        else
                        {
                            // Unlike ExecuteWithoutDebugging, this branch assigns no hierarchy to
                            // the newly launched designer; a null designer is only traced.
                            designer = IBMVSDesignerManager.LaunchDesigner(DataViewDesignerFactory.DataViewDesignerFactoryID, schemaName + "." + uniqueName, (Core)null, "", userData, "");
                            if (designer == null)
                            {
                                ShowResultsInDataGridTrace.report(0, "");
                            }
                        }
                    }
                    else
                    {
                        ShowResultsInDataGridTrace.report(0, "data connection is null!");
                    }
                }
                else
                {
                    ShowResultsInDataGridTrace.report(0, "");
                }
            }
            else
            {
                ShowResultsInDataGridTrace.report(0, "data set is null!");
            }

            // Unwind is called after the if chain and not in a finally block, so it runs only when
            // no exception was thrown.
            ShowResultsInDataGridTrace.unwind(0);
        }

        static private MethodTrace RunProcedureOptionsDialogTrace = new MethodTrace();

        /// <summary>
        /// Shows the run options dialog in debug mode and returns true only when the user pressed
        /// OK. In that case procedureOptions holds the dialog's command, prescript, postscript and
        /// commit flag; otherwise it is null.
        /// </summary>
        static internal bool RunProcedureOptionsDialog(VSConnection vsConn, string procedureName, string schemaName, string uniqueName, string version, out ProcedureOptions procedureOptions)
        {
            RunProcedureOptionsDialogTrace = new MethodTrace(0, MethodTrace.Area.METHODENTRY, 3, fileName, "g_RunProcedureOptionsDialog");
            procedureOptions = null;

            ProcedureRunOptionsDlg runOptDlg = new ProcedureRunOptionsDlg(ProcParamDataView.MODE.DEBUG, vsConn, schemaName, uniqueName, procedureName);
            ProcParamDataView view = runOptDlg.ProcedureRuntOptionWidget;
            // The option values are read from the widget after the dialog has closed, so it must
            // stay usable after ShowDialog returns.
            if (runOptDlg.ShowDialog() == DialogResult.OK)
            {
                procedureOptions = new ProcedureOptions();
                procedureOptions.command = view.vsCmd;
                procedureOptions.prescript = view.Prescript.Text;
                procedureOptions.postscript = view.Postscript.Text;
                procedureOptions.commitAfterExecute = view.CommitAfterExecute.Checked;
            }

            RunProcedureOptionsDialogTrace.unwind(0);
            return procedureOptions != null;
        }

        /// <summary>
        /// Starts the debug host process from the tools install folder with a hidden window. It
        /// then blocks the calling thread until that process exits, checking once a second. The
        /// daemonManager argument is not read or changed.
        /// </summary>
        static internal void startDaemonManager(ref IDaemonManager daemonManager)
        {
            System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();

            String toolsInstallPath = VSHelperFncs.GetToolsInstallPath();

            processStartInfo.FileName = toolsInstallPath + "\\" + "idebughostprocess.exe";

            processStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            System.Diagnostics.Process daemonProcess = new System.Diagnostics.Process();
            daemonProcess.StartInfo = processStartInfo;
            daemonProcess.EnableRaisingEvents = true;
            daemonProcess.Start();
            // If the host process never exits, this loop never ends; it returns on the first check
            // after exit.
            while (!daemonProcess.HasExited)
            {
                System.Threading.Thread.Sleep(1000);
            }
            int returnCode = daemonProcess.ExitCode;
            // Close releases the Process object's resources once the exit code has been read.
            daemonProcess.Close();
        }

        /// <summary>
        /// Creates a daemon manager from the settings only when the ref argument is null, then
        /// starts it. If start throws, the ref is set to null before the exception is rethrown, so
        /// the next call builds a fresh manager.
        /// </summary>
        static internal void startDaemonManager(ref IDaemonManager daemonManager, ref DebuggingSettings settings)
        {
            #region trace
            int
                iTraceItem = 0;

            MethodTrace startDaemonMgrTrace = new MethodTrace(iTraceItem++, MethodTrace.Area.METHODENTRY, 3, fileName, "startDaemonManager - daemon manager with settings");
            #endregion
            try
            {
                if (daemonManager == null)
                {
                    // Exceptions from creation are outside the inner catch: they propagate without
                    // nulling the ref, which is still null in that case anyway.
                    daemonManager = DaemonManagerFactoryUD.CreateDaemonManager(ref settings);
                }

                try
                {
                    // The status bar text is set before start, so it is visible while the daemon
                    // starts.
                    DebuggerPackage.SetStatusBarText(ResourceIDs.StatusStartingDaemon);

                    daemonManager.start();
                }
                catch (Exception e)
                {
                    startDaemonMgrTrace.report(0, e.ToString());
                    daemonManager = null;
                    throw;
                }
            }
            finally
            {
                #region trace unwind
                startDaemonMgrTrace.unwind(0);
                #endregion
            }
        }

        /// <summary>
        /// Stops the manager and nulls the caller's reference, so a second call does nothing. A
        /// null manager is only traced.
        /// </summary>
        internal static void stopDaemonManager(ref IDaemonManager daemonManager)
        {
            #region trace
            int
                iTraceItem = 0;

            MethodTrace stopDaemonMgrTrace = new MethodTrace(iTraceItem++, MethodTrace.Area.METHODENTRY, 3, fileName, "stopDaemonManager - daemon manager");
            #endregion
  
            if (daemonManager != null)
            {
                DebuggerPackage.SetStatusBarText(ResourceIDs.StatusStoppingDaemon);
                daemonManager.stop();
                daemonManager = null;
            }
            #region trace unwind
            stopDaemonMgrTrace.unwind(0);
            #endregion
        }

        /// <summary>
        /// Builds the settings object passed to the daemon manager from the caller's values and
        /// from registry values. Any registry value that cannot be read falls back to the
        /// DebuggingSettings default. Exceptions are traced and rethrown.
        /// </summary>
        internal static IBM.Data.Tools.db2vcxml.DebuggingSettings CreateDebuggingSettings(string connectionXML, 
                                                                                          string implementationName, 
                                                                                          string sessionManagerConnectionString,
                                                                                          UInt16 port, 
                                                                                          string mode)

        {
            #region trace
            int
                iTraceItem = 0;

            MethodTrace CreateDebuggingSettings = new MethodTrace(iTraceItem++, MethodTrace.Area.METHODENTRY, 3, fileName, "CreateDebuggingSettings");
            #endregion

            IBM.Data.Tools.db2vcxml.DebuggingSettings debuggingSettings = null;
            try
            {
                debuggingSettings = new IBM.Data.Tools.db2vcxml.DebuggingSettings();

                // Whitespace-only connection XML is not set. A null connectionXML throws
                // NullReferenceException here, which the catch below traces and rethrows.
                if (connectionXML.Trim().Length > 0) //*** if we somehow wind up with an empty connection XML, the debugger will blow up on the unified side 
                {
                    debuggingSettings.setConnectionXml(connectionXML);
                }

                // *** grab the current session timeout value from the registry
                long sessionTimeout = 0L;
                int timeoutInt = 0;

                bool success = LocalRegistry.GetSessionTimeout(out timeoutInt);

                if (success)
                {
                    sessionTimeout = (long)timeoutInt;
                }
                else
                {
                    sessionTimeout = DebuggingSettings.DefaultSessionTimeout;
                }

                debuggingSettings.setSessionTimeout(sessionTimeout);

                long maxVarLength = 0L;
                int maxVarLengthInt = 0;

                success = LocalRegistry.GetTraceMaxVariableLength(out maxVarLengthInt);
               
                if (success)
                {
                    maxVarLength = (long)maxVarLengthInt;
                }
                else
                {
                    maxVarLength = DebuggingSettings.DefaultMaxVariableLength;
                }

                debuggingSettings.setMaxVariableLength(maxVarLength);

                bool logXML = false;

                success = LocalRegistry.LogToXMLFile(out logXML);

                // *** if we got it.  ok.  if not, set it to the default
                if (!success)
                {
                    logXML = DebuggingSettings.DefaultLogXML;
                }

                debuggingSettings.setLogXML(logXML);

                System.DateTime now = System.DateTime.Now;
                // Keeps the low 31 bits of the tick count so the cast gives a non-negative int;
                // for example, ticks of 0x180000005 give a session ID of 5.
                int sessionID = (int)(now.Ticks & 0x7FFFFFFF);
                // The "N" format gives 32 hex digits without hyphens, which is a new unique name
                // for the stop event in each session.
                string stopEventName = Guid.NewGuid().ToString("N");
                
                debuggingSettings.setSessionID(sessionID);
                debuggingSettings.setStopEventName(stopEventName);
                
                string outValue = null;
                // The provider name read from the settings at this point depends on the connection
                // XML set above. Only when it is non-empty is the session manager connection
                // string passed by ref to be rewritten with its password.
                outValue = debuggingSettings.getProviderName();
                if (!string.IsNullOrEmpty(outValue))
                {
                    DebuggerPackage.ConnectionStringWithPasswordFromConnectionStringWithoutPassword(outValue, ref sessionManagerConnectionString);
                }

                debuggingSettings.setSessionManagerConnectionString(sessionManagerConnectionString);

                // A port of 0 means no fixed port, so the entry is removed rather than set to
                // zero.
                if (port != 0)
                {
                    debuggingSettings.setDebuggerDaemonPort(port);
                }
                else
                {
                    debuggingSettings.removeDebuggerDaemonPort();
                }

                // The daemon host entry is always removed.
                debuggingSettings.removeDebuggerDaemonHost();

                // *** grab the trace level
                UInt16 traceLevel = 0;

                success = LocalRegistry.TraceLevel(out traceLevel);

                if (!success)
                {
                    traceLevel = DebuggingSettings.DefaultTraceLevel;
                }
                debuggingSettings.setTraceLevel(traceLevel);

                debuggingSettings.setImplementationName(implementationName);
                debuggingSettings.setMode(mode);

                // The finished settings are traced as XML before they are returned.
                CreateDebuggingSettings.report(0, debuggingSettings.asXML());
            }
            catch (Exception e)
            {
                CreateDebuggingSettings.report(0, e.ToString());
                throw e;
            }
            finally
            {
                #region trace unwind
                CreateDebuggingSettings.unwind(0);
                #endregion
            }
            return debuggingSettings;
        }

        /// <summary>
        /// Looks up a Server Explorer connection by name and returns its connection string. The
        /// other value returned by the lookup is discarded. The result is null if the lookup leaves
        /// it unset.
        /// </summary>
        internal static string ConnectionStringFromConnectionName(string sessionManagerConnectionName)
        {
            string connString = null;
            string tempString = null;

            Microsoft.VisualStudio.Data.DataConnectionFactory cnFactory = DebuggerPackage.s_Instance.GetService<Microsoft.VisualStudio.Data.DataConnectionFactory>();
            Microsoft.VisualStudio.Data.DataExplorerConnectionManager cnManager = DebuggerPackage.s_Instance.GetService<Microsoft.VisualStudio.Data.DataExplorerConnectionManager>();
            Microsoft.VisualStudio.Data.DataProviderManager providerManager = DebuggerPackage.s_Instance.GetService<Microsoft.VisualStudio.Data.DataProviderManager>();

            MVSDataHelpers.s_GetDataConnectionInformation(cnFactory, cnManager, providerManager, sessionManagerConnectionName, out tempString, out connString);

            return connString;
        }
    }
}
