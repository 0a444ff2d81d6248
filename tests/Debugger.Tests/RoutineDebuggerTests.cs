/*
 * Tests the routine debugger's router, command manager, daemon manager, factories and RID table
 * helper against a live database. Controller records every callback from the debug engine. Scalar
 * uses a second connection, as the server's own user, to read the engine's tables and to post the
 * reports a debugged routine would. This lets a test send commands through the router and check
 * both what reached the server and what came back to the controller. Routers and the engine work
 * on their own threads, so results are polled with WaitFor. The daemon tests build a temporary
 * install folder and point DB2PATH at it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IBM.Data.DB2;
using IBM.Data.Tools.db2psmd;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vdbg;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.Extension.Common;
using IBM.Data.Tools.Provider.Common;
using Xunit;

namespace Debugger.Tests
{
    // The router tests run against the database stand-in started by stubs/db2server/start.sh.
    public class RoutineDebuggerTests
    {
        const string ConnectionString = Server.ConnectionString;
        // The server's own view, to read the debugger engine's state and post the reports the debugged routine would.
        const string EngineConnectionString = Server.EngineConnectionString;

        // The debug engine's side: records each callback by name and arguments.
        class Controller : IController
        {
            /// <summary>
            /// Callbacks arrive on other threads while the test reads the list, so Add and Has both
            /// lock on it.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// An entry is the name followed by its arguments, joined by commas, in parentheses.
            /// For example, addRoutine with "12", "ADD_ONE", "APP", "SQL0001" and SP gives
            /// "addRoutine(12,ADD_ONE,APP,SQL0001,SP)", and a call with no arguments gives
            /// "atSessionStart()". Has matches whole entries exactly.
            /// </summary>
            void Add(string call, params object[] args) { lock (Calls) Calls.Add(call + "(" + string.Join(",", args) + ")"); }
            public bool Has(string call) { lock (Calls) return Calls.Contains(call); }
            public void atSessionStart() { Add("atSessionStart"); }
            public void atSessionEnd() { Add("atSessionEnd"); }
            /// <summary>
            /// Only level, name and line are kept. Indicator and timestamp are dropped, and
            /// atException also drops the level and the message.
            /// </summary>
            public void atBreak(int level, string fullName, int line, int indicator, string hourMicrosec) { Add("atBreak", level, fullName, line); }
            public void atBreakpoint(int level, string fullName, int address, int line, int indicator, string hourMicrosec) { Add("atBreakpoint", level, fullName, line); }
            public void atLine(int level, string fullName, int line, int indicator, string hourMicrosec) { Add("atLine", level, fullName, line); }
            public void atException(int level, string fullName, int line, int indicator, string hourMicrosec, string sqlMessage) { Add("atException", fullName, line); }
            public void clearCallStack() { Add("clearCallStack"); }
            public void addCallStackFrame(int level, string fullName, int line) { Add("addCallStackFrame", level, fullName, line); }
            public void addRoutine(string rid, string name, string owner, string specificName, RoutineType type) { Add("addRoutine", rid, name, owner, specificName, type); }
            public void SessionTimeout() { Add("SessionTimeout"); }
            /// <summary>
            /// Variable definitions record only the variable's name. Updates record the row id,
            /// plus the value for text variables.
            /// </summary>
            public void defineBitVariable(int varRowId, string rid, int bytes, string name, string type, int scale, VariableType varType, int segments) { Add("defineBitVariable", name); }
            public void defineTextVariable(int varRowId, string rid, int bytes, string name, string type, int scale, VariableType varType, int segments, int segSize) { Add("defineTextVariable", name); }
            public void defineLargeBitVariable(int varRowId, string rid, int bytes, string name, string type, int scale, VariableType varType, int segments) { Add("defineLargeBitVariable", name); }
            public void defineLargeTextVariable(int varRowId, string rid, int bytes, string name, string type, int scale, VariableType varType, int segments) { Add("defineLargeTextVariable", name); }
            public void updateBitVariable(int state, string rid, int varRowId, byte[] value, int bytes) { Add("updateBitVariable", varRowId); }
            public void updateTextVariable(int state, string rid, int varRowId, string value) { Add("updateTextVariable", varRowId, value); }
            public void updateLargeBitVariable(int state, string rid, int varRowId, int segSize, int lobBytes, byte[] value) { Add("updateLargeBitVariable", varRowId); }
            public void updateLargeTextVariable(int state, string rid, int varRowId, int segSize, int scale, string value) { Add("updateLargeTextVariable", varRowId, value); }
            public void updateVariableToNull(int state, string rid, int varRowId) { Add("updateVariableToNull", rid, varRowId); }
            public void updateVariableVisibility(int state, string rid, int varRowId, bool visible) { Add("updateVariableVisibility", rid, varRowId, visible); }
        }

        /// <summary>
        /// Opens a fresh connection as the engine's user for each call and disposes it afterwards.
        /// The ? markers are filled by position, in the order of values, and the first column of
        /// the first row is returned.
        /// </summary>
        static object Scalar(string sql, params object[] values)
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

        /// <summary>
        /// Session keys are doubles on the server side. The result is true only when exactly one
        /// row holds the key.
        /// </summary>
        static bool SessionOnServer(double key)
        {
            return Convert.ToInt64(Scalar("SELECT count(*) FROM dbgengine.routine_sessions WHERE session_key = ?", key)) == 1;
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times, 50 ms apart, which is about 10 seconds. The final Assert
            // checks once more, so a condition that turns true at the last moment passes and one
            // that never does fails the test.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        // Has the debug engine create a router for a new session, as the launcher hands it the settings; waits until
        // the session has started.
        static IRouter StartRouter(Controller controller, out double key)
        {
            DebuggingSettings settings = new DebuggingSettings();
            settings.setConnectionXml(new VSProviderFactory().CreateConnection(ConnectionString, "IBM.Data.DB2").GetXml());
            // Next excludes its upper bound, so ids fall in 1 to int.MaxValue - 1. A random id
            // makes a clash with rows left by other runs unlikely.
            int session = new Random().Next(1, int.MaxValue);
            settings.setSessionID(session);
            // Format "n" gives 32 hex digits with no hyphens, so each run gets its own event
            // names.
            settings.setStartEventName(Guid.NewGuid().ToString("n"));
            settings.setStopEventName(Guid.NewGuid().ToString("n"));
            // The named event is created before the router, so a set that comes before the WaitOne
            // call is not lost. Manual reset keeps it set.
            EventWaitHandle started = new EventWaitHandle(false, EventResetMode.ManualReset, settings.getStartEventName());

            string template = Path.Combine(ExtensionUtil.ToolsLocation, "Debugger", "YourCommands.xml");
            IRouter router = new RouterFactory(template).CreateRouter(settings.asXML(), controller, 0);
            Assert.True(started.WaitOne(10000));
            // The int id is widened to double, the same key the server's queries compare against.
            key = session;
            Assert.True(SessionOnServer(key));
            return router;
        }

        [Fact]
        public void RouterSendsQueuedBatchesHandsReportsToTheControllerAndEndsTheSessionOnShutdown()
        {
            Controller controller = new Controller();
            double key;
            IRouter router = StartRouter(controller, out key);
            // The commands between startCommandBatch and endCommandBatch reach the server
            // together, as one batch row in routine_commands.
            router.startCommandBatch();
            router.registerRoutine("12", "APP", "ADD_ONE", "SQL0001", RoutineType.SP);
            router.addLineBreakPoint("12", 3, true, 7, 0, default(PassCountMode));
            router.endCommandBatch();
            // The definition report's fields come back as addRoutine in the order rid, name,
            // owner, specific and type, which is why APP follows ADD_ONE in the expected entry.
            Scalar("SELECT dbgengine.routine_post_report(?, ?)", key,
                "<Report><DefinitionReport><Row><SPTYPE>SP</SPTYPE><IROUTINEID>12</IROUTINEID><SPOWNER>APP</SPOWNER>" +
                "<SPNAME>ADD_ONE</SPNAME><SPSPECNAME>SQL0001</SPSPECNAME></Row></DefinitionReport></Report>");
            Scalar("SELECT dbgengine.routine_post_report(?, ?)", key, "<Report><RoutineReport/></Report>");

            WaitFor(() => controller.Has("SessionTimeout()"));
            // Compares the whole sequence, so any other callback in between fails the test.
            Assert.Equal(new[] { "atSessionStart()", "addRoutine(12,ADD_ONE,APP,SQL0001,SP)", "SessionTimeout()" }, controller.Calls);
            WaitFor(() => Convert.ToInt64(Scalar("SELECT count(*) FROM dbgengine.routine_commands WHERE session_key = ?", key)) == 2);
            // The row with the highest id is the latest, and it is taken as the batch.
            string batch = (string)Scalar("SELECT xml_data FROM dbgengine.routine_commands WHERE session_key = ? ORDER BY id DESC LIMIT 1", key);
            // In addLineBreakPoint's arguments, 3 becomes bid, true becomes enabled and 7 becomes
            // line, with exactly these attribute spellings and this order.
            Assert.Contains("<registerRoutine rid=\"12\" schema=\"APP\" name=\"ADD_ONE\" specific=\"SQL0001\" type=\"SP\" />", batch);
            Assert.Contains("<addLineBreakpoint rid=\"12\" bid=\"3\" line=\"7\" enabled=\"true\" />", batch);

            // An orderly shutdown both tells the controller and removes the session row. The abort
            // in the next test is checked for the same two outcomes.
            router.shutdown(false);
            WaitFor(() => controller.Has("atSessionEnd()"));
            WaitFor(() => !SessionOnServer(key));
        }

        [Fact]
        public void RouterAbortEndsTheSessionOnTheServer()
        {
            Controller controller = new Controller();
            double key;
            IRouter router = StartRouter(controller, out key);
            router.shutdown(true);
            WaitFor(() => !SessionOnServer(key));
            WaitFor(() => controller.Has("atSessionEnd()"));
        }

        [Fact]
        public void CommandManagerClosesItsConnectionWhenTheServerRefusesTheKill()
        {
            DebuggingSettings settings = new DebuggingSettings();
            settings.setConnectionXml(new VSProviderFactory().CreateConnection(ConnectionString, "IBM.Data.DB2").GetXml());
            int session = new Random().Next(1, int.MaxValue);
            settings.setSessionID(session);
            CommandManager manager = new CommandManager(settings);
            // initSession opens the session on the server, and the engine-side call below then
            // kills it first.
            manager.initSession();
            Scalar("SELECT dbgengine.routine_kill_session(?)", (double)session);
            // With the session already gone, killSession throws ProtocolException. The check after
            // this makes sure no backend is still holding the kill query, built with format's %L
            // so the number is quoted as a literal: 42 gives SELECT
            // dbgengine.routine_kill_session('42').
            Assert.Throws<ProtocolException>(() => manager.killSession());
            // The procedure's engine link lives as long as the connection that called it.
            WaitFor(() => Convert.ToInt64(Scalar("SELECT count(*) FROM pg_stat_activity WHERE query = " +
                "format('SELECT dbgengine.routine_kill_session(%L)', ?)", session.ToString())) == 0);
        }

        class Output : IDebugOutput
        {
            public readonly List<string> Lines = new List<string>();
            /// <summary>
            /// Debug output can come from other threads, so adding takes the lock.
            /// </summary>
            public void outputDebugString(string message) { lock (Lines) Lines.Add(message); }
        }

        static int FreePort()
        {
            // Port 0 has the OS pick a free loopback port. It is free again after Stop, though
            // another process could take it before the test does.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static bool PortTaken(int port)
        {
            // Binding succeeds only if nothing listens on the port, so a SocketException is taken
            // to mean the port is in use.
            TcpListener l = new TcpListener(IPAddress.Loopback, port);
            try { l.Start(); l.Stop(); return false; }
            catch (SocketException) { return true; }
        }

        // A client install folder holding the daemon program and, when asked, the launcher stand-in.
        static IDaemonManager ZosDaemonManager(bool withLauncher, int port)
        {
            // The same program from the test's output folder is copied in as the daemon and, when
            // asked for, as the launcher.
            string launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZOS8Launcher.exe");
            string platform = Path.Combine(Path.GetTempPath(), "zos8-" + Guid.NewGuid().ToString("n"));
            // One call creates the whole bin/daemon/launcher/bin chain, so both copy targets
            // exist.
            Directory.CreateDirectory(Path.Combine(platform, "bin", "daemon", "launcher", "bin"));
            File.Copy(launcher, Path.Combine(platform, "bin", "ZOS8Daemon.exe"));
            if (withLauncher)
                File.Copy(launcher, Path.Combine(platform, "bin", "daemon", "launcher", "bin", "ZOS8Launcher.exe"));
            // The variable is set for the whole process, so everything later in this test run that
            // reads DB2PATH sees the temporary folder.
            Environment.SetEnvironmentVariable("DB2PATH", platform);

            DebuggingSettings settings = new DebuggingSettings();
            // The connection XML holds only platform and version, with no connection string.
            settings.setConnectionXml("<Connection platform=\"ZOS\" version=\"ZOS81\"/>");
            settings.setDebuggerDaemonHost("127.0.0.1");
            settings.setDebuggerDaemonPort((ushort)port);
            return DaemonManagerFactory.CreateDaemonManager(settings);
        }

        [Fact]
        public void ZosDaemonManagerStartsItsDaemonReportsItAndStopsIt()
        {
            int port = FreePort();
            IDaemonManager manager = ZosDaemonManager(true, port);
            Output output = new Output();
            // Registering the output captures the start and stop messages. The finally block
            // removes it so later tests do not feed this list.
            DebugOutput.AddDebugOutput(output);
            try
            {
                Assert.True(manager.canStart());
                manager.start();
                // The port being taken after start and free after stop shows that the daemon
                // listened on the configured port and stopped.
                Assert.True(PortTaken(port));
                manager.stop();
                Assert.False(PortTaken(port));
            }
            finally
            {
                DebugOutput.RemoveDebugOutput(output);
            }
            Assert.StartsWith("StartedDaemon", output.Lines[0]);
            Assert.StartsWith("StoppedDaemon", output.Lines[1]);
        }

        [Fact]
        public void ZosDaemonManagerCannotStartWithoutTheLauncher()
        {
            // Without the launcher copy, canStart reports false before anything is started.
            Assert.False(ZosDaemonManager(false, FreePort()).canStart());
        }
    
        [Fact]
        public void FactoriesBuildRoutinesAndMonikersFromPartsAndFromStrings()
        {
            // Arguments go in the order rid, specific name, name, schema, as the assertion below
            // maps them.
            IRoutine routine = new RoutineFactory().CreateRoutine("7", "SQL1", "ADDONE", "APP", RoutineType.UDF);
            Assert.Equal(new[] { "7", "SQL1", "ADDONE", "APP" }, new[] { routine.RID, routine.Specific, routine.Name, routine.Schema });
            Assert.Equal(RoutineType.UDF, routine.RoutineType);

            MonikerFactory monikers = new MonikerFactory();
            IMoniker2 moniker = monikers.CreateMoniker(RoutineType.Trigger, "T1", "APP", "SQL2", "APP", "V1", "Host=/tmp;Database=d", "IBM.Data.DB2");
            IMoniker2 parsed = monikers.CreateMonikerFromString(moniker.ToString());
            Assert.Equal(RoutineType.Trigger, parsed.RoutineType);
            Assert.Equal(new[] { "T1", "APP", "SQL2", "V1", "Host=/tmp;Database=d", "IBM.Data.DB2" },
                         new[] { parsed.Name, parsed.Schema, parsed.SpecificName, parsed.Version, parsed.ConnectionString, parsed.ProviderName });

            VariableMonikerFactory variables = new VariableMonikerFactory();
            IVariableMoniker2 variable = variables.CreateMoniker(RoutineType.Trigger, "T1", "APP", "SQL2", "APP", "V1", "Host=/tmp;Database=d", "IBM.Data.DB2", "total");
            IVariableMoniker2 parsedVariable = variables.CreateMonikerFromString(variable.ToString());
            Assert.Equal("total", parsedVariable.VariableName);
            // A variable moniker's Moniker property gives back the routine moniker's own string.
            // The variable name is kept separately.
            Assert.Equal(moniker.ToString(), parsedVariable.Moniker);

            System.Runtime.InteropServices.COMException e =
                Assert.Throws<System.Runtime.InteropServices.COMException>(() => monikers.CreateMonikerFromString("not a moniker"));
            // The HRESULT exceeds int.MaxValue, so unchecked is needed to compare it with
            // ErrorCode as an int.
            Assert.Equal(unchecked((int)0x80040201), e.ErrorCode);
        }

        [Fact]
        public void RidTableHelperGivesARoutinesSourceFileAndLineRangeAndKnowsTheFileAfterwards()
        {
            SitedPackage.Load();
            string specific;
            using (DB2Connection connection = new DB2Connection(ConnectionString))
            {
                connection.Open();
                // The specific name is read first because the helper's look-up needs it.
                DB2Command command = new DB2Command("SELECT SPECIFICNAME FROM SYSCAT.ROUTINES WHERE ROUTINESCHEMA = ? AND ROUTINENAME = ?") { Connection = connection };
                command.Parameters.Add(new DB2Parameter { Value = "DB2ADMIN" });
                command.Parameters.Add(new DB2Parameter { Value = "DEPT_STATS" });
                specific = (string)command.ExecuteScalar();
            }
            var helper = new RIDTableHelper();
            string file;
            uint start, end;
            // 0 means success. This overload takes a connection name, "SAMPLE"; the one after it
            // takes a connection string and provider name.
            Assert.Equal(0u, helper.GetFileNameAndLineRangeByRoutine("SAMPLE", "DB2ADMIN", "DEPT_STATS", specific, out file, out start, out end));
            Assert.Contains("DEPT_STATS", File.ReadAllText(file).ToUpperInvariant());
            Assert.Equal(1u, start);
            // The range starts at 1 and ends one past the last line: a 10-line file gives end 11.
            Assert.Equal((uint)File.ReadAllLines(file).Length + 1, end);
            // A look-up over a connection string of its own closes the connection it opened (its user marks it on the server).
            Assert.Equal(0u, helper.GetFileNameAndLineRangeByRoutine(EngineConnectionString, "IBM.Data.DB2", "DB2ADMIN", "DEPT_STATS", specific, out file, out start, out end));
            // Any idle backend of that user left on the routine-parameter query would be a
            // connection still open after the look-up.
            Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT count(*) FROM pg_stat_activity WHERE usename = 'postgres' AND state = 'idle' " +
                "AND query LIKE '%FROM SYSCAT.ROUTINEPARMS%'")));

            IRoutine routine;
            // For a file the helper does not know, the result is 1 and routine is set to null.
            Assert.Equal(1u, helper.LookupRoutineByFileName(Path.Combine(Path.GetTempPath(), "no-such-routine.sql"), out routine));
            Assert.Null(routine);
            // The routine of a known file is read with XPaths the code hides (RIDTableHelper.cs:345): that is where it stops.
            Assert.ThrowsAny<Exception>(() => helper.LookupRoutineByFileName(file, out routine));
        }
    }
}
