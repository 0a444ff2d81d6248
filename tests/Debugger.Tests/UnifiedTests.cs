/*
 * Exercises the unified debugger's client stack against a running server, using a second
 * connection, the engine connection, to read and drive the debugger engine's tables and functions
 * directly. Helpers build what a launcher would build: a daemon manager from settings on a random
 * port, a procedure task watched by a recording listener, a client session on a session manager
 * started through sysproc.run_session_manager, and a router wired to a recording Controller.
 * Helpers clear any leftover dbgengine.session_managers row for their port first. Tests that run a
 * session manager delete its row at the end. BusyServer holds a table lock on another thread so
 * that pings and look-ups have to wait.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.Debugger.Unified;
using IBM.Data.Tools.Debugger.Unified.Client;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Task.Common;
using Xunit;
using Task = IBM.Data.Tools.Task.Common.Task;

namespace Debugger.Tests
{
    // Against the database stand-in started by stubs/db2server/start.sh (127.0.0.1:50000, database sample).
    public class UnifiedTests
    {
        /// <summary>
        /// Client-side connection, used by the provider factory, the procedure tasks and the client
        /// sessions; Server supplies it, so every test reaches the same server and database.
        /// </summary>
        const string ConnectionString = Server.ConnectionString;
        // The server's own view, to read the debugger engine's state and act as the server side.
        const string EngineConnectionString = Server.EngineConnectionString;

        /// <summary>
        /// Runs one statement on a fresh engine connection and returns the first column of the
        /// first row through ExecuteScalar. Each value is bound as an unnamed parameter, in order,
        /// to the ? markers. Statements without a result, such as DELETE, also go through here and
        /// their return value is ignored. The using block closes the connection on return.
        /// </summary>
        static object Engine(string sql, params object[] values)
        {
            using (DB2Connection connection = new DB2Connection(EngineConnectionString))
            {
                connection.Open();
                DB2Command command = new DB2Command(sql) { Connection = connection };
                foreach (object value in values)
                    command.Parameters.Add(new DB2Parameter { Value = value });
                return command.ExecuteScalar();
            }
        }

        static bool SessionManagerOn(int port)
        {
            // count(*) is converted rather than cast, so whatever numeric type the server returns
            // compares as long; exactly one row for the port means a session manager is registered
            // there.
            return Convert.ToInt64(Engine("SELECT count(*) FROM dbgengine.session_managers WHERE port = ?", port)) == 1;
        }

        // The settings a launcher hands the daemon manager: the connection, the session manager's host and a port of its own.
        static IDaemonManager DaemonManager(out int port, string sessionManagerConnectionString = null)
        {
            // Next's upper bound is exclusive, so the port lies in 20000..59999; the DELETE that
            // follows clears any row an earlier run left on the same port.
            port = new Random().Next(20000, 60000);
            Engine("DELETE FROM dbgengine.session_managers WHERE port = ?", port);
            DebuggingSettings settings = new DebuggingSettings();
            // The connection reaches the settings as the XML of the provider's connection object,
            // not as the raw connection string.
            settings.setConnectionXml(new VSProviderFactory().CreateConnection(ConnectionString, "IBM.Data.DB2").GetXml());
            // A separate session manager connection string is set only when one is passed; the
            // failed-ping test uses it to point at another database.
            if (sessionManagerConnectionString != null)
                settings.setSessionManagerConnectionString(sessionManagerConnectionString);
            settings.setDebuggerDaemonHost("127.0.0.1");
            settings.setDebuggerDaemonPort((ushort)port);
            // The sited package is loaded before the daemon manager is created; its return value
            // offers services such as the ITaskManager used in the cancel test.
            SitedPackage.Load();
            return DaemonManagerFactoryUD.CreateDaemonManager(ref settings);
        }

        /// <summary>
        /// Records what a task reports. Messages and add/remove events go into Heard in arrival
        /// order, the last result set goes into Result, and the completion code is stored in Code
        /// before Done is set, so a thread woken by Done already sees Code.
        /// </summary>
        class Listener : TaskListener
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public readonly List<string> Heard = new List<string>();
            public DataSet Result;
            public TaskCompletionCode Code;

            /// <summary>
            /// Each result set replaces the previous one, so only the last is kept.
            /// </summary>
            public override bool TaskResultSetAdded(object sender, ResultsetEventArgs e) { Result = e.Result; return base.TaskResultSetAdded(sender, e); }
            public override bool TaskMessageAdded(object sender, MessageEventArgs e) { Heard.Add(e.Message); return base.TaskMessageAdded(sender, e); }
            /// <summary>
            /// Add and remove events are recorded and answered with true without calling the base
            /// class.
            /// </summary>
            public override bool TaskAdded(object sender, AddRemoveTaskEventArgs e) { Heard.Add("added"); return true; }
            public override bool TaskRemoved(object sender, AddRemoveTaskEventArgs e) { Heard.Add("removed"); return true; }
            public override bool TaskCompleted(object sender, TaskCompletedEventArgs e) { Code = e.CompletionCode; Done.Set(); return base.TaskCompleted(sender, e); }
        }

        /// <summary>
        /// Runs a stored procedure with one VarChar parameter named dept as a task with a new
        /// transaction, and blocks until completion or 30 seconds, whichever comes first; a timeout
        /// fails the test. The connection is closed only after completion, so the listener already
        /// holds everything the task reported.
        /// </summary>
        static Listener RunProcedure(string procedure, string dept)
        {
            VSConnection connection = new VSProviderFactory().CreateConnection(ConnectionString, "IBM.Data.DB2");
            VSCommand command = connection.CreateCommand(procedure, CommandType.StoredProcedure);
            command.DbCommandInst.Parameters.Add(new DB2Parameter { ParameterName = "dept", DB2Type = DB2Type.VarChar, Value = dept });
            RuntimeSettingsRoutine settings = new RuntimeSettingsRoutine(null, null, command, VSTransactionOption.NEW);
            TaskExecuteRoutine task = new TaskServerDataAccess().createTaskExecuteProcedure(settings, TaskManager.createTaskManager(), connection, true);
            Listener listener = new Listener();
            // The listener must be attached before RunAsync, or events the task raises on its own
            // thread before attaching are lost.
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
            // Assert.Equal on arrays also compares order, so the procedure must return the C01
            // employees in exactly this row order.
            Assert.Equal(new[] { "000030", "000130", "000140" }, Array.ConvertAll(listener.Result.Tables[0].Select(), r => (string)r["empno"]));
            Assert.Contains("added", listener.Heard);
        }

        [Fact]
        public void AFailingProcedureEndsTheTaskInErrorWithTheServersMessage()
        {
            // No such procedure exists: the task ends in ERROR, no result set arrives, and the
            // server's message, which names the procedure in lower case, is heard as a task
            // message.
            Listener listener = RunProcedure("NO_SUCH_PROCEDURE", "C01");
            Assert.Equal(TaskCompletionCode.ERROR, listener.Code);
            Assert.Null(listener.Result);
            Assert.Contains(listener.Heard, m => m.Contains("no_such_procedure"));
        }

        [Fact]
        public void CancellingACommandTaskTellsItsWaiter()
        {
            // An inner command task with no task manager or connection, never run; it only has to
            // exist for the cancellable wrapper to hold.
            Task command = new TaskServerDataAccess().createTaskExecuteProcedure(new RuntimeSettingsRoutine(null, null, null, VSTransactionOption.NoTran), null, null);
            // CancellableCommandTask is found by name through reflection and built from the string
            // "lookup" and the inner command task.
            IBM.Data.Tools.Debugger.Task task = (IBM.Data.Tools.Debugger.Task)Activator.CreateInstance(
                typeof(IBM.Data.Tools.Debugger.Task).Assembly.GetType("IBM.Data.Tools.Debugger.CancellableCommandTask"), "lookup", command);
            bool told = false;
            task.cancelled += (sender, e) => told = true;
            // cancel must report success and raise cancelled before it returns, since told is
            // checked right after.
            Assert.True(task.cancel());
            Assert.True(told);
        }

        // Starting a session manager that does not run yet stops at the host check: UnifiedDebugLaunch.getDebugDaemonHost
        // looks for a hidden string (Resources.PlusSign). One that runs (started by another client) is found by the ping.
        [Fact]
        public void ARunningSessionManagerIsPingedStartedLookedUpAndStopped()
        {
            int port;
            IDaemonManager manager = DaemonManager(out port);
            string reply;
            ((ILookupDaemonHost)manager).PingSessionManager("127.0.0.1", (ushort)port, out reply);
            Assert.Equal("", reply);

            // Another client runs the session manager on the port, with 30 as the second argument,
            // so start can find it by ping.
            Engine("SELECT sysproc.run_session_manager(?, 30)", port);
            manager.start();
            string host;
            ushort found;
            ((ILookupDaemonHost)manager).LookupDaemonHost(out host, out found);
            Assert.Equal("127.0.0.1:" + port, host + ":" + found);
            manager.stop();
            Engine("DELETE FROM dbgengine.session_managers WHERE port = ?", port);
        }

        [Fact]
        public void AFailedPingIsReportedNotTakenForStarted()
        {
            int port;
            // The session manager connection string names another database, so the ping's query
            // fails there.
            IDaemonManager manager = DaemonManager(out port, "Server=127.0.0.1:50000;Database=postgres;UID=db2admin");
            // start throws, and the exception message must name sysproc; the port must still have
            // no session manager row, so the failed ping was not taken for a running one.
            Exception e = Assert.ThrowsAny<Exception>(() => manager.start());
            Assert.Contains("sysproc", e.Message);
            Assert.False(SessionManagerOn(port));
        }

        // The server is busy: another connection holds the session managers' table locked until done is set.
        static Thread BusyServer(ManualResetEvent done, Action released)
        {
            // locked lets the caller block until the lock is actually held, so the test goes on
            // only once the table is busy.
            ManualResetEvent locked = new ManualResetEvent(false);
            Thread server = new Thread(() =>
            {
                using (DB2Connection engine = new DB2Connection(EngineConnectionString))
                {
                    engine.Open();
                    // The lock belongs to this transaction and lasts until the Rollback below.
                    DbTransaction busy = engine.BeginTransaction();
                    new DB2Command("LOCK TABLE dbgengine.session_managers") { Connection = engine, Transaction = busy }.ExecuteNonQuery();
                    locked.Set();
                    // Waits at most 10 seconds for done, so a test that never sets it cannot keep
                    // the table locked for good; released runs only after the rollback.
                    done.WaitOne(10000);
                    busy.Rollback();
                    released();
                }
            });
            server.Start();
            // Returns only once the lock is held; the caller must set done and then Join the
            // thread.
            locked.WaitOne();
            return server;
        }

        // No session manager answers within the ping's wait (the server is busy): the start goes on to start one,
        // and stops at the host check (see the hidden string above).
        [Fact]
        public void APingLeftUnansweredGoesOnToStartTheSessionManager()
        {
            int port;
            IDaemonManager manager = DaemonManager(out port);
            ManualResetEvent done = new ManualResetEvent(false);
            // Nothing to record when the lock is released.
            Thread server = BusyServer(done, () => { });
            Exception e = Assert.ThrowsAny<Exception>(() => manager.start());
            // done is set only after start has thrown, so start ran its whole course against the
            // locked table; the error code at the start of the message shows that it went on to
            // start a session manager.
            done.Set();
            server.Join();
            Assert.StartsWith("E_CANNOT_START_SESSION_MANAGER_REMOTELY", e.Message);
        }

        // The start's own cancel (read by its runner thread) is not reached: see the hidden string above.
        [Fact]
        public void CancellingTheLookUpFromTheTaskWindowStopsIt()
        {
            int port;
            IDaemonManager manager = DaemonManager(out port);
            // A session manager already runs on the port, so the look-up gets past the ping and
            // then waits on the locked table.
            Engine("SELECT sysproc.run_session_manager(?, 30)", port);
            // The package's task manager is the task status window pane; its window holds the
            // Cancel button the simulated user presses.
            Control window = (Control)((DebuggerTaskStatusWindowPane)SitedPackage.Load().GetService<ITaskManager>()).Window;
            // The server is busy for a while: the look-up waits on it.
            ManualResetEvent done = new ManualResetEvent(false);
            bool released = false;
            Thread server = BusyServer(done, () => released = true);
            // The user presses Cancel in the task window while the look-up waits.
            System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 100 };
            // Ticks come every 100 ms through the message loop. Each tick asks the server's lock
            // catalog for an ungranted lock on the session managers' table, which means the
            // look-up is now blocked behind BusyServer; only then does the timer stop and click
            // Cancel.
            user.Tick += (s, e) =>
            {
                if (Convert.ToInt64(Engine("SELECT count(*) FROM pg_locks WHERE NOT granted AND relation = 'dbgengine.session_managers'::regclass")) == 0)
                    return;
                user.Stop();
                ((Button)window.Controls.Find("cancelButton", true)[0]).PerformClick();
            };
            user.Start();
            string host;
            ushort found;
            // The cancelled look-up surfaces as TaskExecutionFailedException.
            Assert.Throws<TaskExecutionFailedException>(() => ((ILookupDaemonHost)manager).LookupDaemonHost(out host, out found));
            // released is still false, so the look-up ended while the lock was held: the cancel
            // ended it, not the table being freed.
            Assert.False(released);
            done.Set();
            server.Join();
            SitedPackage.Pump();
            Engine("DELETE FROM dbgengine.session_managers WHERE port = ?", port);
        }

        // The local daemon manager starts java from the client's install folder and tells the command line first
        // (Mono finds no program by a quoted name, so the start goes no further here): the jar and the port are two arguments.
        [Fact]
        public void ALocalDaemonGetsTheJarAndThePortAsArguments()
        {
            // The folder name contains a space, so both paths must be quoted on the command line;
            // the GUID keeps runs apart.
            string db2 = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("n") + " sqllib");
            string java = Path.Combine(db2, "java", "jdk64", "jre", "bin", "java.exe"), jar = Path.Combine(db2, "bin", "db2dbgm.jar");
            Directory.CreateDirectory(Path.GetDirectoryName(java));
            Directory.CreateDirectory(Path.GetDirectoryName(jar));
            // Empty files are enough; the paths only have to exist.
            File.WriteAllText(java, "");
            File.WriteAllText(jar, "");
            // DB2PATH points the local daemon manager at the temporary install folder.
            Environment.SetEnvironmentVariable("DB2PATH", db2);
            DebuggingSettings settings = new DebuggingSettings();
            settings.setDebuggerDaemonPort(4553);
            Controller output = new Controller();
            // Controller doubles as debug output and records each message as output followed by
            // the text.
            DebugOutput.AddDebugOutput(output);
            // start is expected to throw; the finally unregisters the output either way, so later
            // tests do not record into it.
            try { Assert.ThrowsAny<Exception>(() => new LocalDaemonManager(ref settings).start()); }
            finally { DebugOutput.RemoveDebugOutput(output); }
            // The first recorded output is the command line: the quoted java path, -jar, the
            // quoted jar path, then the port 4553 set above.
            Assert.Equal("output \"" + java + "\" -jar \"" + jar + "\" 4553", output.Calls[0]);
        }

        // A session manager another client started, and a client session on it as the launcher starts one.
        static UnifiedDebugger ClientSession(out int port, out string client, out DebuggingSettings settings)
        {
            SitedPackage.Load();
            port = new Random().Next(20000, 60000);
            Engine("DELETE FROM dbgengine.session_managers WHERE port = ?", port);
            // Runs the session manager as another client would, before any client session exists.
            Engine("SELECT sysproc.run_session_manager(?, 30)", port);
            client = Guid.NewGuid().ToString("n");
            settings = new DebuggingSettings();
            settings.setConnectionXml(new VSProviderFactory().CreateConnection(ConnectionString, "IBM.Data.DB2").GetXml());
            // The pool is registered in ObjectMap under a fresh GUID name carried by the settings,
            // so code handed only the settings can reach the same pool.
            ConnectionPool pool = new ConnectionPool(ConnectionString, "IBM.Data.DB2");
            settings.setConnectionPoolName(Guid.NewGuid().ToString());
            ObjectMap.RegisterObject(settings.getConnectionPoolName(), pool);
            UnifiedDebugger debugger = new UnifiedDebugger(settings, pool);
            // Initialize comes before StartClientSession, which registers the client id with the
            // session manager on the port; the test below checks that one clients row appears.
            debugger.Initialize();
            debugger.StartClientSession(client, "127.0.0.1", port);
            return debugger;
        }

        /// <summary>
        /// Counts rows for the port in the named dbgengine table; the table name is spliced into
        /// the statement, while the port is bound as a parameter.
        /// </summary>
        static long Count(string table, int port)
        {
            return Convert.ToInt64(Engine("SELECT count(*) FROM dbgengine." + table + " WHERE port = ?", port));
        }

        [Fact]
        public void AClientSessionCarriesRequestsCommandsAndReportsThroughTheServerAndEnds()
        {
            int port;
            string client, reply, xml;
            DebuggingSettings settings;
            UnifiedDebugger debugger = ClientSession(out port, out client, out settings);
            Assert.Equal(1, Count("clients", port));

            // A request travels as XML text only; CheckReply turns an error reply into a failure.
            debugger.SendClientRequests(debugger.ClientTransaction, "127.0.0.1", port, "<run clientID='" + client + "'/>", out reply);
            UnifiedDebugger.CheckReply(reply);
            // A command carries both XML and binary data, here the bytes 1 and 2.
            debugger.SendClientCommands(debugger.ClientTransaction, "127.0.0.1", port, "<dbgr_Command clientID=\"" + client + "\"/>", "<get/>", new byte[] { 1, 2 }, out reply);
            UnifiedDebugger.CheckReply(reply);
            // Requests keep their text in request, and commands keep their XML and binary. For a
            // request the concatenation inside coalesce is null, so request is used instead. The
            // aggregate in id order therefore reads request:text, then command:xml:hex. In the
            // stored request each quote shows as \q, and bytes 1,2 show as \x0102.
            Assert.Equal("request:<run clientID=\\q" + client + "\\q/>|command:<get/>:\\x0102",
                Engine("SELECT string_agg(kind || ':' || coalesce(convert_from(xml_data, 'UTF8') || ':' || bin_data::text, request), '|' ORDER BY id) FROM dbgengine.client_requests WHERE port = ?", port));

            // The engine side posts one report for this client on the port, with XML and one
            // binary byte.
            Engine("SELECT dbgengine.post_report(?, ?, ?, ?)", port, client, System.Text.Encoding.UTF8.GetBytes("<Report/>"), new byte[] { 7 });
            byte[] bin;
            // The posted report comes back split into its XML text and its binary data.
            debugger.RecvClientReports(debugger.ClientTransaction, "127.0.0.1", port, "<dbgr_Command clientID=\"" + client + "\" maxWaitForReplyInMSec=\"100\"/>", out reply, out xml, out bin);
            UnifiedDebugger.CheckReply(reply);
            Assert.Equal("<Report/>", xml);
            Assert.Equal(new byte[] { 7 }, bin);
            // The router's command manager pulls two reports: more wait after the first, none after the second.
            settings.setClientID(client);
            settings.setDebuggerDaemonHost("127.0.0.1");
            settings.setDebuggerDaemonPort((ushort)port);
            settings.setTransactionName(Guid.NewGuid().ToString());
            ObjectMap.RegisterObject(settings.getTransactionName(), debugger.ClientTransaction);
            // Both reports are posted in one statement, with empty XML and binary, so they are
            // queued before the command manager starts pulling.
            Engine("SELECT dbgengine.post_report(?, ?, ?, ?), dbgengine.post_report(?, ?, ?, ?)", port, client, new byte[0], new byte[0], port, client, new byte[0], new byte[0]);
            CommandManager manager = new CommandManager(settings);
            Assert.NotNull(manager.getReport());
            Assert.True(manager.hasMoreReports);
            Assert.NotNull(manager.getReport());
            Assert.False(manager.hasMoreReports);

            // Ending the session removes the client's row.
            debugger.EndClientSession(client, "127.0.0.1", port);
            Assert.Equal(0, Count("clients", port));
            // A session the server no longer knows is reported.
            Assert.Throws<DebuggerProtocolException>(() => debugger.EndClientSession(client, "127.0.0.1", port));
            // Dispose the debugger, then remove the session manager's row so the port is left
            // clean.
            debugger.Dispose();
            Engine("DELETE FROM dbgengine.session_managers WHERE port = ?", port);
        }

        // The debug engine's side: records each callback by name, and the debug output it is given.
        class Controller : IController, IDebugOutput
        {
            /// <summary>
            /// Callbacks and debug output may arrive on threads other than the test's, so Add and
            /// Has take the lock on the list.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            void Add(string call) { lock (Calls) Calls.Add(call); }
            public bool Has(string call) { lock (Calls) return Calls.Contains(call); }
            /// <summary>
            /// Debug output is stored as output plus the message, which is how tests tell it apart
            /// from callbacks.
            /// </summary>
            public void outputDebugString(string message) { Add("output " + message); }
            public void atSessionStart() { Add("atSessionStart"); }
            public void atSessionEnd() { Add("atSessionEnd"); }
            /// <summary>
            /// Only callback names are kept; their arguments are dropped.
            /// </summary>
            public void atLine(int line) { Add("atLine"); }
            public void atBreakpoint(int breakpointId) { Add("atBreakpoint"); }
            public void atException(HandlerType handlerType) { Add("atException"); }
            public void atBreak() { Add("atBreak"); }
            public void SessionTimeout() { Add("SessionTimeout"); }
            public void clearCallStack(string id1, string id2) { Add("clearCallStack"); }
            public void addCallStackFrame(string id1, string id2, int line, string file, int charPosition) { Add("addCallStackFrame"); }
            public void addRoutine(string schemaName, string specificName, string packageSchema, string exeVersion, string packageName,
                IBM.Data.Tools.db2psmd.RoutineType routineType, string sourceStatement) { Add("addRoutine"); }
            public void failure(string stmtNumber, string passThru, string uOffset, string rollback, string sqlMessage,
                IBM.Data.Tools.db2psmd.RoutineType routineType, string uid) { Add("failure"); }
            public void defineVariable(string name, string shortName, string type, int parentIndex, IBM.Data.Tools.db2psmd.VariableType variableType,
                int enumIndex, int length, bool addSelect) { Add("defineVariable"); }
            public void updateVariable(string name, bool devExp, int maxLength, int parentIndex, byte[] value) { Add("updateVariable"); }
            public void updateVariableVisibility(string name, bool hidden) { Add("updateVariableVisibility"); }
            public void addDiagnosticVariable(string name, string query) { Add("addDiagnosticVariable"); }
        }

        /// <summary>
        /// Polls up to 200 times with 50 ms pauses, about 10 seconds, then asserts once more, so a
        /// condition that never turns true fails the test.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        // The debug engine creates a router for the client session the launcher started, with the settings it is handed.
        static Controller Router(out int port, out string client, out UnifiedDebugger debugger, out EventWaitHandle stop)
        {
            DebuggingSettings settings;
            debugger = ClientSession(out port, out client, out settings);
            // Same settings the command manager test uses, so the router finds the client
            // transaction through ObjectMap.
            settings.setClientID(client);
            settings.setDebuggerDaemonHost("127.0.0.1");
            settings.setDebuggerDaemonPort((ushort)port);
            settings.setTransactionName(Guid.NewGuid().ToString());
            ObjectMap.RegisterObject(settings.getTransactionName(), debugger.ClientTransaction);
            // Start and stop are named, manual-reset events, so the router can open them by the
            // names in the settings, and each stays set once set.
            settings.setStopEventName(Guid.NewGuid().ToString("n"));
            stop = new EventWaitHandle(false, EventResetMode.ManualReset, settings.getStopEventName());
            settings.setStartEventName(Guid.NewGuid().ToString("n"));
            EventWaitHandle started = new EventWaitHandle(false, EventResetMode.ManualReset, settings.getStartEventName());
            Controller controller = new Controller();
            // Creating the command composer starts the router, and the factory must return a
            // composer.
            Assert.NotNull(new RouterFactory().CreateCommandComposer(settings, controller));
            // The router tells the launcher its session has started while it runs.
            Assert.True(started.WaitOne(10000));
            // atSessionStart may arrive after the start event is set, so it is awaited separately.
            WaitFor(() => controller.Has("atSessionStart"));
            return controller;
        }

        /// <summary>
        /// Cleanup for the router tests: end the session, dispose the debugger, then delete the
        /// session manager's row, in that order.
        /// </summary>
        static void EndClientSession(UnifiedDebugger debugger, string client, int port)
        {
            debugger.EndClientSession(client, "127.0.0.1", port);
            debugger.Dispose();
            Engine("DELETE FROM dbgengine.session_managers WHERE port = ?", port);
        }

        // The composer builds no batch: it stops at its hidden names (CommandComposer.cs:224, then the XPaths at :819, :845),
        // and so does the Terminate batch of RouterThread.shutdown (RouterThread.cs:633). The launcher's stop event ends the router.
        [Fact]
        public void ARouterEndsItsSessionCleanlyWhenTheLauncherSetsTheStopEvent()
        {
            int port;
            string client;
            UnifiedDebugger debugger;
            EventWaitHandle stop;
            Controller controller = Router(out port, out client, out debugger, out stop);
            // Setting the launcher's stop event is the only thing the test does to end the router.
            stop.Set();
            WaitFor(() => controller.Has("atSessionEnd"));
            // The controller is not registered as debug output here, so Calls holds callbacks
            // only, and exactly these two, in order.
            Assert.Equal(new[] { "atSessionStart", "atSessionEnd" }, controller.Calls);
            EndClientSession(debugger, client, port);
        }

        // The report handler stops at its hidden XPath (ReportHandler.cs:213): the router reports that and ends the session.
        [Fact]
        public void ARouterPullsTheServersReportsForItsReportHandlerAndEndsTheSessionWhenHandlingFails()
        {
            int port;
            string client;
            UnifiedDebugger debugger;
            EventWaitHandle stop;
            Controller controller = Router(out port, out client, out debugger, out stop);
            // The engine side posts one report for the router to pull.
            Engine("SELECT dbgengine.post_report(?, ?, ?, ?)", port, client, System.Text.Encoding.UTF8.GetBytes("<Report/>"), new byte[0]);
            WaitFor(() => controller.Has("atSessionEnd"));
            // The report was taken off the server's queue before the session ended.
            Assert.Equal(0, Count("client_reports", port));
            // All debug output other than the FatalException line is filtered out, which must
            // leave start, that line and end, in this order.
            Assert.Equal("atSessionStart|output FatalException|atSessionEnd", string.Join("|", controller.Calls.FindAll(c => !c.StartsWith("output ") || c.StartsWith("output FatalException"))));
            EndClientSession(debugger, client, port);
        }
    }
}
