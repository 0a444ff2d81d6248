/*
 * Tests the debugger's provider layer against a live database: connection tasks, round trips of
 * settings and monikers through their string forms, persisted session-manager configuration, and
 * the connection pool. Task types the test cannot name are built by reflection through Internal,
 * from the assembly that defines Task. RunConnectionTask runs one such task on its own thread and
 * hands back the exception, the task and whether its wait handle was set. The pool test loads the
 * sited package first. The configuration test puts back the values it overwrote.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using IBM.Data.DB2;
using IBM.Data.Informix;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.Debugger.Unified;
using IBM.Data.Tools.Provider.Common;
using Xunit;

namespace Debugger.Tests
{
    // Against the database stand-in started by stubs/db2server/start.sh (127.0.0.1:50000, database sample).
    public class ProviderTests
    {
        const string ConnectionString = Server.ConnectionString;

        /// <summary>
        /// Builds a type of namespace IBM.Data.Tools.Debugger by its name, which may carry a
        /// sub-namespace, as "Unified.PersistSessionManagerConfiguration". The args must fit one of
        /// that type's constructors.
        /// </summary>
        static object Internal(string name, params object[] args)
        {
            // If the name matches no type, GetType returns null and CreateInstance throws
            // ArgumentNullException rather than returning null.
            return Activator.CreateInstance(typeof(Task).Assembly.GetType("IBM.Data.Tools.Debugger." + name), args);
        }

        // Runs a NewConnectionTask on a worker thread, as the task-status window does; the exception it ends with, if any.
        static Exception RunConnectionTask(string connectionString, string invariantName, out Task task, out bool signalled)
        {
            // A manual-reset handle stays set once the task sets it, so WaitOne(0) can still read
            // it after the worker has ended.
            EventWaitHandle signal = new EventWaitHandle(false, EventResetMode.ManualReset);
            Task t = (Task)Internal("NewConnectionTask", connectionString, signal, invariantName);
            Exception error = null;
            // The worker catches the exception itself and hands it back through the captured
            // local, because an exception left unhandled on a plain thread ends the process
            // instead of reaching the test.
            Thread worker = new Thread(() => { try { t.start(); } catch (Exception e) { error = e; } });
            worker.Start();
            // Bounds the wait at 30 seconds. Once Join succeeds, error holds whatever the worker
            // stored.
            Assert.True(worker.Join(30000), "the connection task hangs");
            task = t;
            // A zero timeout only tests whether the task set the handle. It never blocks.
            signalled = signal.WaitOne(0);
            return error;
        }

        [Theory]
        [InlineData("IBM.Data.DB2", typeof(DB2Connection))]
        [InlineData("IBM.Data.Informix", typeof(IfxConnection))]
        public void NewConnectionTaskOpensTheConnectionOfItsProvider(string invariantName, Type connectionType)
        {
            Task task;
            bool signalled;
            // Null means start() returned without throwing.
            Assert.Null(RunConnectionTask(ConnectionString, invariantName, out task, out signalled));
            // The property is read by reflection because the task's static type, Task, does not
            // expose it.
            DbConnection connection = (DbConnection)task.GetType().GetProperty("Connection").GetValue(task);
            Assert.True(signalled);
            Assert.Equal(TaskStatus.Completed, task.status);
            // The invariant name picks the class: "IBM.Data.DB2" gives DB2Connection and
            // "IBM.Data.Informix" gives IfxConnection.
            Assert.IsType(connectionType, connection);
            Assert.Equal(ConnectionState.Open, connection.State);
            // The task leaves its connection open, so the test closes it.
            connection.Close();
        }

        [Fact]
        public void NewConnectionTaskFailsOnAWrongConnectionString()
        {
            Task task;
            bool signalled;
            // Database NOSUCHDB does not exist, so opening the connection fails inside start().
            Exception error = RunConnectionTask("Server=127.0.0.1:50000;Database=NOSUCHDB;UID=db2admin", "IBM.Data.DB2", out task, out signalled);
            // The provider's exception comes out of start() unwrapped, the handle stays unset, and
            // the status still reads Completed.
            Assert.IsType<DB2Exception>(error);
            Assert.False(signalled);
            Assert.Equal(TaskStatus.Completed, task.status);
        }

        [Fact]
        public void DebuggingSettingsComeBackFromTheirXml()
        {
            DebuggingSettings settings = new DebuggingSettings();
            // The connection XML carries both the connection string and the provider name, which
            // getConnectionString and getProviderName give back further down.
            settings.setConnectionXml(new VSProviderFactory().CreateConnection(ConnectionString, "IBM.Data.DB2").GetXml());
            settings.setSessionID(4711);
            settings.setStopEventName("stop");
            settings.setDebuggerDaemonHost("127.0.0.1");
            settings.setDebuggerDaemonPort(4553);
            settings.setRoutineName("DEPT_STATS");
            settings.setRoutineSchema("DB2ADMIN");
            settings.setClientID("client-1");
            settings.setLogXML(true);

            DebuggingSettings read = new DebuggingSettings(settings.asXML());

            // Comparing the whole XML checks every field at once. The single getters below then
            // check that the typed values survive the round trip.
            Assert.Equal(settings.asXML(), read.asXML());
            Assert.Equal(4711, read.getSessionID());
            Assert.Equal("stop", read.getStopEventName());
            // No start event name was set, so none comes back.
            Assert.False(read.hasStartEventName());
            Assert.Equal((ushort)4553, read.getDebuggerDaemonPort());
            // Schema and name are joined by a dot: "DB2ADMIN" and "DEPT_STATS" give
            // "DB2ADMIN.DEPT_STATS".
            Assert.Equal("DB2ADMIN.DEPT_STATS", read.getRoutineNameAndSchema());
            Assert.Equal(ConnectionString, read.getConnectionString());
            Assert.Equal("IBM.Data.DB2", read.getProviderName());
            read.removeDebuggerDaemonHost();
            Assert.False(read.hasDebuggerDaemonHost());
        }

        [Fact]
        public void RoutineMonikerParsesAndComposesBack()
        {
            Moniker moniker = new Moniker(Moniker.SPType, "DEPT_STATS", "DB2ADMIN", "DEPT_STATS_1", ConnectionString, "IBM.Data.DB2", "DB2ADMIN", "");
            Moniker read = new Moniker(moniker.ToString());
            Assert.Equal(moniker.ToString(), read.ToString());
            Assert.Equal(ConnectionString, read.ConnectionString);
            Assert.Equal("DEPT_STATS_1", read.SpecificName);
            Assert.Equal(Moniker.SPType, read.Type);
            // A string with too few parts, or a plain file URL, is rejected with
            // UrlDeserializationException.
            Assert.Throws<UrlDeserializationException>(() => new Moniker("DB2SQL:SP/DB2ADMIN"));
            Assert.Throws<UrlDeserializationException>(() => new Moniker("file:///tmp/x.sql"));
        }

        [Fact]
        public void SessionManagerConfigurationPersists()
        {
            // Each new instance reads the stored values. The second instance, read, can only show
            // the new values if the setters stored them.
            IPersistSessionManagerConfiguration config = (IPersistSessionManagerConfiguration)Internal("Unified.PersistSessionManagerConfiguration");
            // The current values are saved so that the finally block can put them back.
            string name = config.ConnectionName, host = config.DebugDaemonHost;
            ushort port = config.Port;
            try
            {
                config.ConnectionName = "SAMPLE";
                config.Port = 4554;
                config.DebugDaemonHost = "127.0.0.1";
                IPersistSessionManagerConfiguration read = (IPersistSessionManagerConfiguration)Internal("Unified.PersistSessionManagerConfiguration");
                Assert.Equal("SAMPLE", read.ConnectionName);
                Assert.Equal((ushort)4554, read.Port);
                Assert.Equal("127.0.0.1", read.DebugDaemonHost);
            }
            finally
            {
                config.ConnectionName = name;
                config.Port = port;
                config.DebugDaemonHost = host;
            }
        }

        [Fact]
        public void ConnectionPoolOpensItsBaseConnectionAndHandsOutAndTakesBackExtraOnes()
        {
            // The pool is only built after the sited package has loaded.
            SitedPackage.Load();
            using (ConnectionPool pool = new ConnectionPool(ConnectionString, "IBM.Data.DB2"))
            {
                Assert.NotNull(pool.GetCommandBuilder());
                DbConnection extra = pool.NewConnection();
                Assert.IsType<DB2Connection>(extra);
                Assert.Equal(ConnectionState.Open, extra.State);
                // Handing a connection back closes it, as the next assertion checks.
                pool.ReturnConnection(extra);
                Assert.Equal(ConnectionState.Closed, extra.State);
            }
        }
    }
}
