using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using IBM.Data.DB2;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Task.Common;
using Xunit;

namespace Debugger.Tests
{
    // Against the database stand-in started by stubs/db2server/start.sh (127.0.0.1:50000, database sample).
    public class UnifiedTests
    {
        const string ConnectionString = "Server=127.0.0.1:50000;Database=SAMPLE;UID=db2admin";

        class Listener : TaskListener
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public readonly List<string> Heard = new List<string>();
            public DataSet Result;
            public TaskCompletionCode Code;

            public override bool TaskResultSetAdded(object sender, ResultsetEventArgs e) { Result = e.Result; return base.TaskResultSetAdded(sender, e); }
            public override bool TaskMessageAdded(object sender, MessageEventArgs e) { Heard.Add(e.Message); return base.TaskMessageAdded(sender, e); }
            public override bool TaskAdded(object sender, AddRemoveTaskEventArgs e) { Heard.Add("added"); return true; }
            public override bool TaskRemoved(object sender, AddRemoveTaskEventArgs e) { Heard.Add("removed"); return true; }
            public override bool TaskCompleted(object sender, TaskCompletedEventArgs e) { Code = e.CompletionCode; Done.Set(); return base.TaskCompleted(sender, e); }
        }

        static Listener RunProcedure(string procedure, string dept)
        {
            VSConnection connection = new VSProviderFactory().CreateConnection(ConnectionString, "IBM.Data.DB2");
            VSCommand command = connection.CreateCommand(procedure, CommandType.StoredProcedure);
            command.DbCommandInst.Parameters.Add(new DB2Parameter { ParameterName = "dept", DB2Type = DB2Type.VarChar, Value = dept });
            RuntimeSettingsRoutine settings = new RuntimeSettingsRoutine(null, null, command, VSTransactionOption.NEW);
            TaskExecuteRoutine task = new TaskServerDataAccess().createTaskExecuteProcedure(settings, TaskManager.createTaskManager(), connection, true);
            Listener listener = new Listener();
            task.AddListener(listener);
            task.RunAsync();
            Assert.True(listener.Done.WaitOne(30000), "the task never completes");
            connection.DbConnectionInst.Close();
            return listener;
        }

        [Fact]
        public void ATaskRunsAProcedureAndDeliversItsResultSetAndCompletion()
        {
            Listener listener = RunProcedure("EMPLOYEES_OF", "C01");
            Assert.Equal(TaskCompletionCode.Success, listener.Code);
            Assert.Equal(new[] { "000030", "000130", "000140" }, Array.ConvertAll(listener.Result.Tables[0].Select(), r => (string)r["empno"]));
            Assert.Contains("added", listener.Heard);
        }

        [Fact]
        public void AFailingProcedureEndsTheTaskInErrorWithTheServersMessage()
        {
            Listener listener = RunProcedure("NO_SUCH_PROCEDURE", "C01");
            Assert.Equal(TaskCompletionCode.ERROR, listener.Code);
            Assert.Null(listener.Result);
            Assert.Contains(listener.Heard, m => m.Contains("no_such_procedure"));
        }

        [Fact]
        public void CancellingACommandTaskTellsItsWaiter()
        {
            Task command = new TaskServerDataAccess().createTaskExecuteProcedure(new RuntimeSettingsRoutine(null, null, null, VSTransactionOption.NoTran), null, null);
            IBM.Data.Tools.Debugger.Task task = (IBM.Data.Tools.Debugger.Task)Activator.CreateInstance(
                typeof(IBM.Data.Tools.Debugger.Task).Assembly.GetType("IBM.Data.Tools.Debugger.CancellableCommandTask"), "lookup", command);
            bool told = false;
            task.cancelled += (sender, e) => told = true;
            Assert.True(task.cancel());
            Assert.True(told);
        }
    }
}
