/*
 * Checks whether a database connection has the debugger's helper stored procedures and, if any are
 * missing, helps the user create them. CheckDebugSupport is the entry point: it checks that the
 * provider supports the feature, then runs one catalog query per procedure to list the absent
 * ones. It then shows a dialog, and the user's choice either runs the generated DDL on the
 * connection or opens it in a script designer. Both paths build their text with ProduceScript. A
 * failed creation falls back to the script designer, so the user can still run the DDL by hand.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Network.Framework;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Package.Common;
using IBM.Data.Tools.Task.Common;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Debugger.IDE
{
    /// <summary>
    /// The fixed GUID gives this class a stable COM identity, so it can be found through interop by
    /// that identifier.
    /// </summary>
    [Guid("f9df2ec1-2e0f-46c8-9f04-f633ab14bce0")]
    public class CheckDebugSupportForLUWv8 : ICheckDebugSupport
    {
        /// <summary>
        /// The helper procedures the debugger needs, each built from three strings. The
        /// missing-procedure check reads each entry's CatalogName and CatalogSchema, and
        /// ProduceScript reads its CreateStatement. Array order sets the order of both the missing
        /// list and the generated script.
        /// </summary>
        private StoredProcedure[] procedures = new StoredProcedure[] {
			new StoredProcedure("WAIT_FOR_EVENT", "SET SERVEROUTPUT ON","CREATE OR REPLACE PROCEDURE WAIT_FOR_EVENT ( monitorName IN VARCHAR(128), pollIntervalSecs IN NUMERIC(10,2), EventName OUT VARCHAR(512), EventCondition OUT VARCHAR(1024), EventDetails BLOB(1M) ) LANGUAGE SQL BEGIN DECLARE returnStatus INT; DECLARE id BIGINT; DECLARE monRows INT; DECLARE totalFreqLcks BIGINT; DECLARE secs INT; DECLARE msecs INT; DECLARE sleepTime INTEGER; DECLARE EventColumn VARCHAR(512); DECLARE ConditionColumn VARCHAR(1024); DECLARE DetailsColumn VARCHAR(1048576); DECLARE stmt STATEMENT; DECLARE evmonDesc RESULT_SET_LOCATOR VARYING; DECLARE pollSecs INT; DECLARE pollMsecs INT; SET EventName = NULL; SET EventCondition = NULL; SET EventDetails = NULL; SET pollSecs = FLOOR(pollIntervalSecs); SET pollMsecs = (pollIntervalSecs - pollSecs) * 1000000; SELECT COALESCE( MAX (event_monitor_id), 0 ) INTO id FROM SYSCAT.EVENTLOG; PREPARE stmt FROM 'DESCRIBE RESULT TABLE ai'; ASSOCIATE RESULT SET LOCATORS (evmonDesc) WITH PROCEDURE PROCESS_EVENTS; EXECUTE stmt INTO SQLDA FOR PROCEDURE PROCESS_EVENTS; PREPARE stmt FROM 'CALL PROCESS_EVENTS(?, ?, ?)'; WHILE EventName IS NULL DO EXECUTE stmt USING monitorName, id, 0; IF (returnStatus <> 0) THEN SET EventName = '?ERROR?'; SET EventCondition = 'E'; CLOSE evmonDesc; RETURN; END IF; IF SQLROWCOUNT > 0 THEN ALLOCATE CURSOR ai USING SQLDA; END IF; IF SQLROWCOUNT > 0 THEN BEGIN DYNAMIC RESULT SETS 1; DECLARE eventCursor CURSOR WITH RETURN TO CALLER FOR SELECT event_monitor_id, event_time, event_name FROM SYSCAT.EVENTLOG WHERE event_monitor_id > id ORDER BY event_monitor_id ASC WITH UR; OPEN eventCursor; END; END IF; FETCH FROM ai INTO EventColumn, ConditionColumn, DetailsColumn; IF (EventColumn = 'F_LCKWT') THEN SET id = COALESCE(id, 0); SELECT SUM(event_received_freq_lcks) INTO totalFreqLcks FROM SYSCAT.EVENTLOG WHERE event_monitor_id <= id; WHILE totalFreqLcks <= 0 DO SET secs = pollSecs; SET msecs = pollMsecs; CALL WLM_WAIT_FOR_TIME( secs, msecs ); SELECT SUM(event_received_freq_lcks) INTO totalFreqLcks FROM SYSCAT.EVENTLOG WHERE event_monitor_id <= id; END WHILE; END IF; IF (DetailsColumn IS NOT NULL) THEN SET EventName = EventColumn; SET EventCondition = ConditionColumn; SET EventDetails = DetailsColumn; END IF; IF EventName IS NULL THEN SET sleepTime = CEIL(pollIntervalSecs * 1000); CALL DBMS_LOCK.SLEEP(sleepTime); END IF; END WHILE; CLOSE evmonDesc; END"),
			new StoredProcedure("START_DBGSTMT_EVMON", "SET SERVEROUTPUT ON","CREATE OR REPLACE PROCEDURE START_DBGSTMT_EVMON( applId IN BIGINT, monitorName OUT CHAR(18)) LANGUAGE SQL BEGIN DECLARE dbgEvmonName CHAR(18); DECLARE evmonCreateDDL VARCHAR(512); DECLARE uow_id INT; SET monitorName = 'DBGSTMTEVMON'; SET dbgEvmonName = monitorName; TRIG_LOOP: LOOP IF EXISTS (SELECT 1 FROM SYSCAT.EVENTMONITORS WHERE evmonname = monitorName) = 0 THEN LEAVE TRIG_LOOP; END IF; SET monitorName = 'DBGS' || SUBSTR(RTRIM(CHAR(RAND() * BIGINT(10000000000))),1,13); END LOOP; SET evmonCreateDDL = 'CREATE EVENT MONITOR ' || monitorName || ' FOR STATEMENTS WRITE TO UNFORMATTED EVENT TABLE (&&OverrideTableName&&ConnHeader) MANUALSTART; '; EXECUTE IMMEDIATE evmonCreateDDL; PREPARE stmt FROM 'SELECT COALESCE(app_id, -1) FROM TABLE(WLM_GET_CONN_ENV()) WHERE execution_id = VALUE(CURRENT USER, SESSION_USER) AND (connection_type = ''ADMINISTRATIVE'' OR SYSTEM_ATTR_VALUE(''dbg_usedefaultvalue'') = ''HARDCODED'')'; ASSOCIATE LOCATORS (dbgC01) WITH PROCEDURE SYSPROC.WLM_GET_CONN_ENV; PREPARE stmt2 FROM 'SELECT item_value INTO :? FROM TABLE(WLM_GET_CONN_ENV() ) WHERE item_name = ''prep_time_best'' AND (connection_type = ''ADMINISTRATIVE'' OR SYSTEM_ATTR_VALUE(''dbg_usedefaultvalue'') = ''HARDCODED'')'; ASSOCIATE LOCATORS (dbgC02) WITH PROCEDURE SYSPROC.WLM_GET_CONN_ENV; OPEN dbgC01; FETCH dbgC01 INTO applId; CASE WHEN applId = -1 THEN OPEN dbgC02; FETCH dbgC02 INTO uow_id; IF uow_id IS NULL OR uow_id < 0 THEN SET activate_dbgStmt_evmon = 0; SET monitorName = null; END IF; SET predicateStr = 'CONN_ID = ' || CHAR(uow_id) ; EXECUTE IMMEDIATE 'ALTER EVENT MONITOR ' || dbgEvmonName || ' FOR STATEMENTS WHERE ' || predicateStr; ELSE SET predicateStr = 'APPLICATION_HANDLE = ' || CHAR(applId); EXECUTE IMMEDIATE 'ALTER EVENT MONITOR ' || dbgEvmonName || ' FOR STATEMENTS WHERE ' || predicateStr; END CASE; CLOSE dbgC01; IF monitorName IS NOT NULL THEN EXECUTE IMMEDIATE 'SET EVENT MONITOR ' || monitorName || ' STATE = 1'; END IF; END"),
			new StoredProcedure("STOP_DBGSTMT_EVMON", "SET SERVEROUTPUT ON","CREATE OR REPLACE PROCEDURE STOP_DBGSTMT_EVMON( monitorName IN CHAR(18)) LANGUAGE SQL BEGIN EXECUTE IMMEDIATE 'SET EVENT MONITOR ' || monitorName || ' STATE=0'; EXECUTE IMMEDIATE 'DROP EVENT MONITOR ' || monitorName; EXECUTE IMMEDIATE 'DROP TABLE &&OverrideTableName._STMT' || monitorName || ' IGNORE DELETE TRIGGERS'; EXECUTE IMMEDIATE 'DROP TABLE &&OverrideTableName._CTLCONN' || monitorName; EVMON_LOOP: LOOP IF EXISTS (SELECT 1 FROM SYSCAT.EVENTTABLES WHERE tabname LIKE LEFT(monitorName,25) || '_%' LIMIT 1) = 0 THEN LEAVE EVMON_LOOP; END IF; EXECUTE IMMEDIATE 'DROP TABLE ' || (SELECT SUBSTR(tabschema,1,30) || '.' || tabname FROM SYSCAT.EVENTTABLES WHERE tabname LIKE LEFT(monitorName,25) || '_%' LIMIT 1); END LOOP; END")
		};

        public void CheckDebugSupport(VSConnection connection)
        {
            // Stays null on the unsupported path, where it is never used.
            List<StoredProcedure> missingStoredProcedures = null;
            // A null connection also fails this check, so it leads to the not-supported message
            // rather than an exception.
            if (MinorLevelIsSupported(connection))
            {

                //
                // Determine which procedures are missing
                // 
                missingStoredProcedures = new List<StoredProcedure>();
                // The list must be non-null before this call, because the callee clears it before
                // filling it.
                CheckForMissingStoredProcedures(connection, ref missingStoredProcedures);

                //
                // Check to see if we need to show the Create Procedures dialog
                // 
                if (missingStoredProcedures.Count <= 0)
                {
                    // Nothing is missing, so the connection already supports debugging and no
                    // dialog is shown.
                    return;
                }

                DebuggerStoredProceduresNotFoundForm dlg = new DebuggerStoredProceduresNotFoundForm(missingStoredProcedures);
                try
                {
                    // The dialog is owned by the package's owner window so that it stays modal
                    // over the IDE.
                    DialogResult res = dlg.ShowDialog(DebuggerPackage.s_Instance.GetDialogOwnerHwnd());

                    // A Cancel dialog result ends the check before the selection is read, whatever
                    // the selection holds.
                    if (res == DialogResult.Cancel)
                    {
                        return;
                    }

                    // 
                    // The user chose in the Create Procedures dialog to create the routines,
                    // generate a script, or cancel
                    // 
                    DebuggerStoredProceduresNotFoundForm.Selection selection = dlg.selection;
                    // The Cancel selection does nothing, so only CreateProcedures and
                    // GenerateScript cause any work.
                    switch (selection)
                    {
                        case DebuggerStoredProceduresNotFoundForm.Selection.CreateProcedures:
                            CreateMissingProcedures(connection, missingStoredProcedures);
                            break;
                        case DebuggerStoredProceduresNotFoundForm.Selection.GenerateScript:
                            GenerateScript(connection, missingStoredProcedures);
                            break;
                        case DebuggerStoredProceduresNotFoundForm.Selection.Cancel:
                            break;
                    }
                }
                finally
                {
                    // The dialog is disposed even if creating the procedures or launching the
                    // designer throws.
                    dlg.Dispose();
                }
            }
            else
            {
                TellUserMinorLevelIsNotSupported();
            }
        }
        /// <summary>
        /// Builds the DDL for the missing procedures and hands it to the script designer without
        /// running it.
        /// </summary>
        private void GenerateScript(VSConnection connection, List<StoredProcedure> missingStoredProcedures)
        {
            string script;
            if (missingStoredProcedures == null)
                return;

            // For an empty list this gives an empty string rather than null, so the designer would
            // still open, holding only the header comment.
            script = ProduceScript(missingStoredProcedures);
            if (script == null)
                return;

            // The localized header comment is added only for display and is never part of executed
            // text.
            AddLeadingCommentsToScript(ref script);
            OpenScriptDesignerWithScript(connection, script);
        }
        /// <summary>
        /// Opens the script in the script designer.
        /// </summary>
        private void OpenScriptDesignerWithScript(VSConnection connection, string script)
        {
            // The designer service may not be registered. In that case the script is dropped
            // silently and the user is not told.
            IScriptDesignerLauncher m_scriptDesignerLauncher = DebuggerPackage.s_Instance.TryGetService<IScriptDesignerLauncher>();
            if (m_scriptDesignerLauncher == null)
            {
                return;
            }

            m_scriptDesignerLauncher.LaunchScriptDesigner(connection, script);
        }
        /// <summary>
        /// Shows the localized failure text followed by the driver's error message on a new line.
        /// </summary>
        private void InformUserProcedureCreationFailed(string errorMessage)
        {
            MessageBox.Show(DebuggerPackage.s_Instance.GetDialogOwnerHwnd(),
                CNLS.loadString("st23335.data.access.tool.errMsq_debugSP1") + Environment.NewLine + errorMessage,
                CNLS.loadString("st23335.data.access.tool.msq_title"));
        }

        /// <summary>
        /// Runs the generated DDL against the connection synchronously. On failure it tells the
        /// user and opens the same script for manual editing.
        /// </summary>
        private void CreateMissingProcedures(VSConnection connection, List<StoredProcedure> missingStoredProcedures)
        {
            string script=null;
            string errorMessage;

            if (missingStoredProcedures == null)
                return;

            //
            // Generate the script text
            //
            script = ProduceScript(missingStoredProcedures);

            if (script == null)
                return;

            //
            // Run the script using the manager
            //
            TaskManager mngr = VSServiceProvider.TaskManagerInst;

            // The task executes the script on the connection's underlying data connection, under
            // the shared task manager.
            TaskServerDataAccess taskSrvDA = new TaskServerDataAccess();
            TaskExecuteScript taskExecScript = taskSrvDA.createTaskExecuteScript(script, "", mngr, connection.DataConn);

            // RunSync blocks until the script finishes, so the dialog's caller waits for creation
            // to complete.
            taskExecScript.RunSync(out errorMessage);

            // A non-null error message is the only failure signal. On success nothing more is
            // shown.
            if (errorMessage != null) //A problem was encountered
            {
                InformUserProcedureCreationFailed(errorMessage);
                // The comment header is added only after execution, so it never reaches the
                // database.
                AddLeadingCommentsToScript(ref script);
                OpenScriptDesignerWithScript(connection, script);
            }
        }

        /// <summary>
        /// Prepends one localized comment line and a newline to the script, then writes the
        /// combined text back through the ref parameter.
        /// </summary>
        private void AddLeadingCommentsToScript(ref string script)
        {
            string commentsToAdd;
            StringBuilder scriptPlusHeaderCommentsBuilder;

            commentsToAdd = CNLS.loadString("st23335.data.access.tool.debugSP.createSP_comment1");

            scriptPlusHeaderCommentsBuilder = new StringBuilder();
            scriptPlusHeaderCommentsBuilder.Append(commentsToAdd).Append(Environment.NewLine).Append(script);
            script = scriptPlusHeaderCommentsBuilder.ToString();
        }
        /// <summary>
        /// Fills the list with every entry of procedures that has no matching row in
        /// SYSCAT.ROUTINES. The result is in array order. For example, if only WAIT_FOR_EVENT
        /// exists, the list holds START_DBGSTMT_EVMON, then STOP_DBGSTMT_EVMON.
        /// </summary>
        private void CheckForMissingStoredProcedures(VSConnection connection, ref List<StoredProcedure> missingStoredProcedures)
        {
            // The markers are positional, so the parameters must be added in the same order as the
            // SQL: routine name first, then schema.
            string stmt = "SELECT 1 FROM SYSCAT.ROUTINES WHERE ROUTINENAME = ? AND ROUTINESCHEMA = ?";
            DbCommand preparedCommand = connection.CreateCommand(stmt).DbCommandInst;
            DbParameter routineNameParm = preparedCommand.CreateParameter();
            DbParameter routineSchemaParm = preparedCommand.CreateParameter();

            preparedCommand.Parameters.Add(routineNameParm);
            preparedCommand.Parameters.Add(routineSchemaParm);

            try
            {
                // Opens the connection only if it is closed. It is left open afterwards, since
                // only the command is disposed.
                if ((connection.DbConnectionInst.State & System.Data.ConnectionState.Open) == 0)
                {
                    connection.DbConnectionInst.Open();
                }

                // The command is prepared once and reused for each procedure, with only the
                // parameter values changed on each pass.
                preparedCommand.Prepare();
                // Clearing the list keeps a reused list from carrying stale entries into a new
                // check.
                missingStoredProcedures.Clear();
                foreach (StoredProcedure storedProcedure in procedures)
                {
                    routineNameParm.Value = storedProcedure.CatalogName;
                    routineSchemaParm.Value = storedProcedure.CatalogSchema;

                    // ExecuteScalar returns null when the query yields no row, which means the
                    // routine is not in the catalog.
                    object result = preparedCommand.ExecuteScalar();
                    if (result==null)
                    {
                        missingStoredProcedures.Add(storedProcedure);
                    }
                }
            }
            finally
            {
                // The command is disposed even if opening, preparing or a query throws, but the
                // exception still reaches the caller.
                preparedCommand.Dispose();
            }
        }
 
        /// <summary>
        /// Shown instead of the procedure check when the connection is null or lacks the feature.
        /// </summary>
        private void TellUserMinorLevelIsNotSupported()
        {
            MessageBox.Show(DebuggerPackage.s_Instance.GetDialogOwnerHwnd(),
                            CNLS.loadString("st23335.data.access.tool.errMsq_debugMinorLevelNotSupported1"),
                            CNLS.loadString("st23335.data.access.tool.msq_title"));
        }

        /// <summary>
        /// The decision rests entirely on the connection's feature list. No server version is
        /// queried here.
        /// </summary>
        private bool MinorLevelIsSupported(VSConnection connection)
        {
            if (connection != null)
                return connection.ListOfFeatures.IsFeatureSupported(ProviderFeature.DebuggingCreationOfProcedures);

            return false;
        }

        /// <summary>
        /// Joins each procedure's create statement into one script. Each statement is followed by a
        /// newline, the configured terminator, and another newline. For example, with terminator
        /// "@" and two procedures, the result is "DDL1", newline, "@", newline, "DDL2", newline,
        /// "@", newline.
        /// </summary>
        private string ProduceScript(List<StoredProcedure> missingStoredProcedures)
        {
            string terminator;
            StringBuilder script;

            // If no terminator setting is available, an empty terminator is used. Each statement
            // is then followed by two newlines with nothing between them.
            if (!VSSettings.GetScriptTerminators(out terminator))
            {
                terminator = "";
            }

            script = new StringBuilder("");
            foreach (StoredProcedure missingStoredProcedure in missingStoredProcedures)
            {
                script.Append(missingStoredProcedure.CreateStatement).Append(Environment.NewLine).Append(terminator).Append(Environment.NewLine);
            }
            // An empty list gives an empty string, never null.
            return script.ToString();
        }
    }
}
