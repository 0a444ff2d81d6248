/*
 * Opens a DB2 or Informix database connection as a cancellable task without freezing the calling
 * thread's message loop. run builds the provider connection and passes it, inside a
 * ConnectionConfig, to OpenConnection on a background thread. It then polls a manual-reset event
 * every 100 ms, pumping Windows messages and checking for cancellation. The shared m_lock orders
 * cancel against the polling loop and the post-open check in OpenConnection, so a connection that
 * finishes opening after a cancel is disposed rather than left behind.
 */
using System;
using System.Data.Common;
using System.Threading;
using IBM.Data.Informix;
using IBM.Data.DB2;
using IBM.Data.Tools.DataASPCore;
using IBM.Data.Tools.Utilities;
using IBM.Data.Tools.Utilities.Common;
using split = IBM.Data.Tools.db2utlx.StringUtil;
using CStruct = IBM.Data.Tools.db2utlx.CStruct;
using db2ut = IBM.Data.Tools.db2utlx.DB2UtL;
using trace = IBM.Data.Tools.db2vutlx.DB2Trace;
using ES = IBM.Data.Tools.db2vutlx.ES;
using IBM.Data.Tools.db2vutlx;

namespace IBM.Data.Tools.Debugger
{
    internal class NewConnectionTask : Task
    {
        private const string fileName = "NewConnectionTask.cs";
        private const trace.componentTrace traceDebugger = trace.componentTrace.DEBUGGER;

        string m_invariantName;
        string m_connectionString;
        DbConnection m_connection;

        /// <summary>
        /// Guards m_status between cancel, the polling loop in run and the background
        /// OpenConnection thread.
        /// </summary>
        private object m_lock = new object();
        /// <summary>
        /// Caller-supplied handle, set only when run finds the new connection open; the failure
        /// paths throw without setting it.
        /// </summary>
        EventWaitHandle m_completedEvent;

        public NewConnectionTask(string connectionString, EventWaitHandle completedEvent)
            : base(ResourceIDs.OpeningConnectionMessage)
        {
            m_connectionString = connectionString;
            m_completedEvent = completedEvent;
        }

        /// <summary>
        /// An invariant name of exactly "IBM.Data.Informix" makes run create an IfxConnection; any
        /// other value, including null, selects DB2Connection.
        /// </summary>
        public NewConnectionTask(string connectionString, EventWaitHandle completedEvent, string invariantName)
            : base(ResourceIDs.OpeningConnectionMessage)
        {
            m_connectionString = connectionString;
            m_completedEvent = completedEvent;
            m_invariantName = invariantName;
        }

        public override bool canCancel()
        {
            return m_status == TaskStatus.Running;
        }

        /// <summary>
        /// Marks the task cancelled whatever its current status and always returns true. run
        /// notices within one 100 ms poll and stops waiting, but an Open already blocking in the
        /// background keeps going.
        /// </summary>
        public override bool cancel()
        {
            lock (m_lock)
            {
                m_status = TaskStatus.Cancelled;
                OnCancelled(this, new EventArgs());
            }

            return true;
        }

