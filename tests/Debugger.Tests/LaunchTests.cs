/*
 * Tests the stored-procedure launchers against the sample database. Some tests drive parts on
 * their own: the run-options dialog, the task factory, the unified launcher's run and its socket
 * check. Others fetch the debug and execute launchers as automation objects from the sited
 * package. Each test looks up the routine's specific name in the catalog, drives a launcher, then
 * checks the outcome in the database, the designer manager or the host's UI shell. Dialogs are
 * answered in code: RunDialog clicks OK from the Shown event, and WithDialog polls with a timer
 * for the dialog a launcher opens. Tests that switch the debugger mode set design mode again in a
 * finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vtask;
using IBM.Data.Tools.Debugger;
using ITask = IBM.Data.Tools.db2vtask.ITask;
using IBM.Data.Tools.Debugger.DB2v8;
using IBM.Data.Tools.Debugger.Unified;
using IBM.Data.Tools.GUI.Designers;
using IBM.Data.Tools.GUI.Designers.DataView;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Package.Common;
using IBM.Data.Tools.Widgets;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Host = VsHost.Host;
using Xunit;

namespace Debugger.Tests
{
    /// <summary>The launchers, against the database stand-in: their parts alone, and their jobs through the sited package.</summary>
    public class LaunchTests
    {
        /// <summary>
        /// The schema comes from DB2SERVER_USER, or "db2admin" when that is unset, and is
        /// uppercased because it is compared as-is with ROUTINESCHEMA and built into CALL text.
        /// </summary>
        static readonly string Schema = (Environment.GetEnvironmentVariable("DB2SERVER_USER") ?? "db2admin").ToUpperInvariant();
        const string ConnectionString = "Database=sample";

        /// <summary>
        /// Each call opens a new VSConnection, so the reads in a test run apart from the connection
        /// the code under test uses.
        /// </summary>
        static VSConnection Connect() { return new VSProviderFactory().CreateConnection(ConnectionString, "IBM.Data.DB2"); }

        /// <summary>
        /// Finds a routine's specific name, which the dialog and the launchers need besides the
        /// plain name; a routine with no catalog row gives null.
        /// </summary>
        static string SpecificName(VSConnection connection, string routine)
        {
            VSCommand command = connection.CreateCommand("SELECT SPECIFICNAME FROM SYSCAT.ROUTINES WHERE ROUTINESCHEMA = ? AND ROUTINENAME = ?");
            // The ? markers are positional, so the parameters must be added in this order: schema
            // first, then routine name.
            foreach (string value in new[] { Schema, routine })
            {
                DbParameter parameter = command.DbCommandInst.CreateParameter();
                parameter.Value = value;
                command.DbCommandInst.Parameters.Add(parameter);
            }
            return (string)command.DbCommandInst.ExecuteScalar();
        }

        /// <summary>Shows the dialog, enters the values, presses OK and hands back the view.</summary>
        static ProcParamDataView RunDialog(ProcParamDataView.MODE mode, string routine, Action<ProcParamDataView> enter)
        {
            // The dialog is built in the given mode with the routine's schema, specific name and
            // plain name, all looked up on the same connection.
            VSConnection connection = Connect();
            ProcedureRunOptionsDlg dialog = new ProcedureRunOptionsDlg(mode, connection, Schema, SpecificName(connection, routine), routine);
            ProcParamDataView view = dialog.ProcedureRuntOptionWidget;
            // Shown fires inside ShowDialog's modal loop, so the values are entered and OK is
            // pressed without a user, and ShowDialog returns OK on this thread.
            dialog.Shown += delegate { enter(view); ((Button)dialog.AcceptButton).PerformClick(); };
            Assert.Equal(DialogResult.OK, dialog.ShowDialog());
            return view;
        }

        [Fact]
        public void RunOptionsDialogGivesBackTheCallWithTheValuesAndOptionsEntered()
        {
            // DEPT_STATS is opened in debug mode; the dialog's first parameter row gets C01, and a
            // postscript and commit-after-execute are set.
            ProcParamDataView view = RunDialog(ProcParamDataView.MODE.DEBUG, "DEPT_STATS", v =>
            {
                v.Parameters.Rows[0]["VALUE"] = "C01";
                v.Postscript.Text = "SELECT 1";
                v.CommitAfterExecute.Checked = true;
            });
            DbCommand command = view.vsCmd.DbCommandInst;
            // The view's command calls the routine by schema-qualified name with one marker per
            // parameter; the first takes the entered C01 and the second is an output parameter.
            Assert.Equal("CALL " + Schema + ".DEPT_STATS(?, ?, ?)", command.CommandText);
            Assert.Equal("C01", command.Parameters[0].Value);
            Assert.Equal(ParameterDirection.Output, command.Parameters[1].Direction);
            Assert.Equal("SELECT 1", view.Postscript.Text);
            Assert.True(view.CommitAfterExecute.Checked);
        }

        [Fact]
        public void DB2v8TaskRunsTheRoutineWithItsParametersAndRollsBackWhenAsked()
        {
            // The task reads its connection from the settings' connection XML, not from a
            // connection object.
            DebuggingSettings settings = new DebuggingSettings();
            settings.setConnectionXml(Connect().GetXml());
            // RAISE_SALARY's four parameters are given in call order: employee in, percent in-out
            // (50), new salary out, return value out.
            ArrayList parameters = new ArrayList { new DB2Parameter("EMPNO_IN", DB2Type.VarChar, 6, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Current, "000010"),
                new DB2Parameter("PERCENT", DB2Type.Decimal, 0, ParameterDirection.InputOutput, false, 0, 0, "", DataRowVersion.Current, 50m),
                new DB2Parameter("NEW_SALARY", DB2Type.Decimal, 0, ParameterDirection.Output, false, 0, 0, "", DataRowVersion.Current, null),
                new DB2Parameter("RETURN_VALUE", DB2Type.Integer, 0, ParameterDirection.Output, false, 0, 0, "", DataRowVersion.Current, null) };
            VSCommand salary = Connect().CreateCommand("SELECT SALARY FROM EMPLOYEE WHERE EMPNO = '000010'");
            decimal before = Convert.ToDecimal(salary.DbCommandInst.ExecuteScalar());
            // The informer carries Rollback, so the routine's change must be undone after the
            // call.
            ITask task = new DBTaskFactory().CreateTask(Schema + ".RAISE_SALARY", new VSDBTaskInformer("1", parameters, DbCommitRollback.Rollback), 0, null, TaskDispatcher.Instance(null), settings);
            string error;
            task.InvokeTaskMultipleResults(out error);
            Assert.Null(error);
            // A return value of 0 is what the test takes as success.
            Assert.Equal(0, Convert.ToInt32(((DbParameter)parameters[3]).Value));
            // A percent of 50 gives a factor of 1.5, rounded to two places; for example, a salary
            // of 1000.00 becomes 1500.00.
            Assert.Equal(Math.Round(before * 1.5m, 2), Convert.ToDecimal(((DbParameter)parameters[2]).Value));
            // Read again on a separate connection, the salary equals its value before the call,
            // which shows the rollback was applied.
            Assert.Equal(before, Convert.ToDecimal(salary.DbCommandInst.ExecuteScalar()));

            // An unknown routine does not throw: the task returns an empty result list and reports
            // the failure through the error out-parameter.
            task = new DBTaskFactory().CreateTask(Schema + ".NO_SUCH_ROUTINE", new VSDBTaskInformer("1", new ArrayList(), DbCommitRollback.Commit), 0, null, TaskDispatcher.Instance(null), settings);
            Assert.Empty(task.InvokeTaskMultipleResults(out error));
            Assert.NotNull(error);
        }

        /// <summary>
        /// Names under which the package hands out its two launch automation objects.
        /// </summary>
        const string DB2Launch = "IBM.Data.Tools.Debugger.IDB2DebugLaunch", UnifiedLaunch = "IBM.Data.Tools.Debugger.IUnifiedDebugLaunch";

        /// <summary>The sample schema's Server Explorer connection (the host's connections.txt).</summary>
        static VSConnection Explorer()
        {
            string invariantName, connectionString;
            // The package must be sited before it can resolve a Server Explorer connection name.
            SitedPackage.Load();
            // The host's "SAMPLE" connection gives both the provider invariant name and the
            // connection string.
            Assert.True(DebuggerPackage.ConnectionStringFromConnectionName("SAMPLE", out invariantName, out connectionString));
            return new VSProviderFactory().CreateConnection(connectionString, invariantName);
        }

        /// <summary>As the host's automation action: the object by name, called inside an automation function.</summary>
        static void Automation<T>(string name, Action<T> call)
        {
            object launch;
            // GetAutomationObject's HRESULT is turned into an exception, so a name the package
            // does not know fails the test here.
            ErrorHandler.ThrowOnFailure(((IVsPackage)SitedPackage.Load()).GetAutomationObject(name, out launch));
            // Depth counts nested automation calls in the host; the finally sets it back even when
            // the call throws.
            Host.Extensibility.Depth++;
            try { call((T)launch); }
            finally { Host.Extensibility.Depth--; }
        }

        /// <summary>Runs the call; the user enters the values in the run-options dialog it opens and presses OK.</summary>
        static void WithDialog(Action<ProcParamDataView> enter, Action call)
        {
            // A Windows Forms timer ticks on this thread's message loop. The dialog's modal loop
            // keeps pumping it, so the tick can find the dialog while the launcher's call is still
            // blocked in ShowDialog.
            Timer user = new Timer { Interval = 100 };
            user.Tick += delegate
            {
                // Only a visible dialog counts; until one appears the tick returns and the timer
                // keeps polling every 100 ms.
                ProcedureRunOptionsDlg dialog = Application.OpenForms.OfType<ProcedureRunOptionsDlg>().FirstOrDefault(f => f.Visible);
                if (dialog == null) return;
                // The timer stops before the values are entered, so one dialog is answered once.
                user.Stop();
                enter(dialog.ProcedureRuntOptionWidget);
                ((Button)dialog.AcceptButton).PerformClick();
            };
            user.Start();
            SitedPackage.Pump(); // what other tests' windows left on this thread is done before the dialog's loop
            // The finally disposes the timer even if the call throws or no dialog ever opened.
            try { call(); }
            finally { user.Dispose(); }
        }

        [Fact]
        public void StepIntoAndExecuteAreEnabledInDesignModeOnly()
        {
            VSConnection connection = Explorer();
            string specific = SpecificName(connection, "EMPLOYEES_OF");
            List<bool> enabled = new List<bool>();
            bool visible, on;
            try
            {
                // Design mode is tried first and run mode second, and each pass appends to the
                // same list, so the expected list depends on this order.
                foreach (DBGMODE mode in new[] { DBGMODE.DBGMODE_Design, DBGMODE.DBGMODE_Run })
                {
                    Host.Debugger.SetMode(mode);
                    Automation<IDebugLaunch>(DB2Launch, launch =>
                    {
                        // The DB2 launcher is asked about both Step Into (debug) and Execute, one
                        // entry each.
                        launch.QueryStatusDebug(connection, "EMPLOYEES_OF", Schema, specific, out visible, out on);
                        enabled.Add(on);
                        launch.QueryStatusExecute(connection, "EMPLOYEES_OF", Schema, specific, out visible, out on);
                        enabled.Add(on);
                    });
                    Automation<IDebugLaunchUnified>(UnifiedLaunch, launch =>
                    {
                        launch.QueryStatusDebug("EMPLOYEES_OF", Schema, specific, out visible, out on);
                        enabled.Add(on);
                        if (mode == DBGMODE.DBGMODE_Design) return; // with the procedure's catalog entry: stops at UnifiedDebugLaunch.cs:572
                        // This query passes the procedures-folder provider, and it is reached only
                        // in run mode; counting on || visible means the entry is false only when
                        // the command is both hidden and disabled.
                        launch.QueryStatusDebug(connection.ProceduresFolderProvider, "EMPLOYEES_OF", Schema, specific, out visible, out on);
                        enabled.Add(on || visible);
                    });
                }
            }
            finally
            {
                // Set back to design mode even if a query throws, so the host is not left in run
                // mode.
                Host.Debugger.SetMode(DBGMODE.DBGMODE_Design);
            }
            // Design mode adds three entries (DB2 debug, DB2 execute, unified debug), all true.
            // Run mode adds four (the same three plus the folder-provider query), all false. That
            // makes seven in all.
            Assert.Equal(new[] { true, true, true, false, false, false, false }, enabled);
        }

        [Fact]
        public void ExecuteRunsTheProcedureWithTheValuesEnteredAndShowsItsResultSetOrItsError()
        {
            VSConnection connection = Explorer();
            string specific = SpecificName(connection, "EMPLOYEES_OF");
            // The dialog gets department C01 and presses OK; the launcher then runs the procedure
            // without debugging.
            Automation<IDebugLaunch>(DB2Launch, launch => WithDialog(v => v.Parameters.Rows[0]["VALUE"] = "C01",
                () => launch.ExecuteWithoutDebugging(connection, "EMPLOYEES_OF", Schema, specific)));
            // The result opens in a data-view designer keyed by schema and specific name, and its
            // first user-data item holds the result set.
            IBMVSDesigner designer = IBMVSDesignerManager.FindDesigner(DataViewDesignerFactory.DataViewDesignerFactoryID, Schema + "." + specific);
            DataTable shown = ((DataSet)designer.UserData[0]).Tables[0];
            // Department C01 gives three employees, in this order.
            Assert.Equal(new[] { "000030", "000130", "000140" }, shown.Rows.Cast<DataRow>().Select(r => (string)r["empno"]));
            string stats = SpecificName(connection, "DEPT_STATS");
            Automation<IDebugLaunch>(DB2Launch, launch => WithDialog(v => v.Parameters.Rows[0]["VALUE"] = "C01",
                () => launch.ExecuteWithoutDebugging(connection, "DEPT_STATS", Schema, stats)));
            // Item 4 of the designer's user data holds the command that ran, so its output
            // parameters can be read after the call.
            VSCommand executed = (VSCommand)IBMVSDesignerManager.FindDesigner(DataViewDesignerFactory.DataViewDesignerFactoryID, Schema + "." + stats).UserData[4];
            // HEADCOUNT 3 matches the three employees listed for C01 above.
            Assert.Equal(3, Convert.ToInt32(executed.DbCommandInst.Parameters["HEADCOUNT"].Value));

            // ErrorInfo is cleared first, so only an error from this run can satisfy the check
            // below.
            Host.UIShell.ErrorInfo = null;
            // The second parameter row gets 100000 as the raise, which the routine cannot store;
            // the error must reach the UI shell, not escape as an exception.
            Automation<IDebugLaunch>(DB2Launch, launch => WithDialog(v => { v.Parameters.Rows[0]["VALUE"] = "000010"; v.Parameters.Rows[1]["VALUE"] = "100000"; },
                () => launch.ExecuteWithoutDebugging(connection, "RAISE_SALARY", Schema, SpecificName(connection, "RAISE_SALARY"))));
            Assert.Contains("overflow", Host.UIShell.ErrorInfo);
        }

        [Fact]
        public void DB2StepIntoRunsThePrescriptBeforeTheEngineIsLaunched()
        {
            VSConnection connection = Explorer();
            // A GUID in "n" format (32 hex digits, no hyphens) makes the table name unique, so
            // runs do not collide with each other or with a table left from an earlier run.
            string table = "PRESCRIPT_" + Guid.NewGuid().ToString("n").ToUpperInvariant();
            // The prescript creates the table; its existence afterwards is the evidence that the
            // prescript ran before the launch.
            Automation<IDebugLaunch>(DB2Launch, launch => WithDialog(v => { v.Parameters.Rows[0]["VALUE"] = "C01"; v.Prescript.Text = "CREATE TABLE " + table + " (X INTEGER)"; },
                () => launch.LaunchDebugger(connection, "EMPLOYEES_OF", Schema, SpecificName(connection, "EMPLOYEES_OF"))));
            // The engine's launch stops at DB2DebugLaunch.cs:487 (the engine's assembly name is a hidden string).
            Assert.Equal(0L, Convert.ToInt64(Connect().CreateCommand("SELECT count(*) FROM " + table).DbCommandInst.ExecuteScalar()));
            // Drops the table the prescript created.
            Connect().CreateCommand("DROP TABLE " + table).DbCommandInst.ExecuteNonQuery();
            // The launch must leave the host debugger in design mode.
            Assert.Equal(DBGMODE.DBGMODE_Design, Host.Debugger.Mode);
        }

        [Fact]
        public void UnifiedStepIntoRefusesWhileDebuggingAndOtherwiseNamesTheRoutineForTheDebugProject()
        {
            VSConnection connection = Explorer();
            string specific = SpecificName(connection, "EMPLOYEES_OF");
            // Cleared so the later check proves that this launch set the static name.
            UnifiedDebugLaunch.ProcedureName = null;
            // In run mode the unified launcher must refuse, because a debugger is already running.
            Host.Debugger.SetMode(DBGMODE.DBGMODE_Run);
            try
            {
                Automation<IDebugLaunchUnified>(UnifiedLaunch, launch => launch.LaunchDebugger(connection.ProceduresFolderProvider, "EMPLOYEES_OF", Schema, specific, null));
            }
            finally
            {
                Host.Debugger.SetMode(DBGMODE.DBGMODE_Design);
            }
            // The refusal is reported through the UI shell with the message of
            // DebuggerAlreadyRunningException.
            Assert.Equal(new DebuggerAlreadyRunningException().Message, Host.UIShell.ErrorInfo);
            // In design mode it goes on to UnifiedDebugLaunch.cs:201 (the moniker's search strings are hidden).
            Automation<IDebugLaunchUnified>(UnifiedLaunch, launch => launch.LaunchDebugger(connection.ProceduresFolderProvider, "EMPLOYEES_OF", Schema, specific, null));
            // In design mode the launch stores the routine's name and schema in statics for the
            // debug project.
            Assert.Equal(new[] { "EMPLOYEES_OF", Schema }, new[] { UnifiedDebugLaunch.ProcedureName, UnifiedDebugLaunch.ProcedureSchema });
            Assert.Equal(DBGMODE.DBGMODE_Design, Host.Debugger.Mode);
        }

        // The unified launcher's run once the engine is up (its launch stops at UnifiedDebugLaunch.cs:201, see above): the
        // routine runs on the debug connection; when it ends, the user's choice (roll back) is applied and the connection returned.
        [Fact]
        public void UnifiedRunRollsBackWhenAskedAndReturnsTheDebugConnection()
        {
            SitedPackage.Load();
            UnifiedDebugLaunch launch = new UnifiedDebugLaunch();
            // The pool supplies the debug connection, and AttachConnection wraps it so the CALL
            // runs on that same connection.
            ConnectionPool pool = new ConnectionPool(ConnectionString, "IBM.Data.DB2");
            DbConnection debugConnection = pool.NewConnection();
            // One marker per RAISE_SALARY parameter, matching the four added below in call order.
            VSCommand call = pool.AttachConnection(debugConnection).CreateCommand("CALL " + Schema + ".RAISE_SALARY(?, ?, ?, ?)");
            call.DbCommandInst.Parameters.AddRange(new[] { new DB2Parameter("EMPNO_IN", DB2Type.VarChar, 6, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Current, "000010"),
                new DB2Parameter("PERCENT", DB2Type.Decimal, 0, ParameterDirection.InputOutput, false, 0, 0, "", DataRowVersion.Current, 50m),
                new DB2Parameter("NEW_SALARY", DB2Type.Decimal, 0, ParameterDirection.Output, false, 0, 0, "", DataRowVersion.Current, null),
                new DB2Parameter("RETURN_VALUE", DB2Type.Integer, 0, ParameterDirection.Output, false, 0, 0, "", DataRowVersion.Current, null) });
            DebuggingSettings settings = new DebuggingSettings();
            settings.setRoutineName("RAISE_SALARY");
            settings.setRoutineSchema(Schema);
            // The private fields that a full launch would fill are set by reflection: pool, debug
            // connection, settings, and options with commit off. With them set, run() can be
            // called directly.
            foreach (var field in new Dictionary<string, object> { { "m_connectionPool", pool }, { "m_spConnection", debugConnection }, { "m_settings", settings },
                { "m_procedureOptions", new ProcedureOptions { command = call, commitAfterExecute = false } } })
                typeof(UnifiedDebugLaunch).GetField(field.Key, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(launch, field.Value);
            VSCommand salary = Connect().CreateCommand("SELECT SALARY FROM EMPLOYEE WHERE EMPNO = '000010'");
            decimal before = Convert.ToDecimal(salary.DbCommandInst.ExecuteScalar());

            // The routine runs on the debug connection; because commitAfterExecute is false, its
            // change is rolled back.
            launch.run();
            // The connection may close after run() returns, so this waits up to 100 × 100 ms, that
            // is 10 seconds.
            for (int i = 0; i < 100 && debugConnection.State != ConnectionState.Closed; i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(0, Convert.ToInt32(call.DbCommandInst.Parameters[3].Value));
            // Closing the debug connection is how the launcher returns it once the routine ends.
            Assert.Equal(ConnectionState.Closed, debugConnection.State);
            // The salary is unchanged, which shows the rollback on the debug connection.
            Assert.Equal(before, Convert.ToDecimal(salary.DbCommandInst.ExecuteScalar()));
            // Disposes the pool this test created.
            pool.Dispose();
        }

        [Fact]
        public void OnlyAnIPAddressPassesAsTheDaemonHost()
        {
            // A bare IPv4 address with a separate port is accepted.
            Assert.True(UnifiedDebugLaunch.isSocketValid("127.0.0.1", 4553));
            // A host string that also carries ":port" is rejected with an exception rather than a
            // false result.
            Assert.ThrowsAny<Exception>(() => UnifiedDebugLaunch.isSocketValid("127.0.0.1:4553", 4553));
        }
    }
}
