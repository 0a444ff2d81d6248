using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vtask;
using IBM.Data.Tools.Debugger.DB2v8;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Provider.Package.Common;
using IBM.Data.Tools.Widgets;
using Microsoft.Win32;
using Xunit;

namespace Debugger.Tests
{
    /// <summary>The launchers' parts that run without the package host, against the database stand-in.</summary>
    public class LaunchTests
    {
        static readonly string Schema = (Environment.GetEnvironmentVariable("DB2SERVER_USER") ?? "db2admin").ToUpperInvariant();
        const string ConnectionString = "Database=sample";

        static VSConnection Connect() { return new VSProviderFactory().CreateConnection(ConnectionString, "IBM.Data.DB2"); }

        static string SpecificName(VSConnection connection, string routine)
        {
            VSCommand command = connection.CreateCommand("SELECT SPECIFICNAME FROM SYSCAT.ROUTINES WHERE ROUTINESCHEMA = ? AND ROUTINENAME = ?");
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
            VSConnection connection = Connect();
            ProcedureRunOptionsDlg dialog = new ProcedureRunOptionsDlg(mode, connection, Schema, SpecificName(connection, routine), routine);
            ProcParamDataView view = dialog.ProcedureRuntOptionWidget;
            dialog.Shown += delegate { enter(view); ((Button)dialog.AcceptButton).PerformClick(); };
            Assert.Equal(DialogResult.OK, dialog.ShowDialog());
            return view;
        }

        [Fact]
        public void RunOptionsDialogGivesBackTheCallWithTheValuesAndOptionsEntered()
        {
            ProcParamDataView view = RunDialog(ProcParamDataView.MODE.DEBUG, "DEPT_STATS", v =>
            {
                v.Parameters.Rows[0]["VALUE"] = "C01";
                v.Postscript.Text = "SELECT 1";
                v.CommitAfterExecute.Checked = true;
            });
            DbCommand command = view.vsCmd.DbCommandInst;
            Assert.Equal("CALL " + Schema + ".DEPT_STATS(?, ?, ?)", command.CommandText);
            Assert.Equal("C01", command.Parameters[0].Value);
            Assert.Equal(ParameterDirection.Output, command.Parameters[1].Direction);
            Assert.Equal("SELECT 1", view.Postscript.Text);
            Assert.True(view.CommitAfterExecute.Checked);
        }

        [Fact]
        public void ExecuteModeRunsTheProcedureForItsResultSet()
        {
            ProcParamDataView view = RunDialog(ProcParamDataView.MODE.EXECUTE, "EMPLOYEES_OF", v => v.Parameters.Rows[0]["VALUE"] = "C01");
            DataSet result = (DataSet)view.Result;
            Assert.Equal(3, result.Tables[0].Rows.Count);
        }

        [Fact]
        public void DB2v8TaskRunsTheRoutineWithItsParametersAndRollsBackWhenAsked()
        {
            DebuggingSettings settings = new DebuggingSettings();
            settings.setConnectionXml(Connect().GetXml());
            ArrayList parameters = new ArrayList { new DB2Parameter("EMPNO_IN", DB2Type.VarChar, 6, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Current, "000010"),
                new DB2Parameter("PERCENT", DB2Type.Decimal, 0, ParameterDirection.InputOutput, false, 0, 0, "", DataRowVersion.Current, 50m),
                new DB2Parameter("NEW_SALARY", DB2Type.Decimal, 0, ParameterDirection.Output, false, 0, 0, "", DataRowVersion.Current, null),
                new DB2Parameter("RETURN_VALUE", DB2Type.Integer, 0, ParameterDirection.Output, false, 0, 0, "", DataRowVersion.Current, null) };
            VSCommand salary = Connect().CreateCommand("SELECT SALARY FROM EMPLOYEE WHERE EMPNO = '000010'");
            decimal before = Convert.ToDecimal(salary.DbCommandInst.ExecuteScalar());
            ITask task = new DBTaskFactory().CreateTask(Schema + ".RAISE_SALARY", new VSDBTaskInformer("1", parameters, DbCommitRollback.Rollback), 0, null, TaskDispatcher.Instance(null), settings);
            string error;
            task.InvokeTaskMultipleResults(out error);
            Assert.Null(error);
            Assert.Equal(0, Convert.ToInt32(((DbParameter)parameters[3]).Value));
            Assert.Equal(Math.Round(before * 1.5m, 2), Convert.ToDecimal(((DbParameter)parameters[2]).Value));
            Assert.Equal(before, Convert.ToDecimal(salary.DbCommandInst.ExecuteScalar()));

            task = new DBTaskFactory().CreateTask(Schema + ".NO_SUCH_ROUTINE", new VSDBTaskInformer("1", new ArrayList(), DbCommitRollback.Commit), 0, null, TaskDispatcher.Instance(null), settings);
            Assert.Empty(task.InvokeTaskMultipleResults(out error));
            Assert.NotNull(error);
        }

        [Fact]
        public void PreferencesAnswerUnsetUntilTheUserSetsThem()
        {
            Registry.CurrentUser.DeleteSubKeyTree(LocalRegistry.KeyName, false);
            int timeout;
            Assert.False(DB2v8Preferences.GetSessionTimeout(out timeout));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LocalRegistry.KeyName))
                key.SetValue("SessionTimeout", 90);
            try
            {
                Assert.True(DB2v8Preferences.GetSessionTimeout(out timeout));
                Assert.Equal(90, timeout);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(LocalRegistry.KeyName, false);
            }
        }
    }
}