        protected override void run()
        {
            // Trace Component
            trace t = new trace("run", traceDebugger, 4, fileName);
            DbConnection newConnection = null;

            try
            {
                ConnectionConfig config = null;
                bool cancelled;

                // Create the connection.
                if (m_invariantName != null && m_invariantName.Equals("IBM.Data.Informix"))
                {
                    newConnection = new IfxConnection(m_connectionString);
                }
                else
                {
                    newConnection = new DB2Connection(m_connectionString);
                }

                // Open connection in a background thread.
                config = new ConnectionConfig();
                config.connection = newConnection;
                // Manual reset, so the single Set from OpenConnection stays visible to every later
                // WaitOne poll.
                config.connectionOpenEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
                config.exception = null;
                Thread thread = new Thread(new ParameterizedThreadStart(OpenConnection));
                // A background thread, so a hung Open cannot keep the process alive at shutdown.
                thread.IsBackground = true;
                thread.Start(config);

                // Wait for the connection to open.
                cancelled = false;
                // WaitOne(0) only tests the event without blocking. The loop ends when the open
                // finishes, whether it succeeded or not, or when the task is cancelled.
                while (!config.connectionOpenEvent.WaitOne(0, false) && !cancelled)
                {
                    // Pumps the UI message queue so the window stays responsive during a long
                    // open.
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                    lock (m_lock)
                    {
                        cancelled = (m_status == TaskStatus.Cancelled);
                    }
                }
                // On cancel the handle is left open because OpenConnection may still call Set on
                // it later, and Set on a closed handle would throw on that thread.
                if (!cancelled) config.connectionOpenEvent.Close();

                // Success is judged by the connection state, not by the absence of an exception.
                if (newConnection.State == System.Data.ConnectionState.Open)
                {
                    m_completedEvent.Set();
                }
                else
                {
                    if (cancelled)
                    {
                        t.traceMsg(0, "Connection Cancelled");
                        // A connection that opens after this point is disposed by OpenConnection,
                        // which sees the Cancelled status under m_lock.
                        throw new OperationCanceledException();
                    }

                    t.traceError(0, "Connection State: " + newConnection.State, 0);
                    newConnection.Dispose();

                    if (config.exception != null)
                    {
                        // Rethrows the provider error captured on the background thread so the
                        // caller sees the real cause.
                        throw config.exception;
                    }

                    // Reached when the open ended without an error but the connection is still not
                    // open.
                    throw new NoConnectionAvailableException();
                }
            }
            finally
            {
                // Runs on success and failure alike, so a failed open still reports Completed; a
                // cancelled task keeps Cancelled and raises no completion.
                if (m_status != TaskStatus.Cancelled)
                {
                    m_status = TaskStatus.Completed;
                    OnCompleted(this, new System.EventArgs());
                }
            }

            t.traceExit(0, newConnection == null ? 0 : 1);
            // Only reached when the try block finished without throwing, so Connection stays null
            // after any failure or cancellation.
            m_connection = newConnection;
        }

        /// <summary>
        /// Background thread body: blocks in Open, records the outcome in the ConnectionConfig and
        /// signals its event for run.
        /// </summary>
        private void OpenConnection(object ConnectionConfig)
        {
            // Trace Component
            trace t = new trace("OpenConnection", traceDebugger, 4, fileName);

            ConnectionConfig config = null;

            try
            {
                t.traceMsg(0, "OpenConnection");


                config = (NewConnectionTask.ConnectionConfig)ConnectionConfig;
                //We need to use the DbConnection object properly -- There could be a
                //huge timeout until we get control back from client dlls. In such 
                //scenarios we need a lightweight mechanism to 
                //set the connection property.
                config.connection.Open();
                // Taken under m_lock so it cannot interleave with cancel. If the task was
                // cancelled while Open blocked, run no longer takes this connection, so it is
                // disposed here.
                lock (m_lock)
                {
                    if (m_status == TaskStatus.Cancelled) config.connection.Dispose();
                }

                t.traceMsg(0, "OpenConnection");
            }
            catch (System.Exception e)
            {
                // Stored for run, which reads it only after the event below is set.
                if (config != null) config.exception = e;
                t.traceError(0, e.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(e));
            }
            finally
            {
                if (config != null &&
                    config.connectionOpenEvent != null)
                {
                    // Set in finally so run's wait loop ends whether Open succeeded or threw.
                    config.connectionOpenEvent.Set();
                }
            }

            t.traceExit(0, 0);
        }

        /// <summary>
        /// Shared between run and the background thread; one instance per open attempt.
        /// </summary>
        private class ConnectionConfig
        {
            public DbConnection connection;
            public EventWaitHandle connectionOpenEvent;
            public Exception exception;
        }

        /// <summary>
        /// Null until run completes with an open connection.
        /// </summary>
        public DbConnection Connection
        {
            get
            {
                return m_connection;
            }
        }
    }
}
