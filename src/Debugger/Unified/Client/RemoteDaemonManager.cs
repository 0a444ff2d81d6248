/*
 * Starts, finds and pings a debugger session manager by running debugger commands over a database
 * connection, and runs itself as a task in the host's task manager. start opens a connection and a
 * read-uncommitted transaction and queues this object as a task. It may then pump UI messages
 * until run signals completion. run calls StartSessionManager, which either accepts a manager that
 * already answers a ping or launches one on a background thread with its own connection, then
 * polls it with pings in the shared transaction. The worker reports back through two manual-reset
 * events carried in a SessionManagerConfig, and cancel sets a lock-guarded flag that the worker
 * polls.
 */
namespace IBM.Data.Tools.Debugger.Unified.Client {
   using System;
   using System.Net;
   using System.Net.Sockets;
   using System.Net.NetworkInformation;
   using System.Data;
   using System.Data.Common;
   using System.Diagnostics;
   using System.Threading;
   using System.Windows.Forms;
   using EnvDTE;
   using Microsoft.VisualStudio.Shell.Interop;
   using Microsoft.VisualStudio;
   using IBM.Data.Tools.db2vcxml;
   using IBM.Data.Tools.db2vutlx;
   using IBM.Data.Tools.Provider.Common;
   using IBM.Data.Tools.Task.Common;
   using IBM.Data.Tools.Utilities.Common;
   using IBM.Data.Tools.Debugger.Unified;

   /// <summary>
   /// A task that derives from the debugger Task base and is queued with the task manager, and that
   /// also acts as daemon manager and daemon-host lookup. One instance holds one connection, one
   /// transaction and the cached commands, so all calls on it share that state.
   /// </summary>
   [ System.Runtime.InteropServices.ComVisible(false) ]
   public class RemoteDaemonManager : IBM.Data.Tools.Debugger.Task, IDaemonManager, ILookupDaemonHost {
      
      private const string fileName = "RemoteDaemonManager.cs";
      private const long traceDebugger = DebugTrace.TRC_COMPONENT_DEBUGGER;

      /// <summary>
      /// Cached debugger commands, built lazily from m_connection's command builder on first use
      /// and then reused. Each call re-points their Connection and Transaction.
      /// ExecuteCommandAndWait sets a timed-out one to null through its ref parameter, so the next
      /// call rebuilds it.
      /// </summary>
      private VSCommand                                 endSessionManagerCommand;
      private VSCommand                                 lookupSessionManagerCommand;
      private VSCommand                                 pingSessionManagerCommand;
      private VSCommand                                 runSessionManagerCommand;

      /// <summary>
      /// Connection of the starting thread. OpenConnectionAndBeginTransaction creates it, and
      /// CloseConnection clears it only after an actual close. Both execute helpers create their
      /// tasks against it, so it must be set even when a command runs on the worker thread's own
      /// connection.
      /// </summary>
      private VSConnection                              m_connection;
      /// <summary>
      /// Read-uncommitted transaction on m_connection. Pings from both the starting thread and the
      /// worker run in it, and the worker's polling loop stops once RollbackAndClose sets it to
      /// null.
      /// </summary>
      private DbTransaction                             m_transaction;
      /// <summary>
      /// Signalled by the completed and cancelled handlers of a cancellable command task, or by
      /// TaskSet. ExecuteCancellableCommandAndWait resets it before queuing each task, so only one
      /// such wait can be in progress at a time.
      /// </summary>
      private EventWaitHandle                           m_commandCompletedEvent = new EventWaitHandle( false, EventResetMode.ManualReset );
      private DebuggingSettings                         m_settings;
      private TaskServerDataAccess                      m_taskServerDataAccess;

      /// <summary>
      /// Guards m_cancelled, which cancel writes on the caller's thread and the worker thread reads
      /// between pings.
      /// </summary>
      private object                                    m_lock = new Object();
      private bool                                      m_cancelled;
      /// <summary>
      /// Set in run's finally and awaited by start. It is manual-reset and nothing here resets it,
      /// so once set it stays signalled for any later wait on the same instance.
      /// </summary>
      private EventWaitHandle                           m_eventCompletedEvent = new EventWaitHandle( false, EventResetMode.ManualReset );

      /// <summary>
      /// Carries the target host and port plus the two result events to the worker thread as one
      /// object, because ParameterizedThreadStart takes a single argument. The struct is boxed
      /// going in and copied coming out, but both copies refer to the same event objects.
      /// </summary>
      [ System.Runtime.InteropServices.ComVisible(false) ]
      private struct SessionManagerConfig {
         public string                                  host;
         public int                                     port;
         public EventWaitHandle                         sessionManagerStartedEvent;
         public EventWaitHandle                         sessionManagerFailedEvent;

         public SessionManagerConfig(string host, int port, EventWaitHandle startedEvent, EventWaitHandle failedEvent)
         {
            this.host                                   = host;
            this.port                                   = port;
            this.sessionManagerStartedEvent             = startedEvent;
            this.sessionManagerFailedEvent              = failedEvent;
         }
      }

      /// <summary>
      /// Only stores the settings and creates the data-access helper. No connection is opened until
      /// start, a lookup or a ping needs one.
      /// </summary>
      public RemoteDaemonManager(ref DebuggingSettings settings)
         : base(ResourceIDs.StartingSessionManager) {

         // Trace
         DebugTrace dbg = new DebugTrace( ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 4, ResourceIDs.Trace_RemoteDaemonManager_RemoteDaemonManager_contructor );
         dbg.ParamEnter( 0,
                         settings.ToString() );

         this.m_settings        = settings;
         m_taskServerDataAccess = new TaskServerDataAccess();

         // Exit trace and return
         dbg.Exit( 0, 0); return;
      }

      /// <summary>
      /// Hooked by CloseConnection when the connection was busy. Each state change re-runs
      /// CloseConnection, which closes the connection once its state is exactly Open again.
      /// </summary>
      private void DbConnectionInst_StateChange(object sender, StateChangeEventArgs e) {
         CloseConnection();
      }

      /// <summary>
      /// Closes m_connection at once when it is idle, defers the close when it is open but busy,
      /// and does nothing in any other state. ConnectionState is a flag set: Open|Executing has the
      /// value 5, which is not equal to Open (1). Because 5 &amp; 1 is 1, the second branch
      /// subscribes to StateChange instead of closing in the middle of a command.
      /// </summary>
      private void CloseConnection() {
         DebugTrace dbg = new DebugTrace( ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 2, ResourceIDs.Trace_RemoteDaemonManager_CloseConnection );

         if ( m_connection != null && m_connection.DbConnectionInst != null )
         {
            if ( m_connection.DbConnectionInst.State == ConnectionState.Open )
            {
               // Close the connection right away
               dbg.Text( DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_closeConnection );
               m_connection.DbConnectionInst.Close();
               dbg.Text( DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_CloseConnection_Closed );
               // The references are cleared only on an actual close. In the deferred case
               // m_connection stays set until the handler closes it.
               m_connection.DbConnectionInst = null;
               m_connection = null;
            }
            else if ( ( m_connection.DbConnectionInst.State & ConnectionState.Open ) == ConnectionState.Open )
            {
               // Close the connection once its state changes
               dbg.Text( DebugTrace.COMMON_TRACE_POINT_START,
               ResourceIDs.Trace_RemoteDaemonManager_CloseConnection_Closing + m_connection.DbConnectionInst.State.ToString() + ResourceIDs.Trace_RemoteDaemonManager_CloseConnection_Closing2 );
               m_connection.DbConnectionInst.StateChange += DbConnectionInst_StateChange;
            }
         }

         dbg.Exit( 0, 0 );
      }


      /// <summary>
      /// Opens the connection and transaction and queues this object with the task manager. When no
      /// explicit default daemon host is configured, it waits for m_eventCompletedEvent, which run
      /// sets when it finishes. It waits up to 100 ms at a time and calls Application.DoEvents
      /// between waits so the UI keeps processing messages. With an explicit host it returns
      /// without that wait.
      /// </summary>
      void IDaemonManager.start()
      {
         DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 2, ResourceIDs.Trace_RemoteDaemonManager_Start);

         try
         {
            // Open the connection and begin the transaction
            OpenConnectionAndBeginTransaction();

            // Check that the session manager is supported
            CheckSessionManagerSupport();

            // Run the session manager
            try
            {
               // The queued task is this same instance, so run and the cancel overrides below act
               // on this object's status and connection.
               ITaskManager taskManager = DebuggerPackage.s_Instance.GetService<ITaskManager>();
               taskManager.AddTask(this);

               string stringValue = DebuggingSettings.DefaultDaemonHost;

               // Without an explicit daemon host, wait until the task has finished
               if (stringValue == null || stringValue.ToUpper() == ResourceIDs.Settings_DefaultDaemonHost || stringValue.Trim().Length <= 0)
               {
                  while (!m_eventCompletedEvent.WaitOne(100, true))
                  {
                     Application.DoEvents();
                  }
               }
            }
            catch (Exception exc)
            {
               dbg.Text(DebugTrace.COMMON_ERROR_GENERAL, exc.ToString(), 0);
               // A new Exception keeps only the message. The outer catch then traces it, rolls
               // back and closes the connection before passing it on.
               throw new Exception(exc.Message);
            }
         }
         catch (Exception exc)
         {
            dbg.Text(DebugTrace.COMMON_ERROR_GENERAL, exc.ToString(), 0);
            RollbackAndClose();
            throw;
         }
         finally
         {
            // This finally runs after success and also after the outer catch rethrows. A Cancelled
            // status, which the worker thread sets when it sees cancel, replaces any propagating
            // exception with OperationCanceledException. Otherwise the status becomes Completed
            // and OnStarted fires before any rethrown exception reaches the caller.
            if (m_status == TaskStatus.Cancelled)
            {
               throw new OperationCanceledException();
            }
            else 
            {
               m_status = TaskStatus.Completed;
               OnStarted(this, new EventArgs());
            }
            // Exit trace
            dbg.Exit(0, 0);
         }
      }


      /// <summary>
      /// Releases the transaction and connection. Because the worker's polling loop checks
      /// m_transaction, clearing it also makes a running start attempt stop polling and set its
      /// failed event.
      /// </summary>
      void IDaemonManager.stop()
      {
         DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 2, ResourceIDs.Trace_RemoteDaemonManager_Stop);
         RollbackAndClose();
         // Exit trace and return
         dbg.Exit(0, 0); return;
      }

      /// <summary>
      /// Without a connection it reports true. With one, it asks the provider's feature list for
      /// the session-manager feature.
      /// </summary>
      bool IDaemonManager.canStart()
      {
         DebugTrace dbg = new DebugTrace( ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 2, ResourceIDs.Trace_RemoteDaemonManager_RemoteDaemonManager_contructor );
         bool retval = true;

         if ( m_connection != null )
            retval = m_connection.ListOfFeatures.IsFeatureSupported( ProviderFeature.Feature_SessionManager );

         dbg.Exit( 0, retval ? 1 : 0 ); return retval;
      }


      /// <summary>
      /// Reuses an already open m_connection together with its existing m_transaction. Otherwise it
      /// replaces both with a newly created, opened connection and a read-uncommitted transaction.
      /// A failure to open propagates before any transaction exists.
      /// </summary>
      private void OpenConnectionAndBeginTransaction()
      {
         DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_OpenConnectionAndBeginTransaction);

         if (m_connection == null || m_connection.DbConnectionInst == null || m_connection.DbConnectionInst.State != ConnectionState.Open)
         {
            dbg.Text(DebugTrace.COMMON_TRACE_POINT_START,
            ResourceIDs.Trace_RemoteDaemonManager_OpenConnectionAndBeginTransaction_CheckingConnection);
            dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_OpenConnectionAndBeginTransaction_CreatingConnection);
            m_connection = createConnection();
            m_connection.DbConnectionInst.Open();
            m_transaction = m_connection.DbConnectionInst.BeginTransaction(IsolationLevel.ReadUncommitted);
         }

         dbg.Exit(0, 0);
      }

      
      /// <summary>
      /// The worker thread also calls this to get its own separate connection, so both threads
      /// connect with the same string and provider.
      /// </summary>
      private VSConnection createConnection() {
         DebugTrace dbg = new DebugTrace( ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_CreateConnection );

         // Prefer the session manager connection string, fall back to the regular one
         string connectionString = m_settings.getSessionManagerConnectionString();
         // A null or empty session-manager connection string falls back to the regular one.
         if ( connectionString == null || connectionString.Length == 0 )
         {
            connectionString = m_settings.getConnectionString();
         }

         // The helper rewrites connectionString in place through ref, so the factory receives the
         // version with the password filled in.
         DebuggerPackage.ConnectionStringWithPasswordFromConnectionStringWithoutPassword( m_settings.getProviderName(), ref connectionString );

         VSProviderFactory factory = new VSProviderFactory();
         VSConnection retval = factory.CreateConnection( connectionString, m_settings.getProviderName() );

         dbg.Exit( 0, retval == null ? 0 : 1 ); return retval;
      }

      /// <summary>
      /// Rollback failures are traced and swallowed, and m_transaction is cleared regardless, so
      /// CloseConnection still runs after a failed rollback. A DbException from closing is also
      /// swallowed, while any other exception type propagates.
      /// </summary>
      private void RollbackAndClose() {
         DebugTrace dbg = new DebugTrace( ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_RollbackAndClose );

         try
         {
            // Rollback the transaction
            if ( m_transaction != null )
            {
               try
               {
                  dbg.Text( DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_RollbackAndClose_rolling );
                  m_transaction.Rollback();
               }
               catch ( Exception exc )
               {
                  // Note the error but do not propagate the exception
                  dbg.Text( DebugTrace.COMMON_ERROR_GENERAL, exc.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(exc) );
               }
               m_transaction = null;
            }

            // Close the connection
            CloseConnection();
         }
         catch ( DbException exc )
         {
            // Note the error but do not propagate the exception
            dbg.Text( DebugTrace.COMMON_ERROR_GENERAL, exc.ToString(), 0 );
         }

         // Exit trace and return
         dbg.Exit( 0, 0 ); return;
      }


      /// <summary>
      /// Returns true when a session manager already answers at host and port, or when a newly
      /// launched one answers within the worker's polling limits. Returns false when the worker
      /// reports failure. It needs m_transaction from OpenConnectionAndBeginTransaction, because
      /// the first ping runs in it. A non-empty reply that CheckReply accepts means a manager is
      /// already running, so the connection is released and the task completes without launching
      /// anything.
      /// </summary>
      private bool StartSessionManager( string host, int port )
      {
         DebugTrace dbg = new DebugTrace( ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_StartSessionManager );
         bool retval = false;
         string reply = null;

         // Create two additional events: sessionManagerStartedEvent and sessionManagerFailedEvent
         // Start the session manager on the new thread, regardless whether it succeeds or fails,
         // the event will be set.
         // Now in the following wait, if for some reason the daemon fails to start,
         // the sessionManagerFailedEvent will be set and we can exit the wait, and return false.

         EventWaitHandle sessionManagerStartedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
         EventWaitHandle sessionManagerFailedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

         SessionManagerConfig config = new SessionManagerConfig(host, port, sessionManagerStartedEvent, sessionManagerFailedEvent);

         // Check whether a session manager is already running
         try
         {
            // Timeout 3 makes ExecuteCommandAndWait wait 3000 ms. A timeout arrives as
            // CommandExecutionException and just leaves reply null, which is the not-running case
            // below.
            PingSessionManager(m_transaction, host, port, 3, out reply);
         }
         catch (CommandExecutionException)
         {
            dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_StartSessionManager_NotRunning);
         }

         // A null or empty reply skips this block and falls through to the host check and a fresh
         // launch.
         if (reply != null && reply.Length != 0)
         {
            try
            {
               retval = true;
               dbg.ParamEnter(0, reply);
               CheckReply(reply);

               dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, String.Format(ResourceIDs.Trace_RemoteDaemonManager_StartSessionManager_Succeeded, host, port));

               RollbackAndClose();

               m_status = TaskStatus.Completed;
               OnCompleted(this, new EventArgs());
            }
            catch (DebuggerException dex)
            {
               // CheckReply rejecting the reply with a DebuggerException means something answered
               // but not correctly, so a launch is attempted anyway. This path skips the
               // host-mismatch check below.
               dbg.Text(DebugTrace.COMMON_ERROR_GENERAL, dex.ToString(), 0);

               // Start the runner thread and wait for it to finish
               StartSessionManagerThread(config);
               // Timeout -1 blocks without pumping messages until the worker sets one of the
               // events. WaitAny returns the array index: 0 for started, 1 for failed.
               int result = WaitHandle.WaitAny(new WaitHandle[] { sessionManagerStartedEvent, sessionManagerFailedEvent }, -1, false);

               if (result == 0)
               {
                  dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_StartSessionManager_Started);
                  retval = true;
               }
               else
               {
                  dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_StartSessionManager_Failed);
                  retval = false;
               }
            }

            dbg.Exit(0, retval ? 1 : 0);
            return (retval);
         }

         dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_StartSessionManager_Starting);

         // The session manager can only be started on the host the connection points to
         try
         {
            string daemonHost = null;
            string connectionString = m_settings.getConnectionString();

            if (connectionString != null && connectionString.Trim().Length > 0)
            {
               daemonHost = UnifiedDebugLaunch.getDebugDaemonHost(connectionString);
            }

            if (daemonHost != null)
            {
               // When the connection names the local host, the first IPv4 (InterNetwork) address
               // of this machine replaces it. If the machine has no such address, the name stays
               // as it was.
               if (daemonHost.Trim().Equals(ResourceIDs.Settings_LocalHost))
               {
                  // Use the first IPv4 address of the local machine
                  IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
                  for (int i = 0; i < addresses.Length; i++)
                  {
                     if (addresses[i].AddressFamily == AddressFamily.InterNetwork)
                     {
                        daemonHost = addresses[i].ToString();
                        break;
                     }
                  }
               }

               // This is an ordinal string comparison, so a host given as a name does not match
               // the same machine given as an address. A null daemonHost skips the check entirely.
               if (!host.Equals(daemonHost))
               {
                  string errorMessage = CNLS.loadString(ResourceIDs.E_SESSION_MANAGER_HOST_MISMATCH);
                  errorMessage = String.Format(errorMessage, host, port);
                  throw new Exception(errorMessage);
               }
            }
         }
         catch (Exception exc)
         {
            // Every failure in this block, including the mismatch thrown above and any DNS error,
            // is rethrown as a cannot-start-remotely message with the original message appended.
            string errorMessage = CNLS.loadString(ResourceIDs.E_CANNOT_START_SESSION_MANAGER_REMOTELY);
            errorMessage = errorMessage + ResourceIDs.Caret_Return + exc.Message;
            throw new Exception(errorMessage);
         }

         // Unlike the branch above, this wait pumps Windows messages every 100 ms, so the UI stays
         // responsive while the worker launches and polls.
         StartSessionManagerThread(config);

         // Starting from WaitTimeout makes the loop run at least once.
         int handle = WaitHandle.WaitTimeout;

         while (handle==WaitHandle.WaitTimeout)
         {
            Application.DoEvents();
            handle = WaitHandle.WaitAny(new WaitHandle[] { sessionManagerStartedEvent, sessionManagerFailedEvent }, 100,false);
         }

         if (handle == 0)
         {
            dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_StartSessionManager_Started);
            retval = true;
         }
         else if (handle == 1)
         {
            dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_StartSessionManager_Failed);
            retval = false;
         }
         else
         {
            // Any index other than 0 or 1 is traced separately and also counts as failure.
            dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_StartSessionManager_Unexpected);
            retval = false;
         }

         dbg.Exit(0, retval ? 1 : 0);
         return (retval);
      }

      /// <summary>
      /// A background thread does not keep the process alive at exit. config is passed boxed as the
      /// thread's single argument.
      /// </summary>
      private void StartSessionManagerThread( SessionManagerConfig config ) {
         DebugTrace dbg = new DebugTrace( ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_StartSessionManagerThread );

         System.Threading.Thread thread = new System.Threading.Thread( new ParameterizedThreadStart( RunSessionManagerThread ) );
         thread.IsBackground = true;
         thread.Start( config );

         // Exit trace and return
         dbg.Exit( 0, 0 ); return;
      }

      /// <summary>
      /// Worker body. It launches the session manager over its own connection and transaction, then
      /// pings it in the starting thread's m_transaction. Polling ends when the manager answers,
      /// cancel is seen, m_transaction disappears, or too many pings come back empty. The started
      /// event is set only after a ping reply passes CheckReply; every other way out, including any
      /// exception, sets the failed event.
      /// </summary>
      private void RunSessionManagerThread( object configObj ) {
         bool started = false;
         bool cancelled = false;
         string reply = null;

         DebugTrace dbg = new DebugTrace( ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_RunSessionManagerThread );

         // This thread's own transaction and connection, kept apart from m_connection and released
         // in the finally.
         DbTransaction transaction = null;
         DbConnection dbConnection = null;

         SessionManagerConfig config = (SessionManagerConfig) configObj;
         try
         {
            int port = config.port;

            EventWaitHandle sessionManagerStartedEvent   = config.sessionManagerStartedEvent;
            EventWaitHandle sessionManagerFailedEvent   = config.sessionManagerFailedEvent;

            // This is to abort the daemon manager (if not enough time has elapsed)
            int ELAPSED_TIME = 0;

            dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_RunSessionManagerThread_OpeningConnection);
            VSConnection connection = createConnection();
            dbConnection = connection.DbConnectionInst;
            dbConnection.Open();
            transaction = dbConnection.BeginTransaction( IsolationLevel.ReadUncommitted );
            // Timeout 30 is sent to the command as its timeout parameter. RunSessionManager itself
            // waits at most 10 s for the command to finish.
            RunSessionManager(transaction, port, 30, out reply);

            if (reply != null && reply.Trim().Length > 0)
            {
               // A non-empty reply pauses 5000 ms before CheckReply and the first ping. An empty
               // reply goes straight to CheckReply.
               System.Threading.Thread.Sleep(5000);
            }

            dbg.ParamEnter(0, reply);
            // CheckReply sits outside the inner try, so a rejected launch reply reaches the outer
            // catch and sets the failed event without any ping.
            CheckReply(reply);

            try
            {
               while (!started && !cancelled)
               {
                  // Pings go through the starting thread's m_transaction, not this thread's own
                  // transaction.
                  if (m_transaction != null && m_transaction.Connection != null)
                  {
                     // Let's check if the session manager is answering
                     dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_RunSessionManagerThread_Pinging);

                     string pingReply = null;
                     try
                     {
                        // Each ping may wait up to 10 s. A timeout leaves pingReply null and
                        // counts as an empty reply.
                        PingSessionManager(m_transaction, config.host, config.port, 10, out pingReply);
                     }
                     catch (CommandExecutionException)
                     {
                        dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_RunSessionManagerThread_PingFailed);
                     }

                     if (pingReply != null && pingReply.Length != 0)
                     {
                        try
                        {
                           dbg.ParamEnter(0, pingReply);
                           CheckReply(pingReply);

                           // The session manager was started successfully
                           started = true;
                           dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_RunSessionManagerThread_Started);
                        }
                        catch (DebuggerProtocolException dex)
                        {
                           // A reply that CheckReply rejects with a DebuggerProtocolException
                           // neither counts toward the empty-reply limit nor ends the loop. Only
                           // cancel, a good reply or losing m_transaction ends it. Other exception
                           // types from CheckReply leave through the outer catch.
                           dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, dex.ToString());

                           dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_RunSessionManagerThread_Aborting);

                           System.Threading.Thread.Sleep(100);

                           // The flag is copied under m_lock, so the loop condition sees what
                           // cancel wrote.
                           lock (m_lock) { cancelled = m_cancelled; }
                        }
                     }
                     else
                     {
                        // Counts empty or timed-out pings, and the 21st one throws because 21 >
                        // 20. With instant empty replies that is 20 sleeps of 100 ms before the
                        // 21st ping. With every ping hitting its 10 s timeout, it can take over
                        // three and a half minutes.
                        ELAPSED_TIME++;

                        if (ELAPSED_TIME > 20) /*Waited at least 20x100ms=2s*/
                        {
                           string errorMessage = CNLS.loadString(ResourceIDs.E_SESSION_MANAGER_START_TIMEOUT);
                           // Thrown inside the inner try but caught by neither of its handlers, so
                           // it reaches the outer catch and sets the failed event.
                           throw new Exception(errorMessage);
                        }

                        dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_RunSessionManagerThread_Waiting);

                        System.Threading.Thread.Sleep(100);

                        lock (m_lock) 
                        {
                           cancelled = m_cancelled;
                        }
                     }
                  }
                  else
                  {
                     // The start's transaction is gone (stop rolled it back): the session manager is not started
                     break;
                  }
               }

               // Set the event so the client will know
               if (started)
               {
                  sessionManagerStartedEvent.Set();
               }
               else
               {
                  sessionManagerFailedEvent.Set();
               }

               if (cancelled)
               {
                  // This Cancelled status is what start's finally checks when it turns the outcome
                  // into OperationCanceledException.
                  m_status = TaskStatus.Cancelled;
                  OnCancelled(this, new EventArgs());
               }
            }
            catch (CommandExecutionException excc)
            {
               dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_RunSessionManagerThread_Failed);
               dbg.Text(DebugTrace.COMMON_ERROR_GENERAL, excc.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(excc));
               // Both handlers only trace and rethrow. The outer catch then sets the failed event.
               throw;
            }
            catch (DebuggerProtocolException exc)
            {
               dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_RunSessionManagerThread_Failed);
               dbg.Text(DebugTrace.COMMON_ERROR_GENERAL, exc.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(exc));
               throw;
            }


         }
         catch (Exception exc)
         {
            // Set the event so the client will know
            dbg.Text(DebugTrace.COMMON_ERROR_GENERAL,exc.ToString(),0);
            config.sessionManagerFailedEvent.Set();
         }
         finally {
            // Releases only this thread's own transaction and connection. Rollback or close errors
            // are traced and swallowed, so the thread ends without throwing.
            try {
               // Rollback the transaction
               if (transaction != null) {
                  transaction.Rollback();
                  transaction = null;
               }

               // Close the connection
               if (dbConnection != null) {
                  dbg.Text( DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_closeConnection );
                  dbConnection.Close();
                  dbConnection = null;
               }
            } catch (Exception exc) {
               dbg.Text( DebugTrace.COMMON_ERROR_GENERAL, exc.ToString(),System.Runtime.InteropServices.Marshal.GetHRForException(exc) );
            }
         }

         // Exit trace and return
         dbg.Exit( 0, 0 ); return;
      }

      /// <summary>
      /// The command is created on m_connection, which must therefore be set.
      /// </summary>
      private VSCommand createCommand( String commandText, CommandType commandType ) {
         DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_CreateCommand);
         VSCommand retval = m_connection.CreateCommand(commandText, commandType);
         dbg.Exit( 0, 0 ); return retval;
      }

      /// <summary>
      /// Leaves endSessionManagerCommand null when the connection provides no command builder.
      /// </summary>
      private void buildEndSessionManagerCommand() {
          DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_BuildEndSessionManagerCommand);

          DebuggerCommandBuilder bld = m_connection.GetDebuggerCommandBuilder();
          if (bld != null)
          {
             endSessionManagerCommand = bld.GetEndSessionManagerCommand();
          }

          dbg.Exit(0, 0);
      }


      /// <summary>
      /// Unlike the other builders, a missing command builder here throws
      /// TaskExecutionFailedException instead of leaving the field null.
      /// </summary>
      private void buildLookupSessionManagerCommand() {
          DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_BuildLookupSessionManagerCommand);

          DebuggerCommandBuilder bld = m_connection.GetDebuggerCommandBuilder();
          if (bld == null)
          {
             throw (new TaskExecutionFailedException(ResourceIDs.TaskExecutionFailed.FormatString(CNLS.loadString(ResourceIDs.Trace_RemoteDaemonManager_LookupSessionManagerCommand))));
          }

          lookupSessionManagerCommand = bld.GetLookupSessionManagerCommand();

          dbg.Exit(0, 0);
      }

      private void buildPingSessionManagerCommand() {
          DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_BuildPingSessionManagerCommand);

          DebuggerCommandBuilder bld = m_connection.GetDebuggerCommandBuilder();
          if (bld != null)
          {
             pingSessionManagerCommand = bld.GetPingSessionManagerCommand();
          }

          dbg.Exit(0, 0);
      }


      private void buildRunSessionManagerCommand() {
          DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_BuildRunSessionManagerCommand);

          DebuggerCommandBuilder bld = m_connection.GetDebuggerCommandBuilder();
          if (bld != null)
          {
             runSessionManagerCommand = bld.GetRunSessionManagerCommand();
          }

          dbg.Exit(0, 0);
      }


      /// <summary>
      /// Runs command as a cancellable task through the task manager and blocks the calling thread,
      /// pumping Windows messages every 100 ms. The wait ends when the task reports completed or
      /// cancelled, or when TaskSet is called. Any completion code other than Success then throws
      /// TaskExecutionFailedException carrying description.
      /// </summary>
      private void ExecuteCancellableCommandAndWait(string description, ref VSCommand command)
      {
         RuntimeSettingsRoutine settings;
         Task commandTask;
         CancellableCommandTask cancellableCommandTask;

         settings = new RuntimeSettingsRoutine(null, null, command, VSTransactionOption.NoTran);
         // The task is created against m_connection, so this path needs that connection set.
         commandTask = m_taskServerDataAccess.createTaskExecuteProcedure(settings, null, m_connection);
         commandTask.SetTaskTitle(command.DbCommandInst.CommandText);

         cancellableCommandTask = new CancellableCommandTask(description, commandTask);
         // Handlers are added to each new task. Both only set m_commandCompletedEvent.
         cancellableCommandTask.completed += commandTask_completed;
         cancellableCommandTask.cancelled += commandTask_cancelled;

         // Resetting before queuing keeps a signal left over from an earlier command or TaskSet
         // from ending this wait at once.
         m_commandCompletedEvent.Reset();

         ITaskManager taskManager = DebuggerPackage.s_Instance.GetService<ITaskManager>();
         taskManager.AddTask(cancellableCommandTask);

         // Wait for the task to finish
         while (!m_commandCompletedEvent.WaitOne(100, true))
         {
            Application.DoEvents();
         }

         if (cancellableCommandTask.completionCode != TaskCompletionCode.Success)
         {
            // Signal an error
            throw new TaskExecutionFailedException(ResourceIDs.TaskExecutionFailed.FormatString(description));
         }
      }

      private void commandTask_cancelled(object sender, EventArgs e) {
         m_commandCompletedEvent.Set();
      }

      private void commandTask_completed(object sender, EventArgs e) {
         m_commandCompletedEvent.Set();
      }

      /// <summary>
      /// Runs command asynchronously as a task and blocks, without pumping messages, until it
      /// signals completion or timeout seconds pass. timeout is both the command's CommandTimeout
      /// and the wait limit: 3 waits 3000 ms, and 0 waits indefinitely. On a timeout the command is
      /// cancelled, and the caller's reference (the cached field passed by ref) is set to null so
      /// it gets rebuilt. CommandExecutionException is then thrown. A non-Success completion throws
      /// TaskExecutionFailedException with the listener's message.
      /// </summary>
      private void ExecuteCommandAndWait( ref VSCommand command, int timeout )
      {
         DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_ExecuteCommandAndWait);

         RuntimeSettingsRoutine settings;
         Task commandTask;
         EventWaitHandle eventCompleted;
         SignallingTaskListener listener;

         // Execute the command
         command.DbCommandInst.CommandTimeout = timeout;
         settings = new RuntimeSettingsRoutine(null, null, command, VSTransactionOption.NoTran);

         // Check that we have a valid connection
         if( m_connection == null ) {
            // The null check comes after CommandTimeout has already been set on the command.
            dbg.Text( DebugTrace.COMMON_ERROR_GENERAL, ResourceIDs.E_NO_CONNECTION_AVAILABLE, 0 );
            throw ( new NoConnectionAvailableException() );
         }

         commandTask = m_taskServerDataAccess.createTaskExecuteProcedure(settings, null, m_connection);
         commandTask.SetTaskTitle(command.DbCommandInst.CommandText);
         eventCompleted = new EventWaitHandle(false, EventResetMode.ManualReset);
         listener = new SignallingTaskListener(commandTask, eventCompleted);
         commandTask.AddListener(listener);

         dbg.Text( DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_ExecuteCommandAndWait_Executing + commandTask.GetTaskTitle() );
         // RunAsync returns at once, and the listener sets eventCompleted when the task finishes.
         commandTask.RunAsync();

         // Wait for the completion, a timeout of zero waits without limit
         if( !eventCompleted.WaitOne( timeout > 0 ? timeout * 1000 : Timeout.Infinite, false ) ) {
            // The command has been aborted because of a timeout
            command.DbCommandInst.Cancel();
            command = null;

            dbg.Text( DebugTrace.COMMON_ERROR_GENERAL, ResourceIDs.E_DEBUGGER_COMMAND_TIMEOUT, 0 );
            throw ( new CommandExecutionException() );
         }

         // Verify the command was successful
         if( listener.CompletionCode != TaskCompletionCode.Success ) {
            throw (new TaskExecutionFailedException(listener.Message));
         }

         dbg.Exit( 0, 0 );
      }


      /// <summary>
      /// Sends the end command in the given transaction. host goes into the group-name parameter,
      /// port (a string here) goes into the user-name parameter, and the byte result is converted
      /// to text for reply. It waits through the cancellable path, so it pumps messages and can be
      /// released early by TaskSet.
      /// </summary>
      private void EndSessionManager(DbTransaction transaction, string host, string port, out string reply)
      {
         DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_EndSessionManager);

         if (endSessionManagerCommand == null)
         {
            buildEndSessionManagerCommand();
         }

         endSessionManagerCommand.DbCommandInst.Parameters[IBM.Data.Tools.Debugger.Unified.UnifiedDebugger.ESM_COM_GROUPNAME_PARAM].Value = host;
         endSessionManagerCommand.DbCommandInst.Parameters[IBM.Data.Tools.Debugger.Unified.UnifiedDebugger.ESM_COM_USERNAME_PARAM].Value = port;
         endSessionManagerCommand.DbCommandInst.Parameters[IBM.Data.Tools.Debugger.Unified.UnifiedDebugger.ESM_COM_RESULT_PARAM].Value = null;
         endSessionManagerCommand.DbCommandInst.Connection = transaction.Connection;
         endSessionManagerCommand.DbCommandInst.Transaction = transaction;

         // Instead of directly executing the command, use a task to make it cancellable
         // Execute the command
         
         ExecuteCancellableCommandAndWait(ResourceIDs.EndingSessionManager, ref endSessionManagerCommand);

         // The cast requires the result parameter to hold a byte array.
         reply = ByteArrayToString( (byte[]) endSessionManagerCommand.DbCommandInst.Parameters[IBM.Data.Tools.Debugger.Unified.UnifiedDebugger.ESM_COM_RESULT_PARAM].Value );

         // Exit trace and return
         dbg.Exit(0, 0); return;
      }


      /// <summary>
      /// Opens or reuses the connection, runs the lookup, and releases the transaction and
      /// connection in the finally whether the lookup succeeds or throws.
      /// </summary>
      public void LookupSessionManager( out string host, out int port ) {
         DebugTrace dbg = new DebugTrace( ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 2, ResourceIDs.Trace_RemoteDaemonManager_LookupSessionManager, 0 );

         OpenConnectionAndBeginTransaction();

         // Check that the session manager is supported
         CheckSessionManagerSupport();

         try
         {
            LookupSessionManager(m_transaction, out host, out port);
            dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, ResourceIDs.Trace_RemoteDaemonManager_LookupSessionManager_Succeeded + host + ResourceIDs.Trace_RemoteDaemonManager_LookupSessionManager_Port + port.ToString());
         }
         finally
         {
            RollbackAndClose();
         }

         // Exit trace and return
         dbg.Exit( 0, 0 ); return;
      }

      private void CheckSessionManagerSupport() {
      }


      /// <summary>
      /// Both lookup parameters are sent as null and read back after execution as the session
      /// manager's host and port. The defaults assigned first are overwritten once the command
      /// succeeds. The casts require the parameters to come back as a string and an int.
      /// </summary>
      private void LookupSessionManager(DbTransaction transaction, out string host, out int port)
      {
         DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_LookupSessionManager);

         if (lookupSessionManagerCommand == null)
         {
            buildLookupSessionManagerCommand();
         }

         lookupSessionManagerCommand.DbCommandInst.Parameters[IBM.Data.Tools.Debugger.Unified.UnifiedDebugger.SMLU_GROUPNAME_PARAM].Value = null;
         lookupSessionManagerCommand.DbCommandInst.Parameters[IBM.Data.Tools.Debugger.Unified.UnifiedDebugger.SMLU_USERNAME_PARAM].Value = null;
         lookupSessionManagerCommand.DbCommandInst.Connection = transaction.Connection;
         lookupSessionManagerCommand.DbCommandInst.Transaction = transaction;
         host = DebuggingSettings.DefaultDaemonHost;
         port = DebuggingSettings.DefaultDaemonPort;

         // Execute the command
         ExecuteCancellableCommandAndWait(ResourceIDs.LookingUpSessionManager, ref lookupSessionManagerCommand);

         host = (string)lookupSessionManagerCommand.DbCommandInst.Parameters[IBM.Data.Tools.Debugger.Unified.UnifiedDebugger.SMLU_GROUPNAME_PARAM].Value;
         port = (int)lookupSessionManagerCommand.DbCommandInst.Parameters[IBM.Data.Tools.Debugger.Unified.UnifiedDebugger.SMLU_USERNAME_PARAM].Value;
         dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, String.Format(ResourceIDs.Trace_RemoteDaemonManager_LookupSessionManager_Result, host, port.ToString()));

         dbg.Exit(0, 0); return;
      }

      /// <summary>
      /// Sends host and port as the group-name and user-name parameters and turns the byte result
      /// into reply, or "" when there is none. A CommandExecutionException (timeout) passes through
      /// unchanged, so callers can treat it as not running. Every other failure is rethrown as a
      /// plain Exception whose message names host and port and appends the original message.
      /// </summary>
      private void PingSessionManager(DbTransaction transaction, string host, int port, int timeout, out string reply)
      {
         DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_PingSessionManager);

         try
         {
            object resultValue;

            if (pingSessionManagerCommand == null)
            {
               buildPingSessionManagerCommand();
            }

            // now set the params
            pingSessionManagerCommand.DbCommandInst.Parameters["groupname"].Value = host;
            pingSessionManagerCommand.DbCommandInst.Parameters["username"].Value = port;
            pingSessionManagerCommand.DbCommandInst.Parameters["result"].Value = null;
            pingSessionManagerCommand.DbCommandInst.Connection = transaction.Connection;
            pingSessionManagerCommand.DbCommandInst.Transaction = transaction;

            dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, string.Format(ResourceIDs.Trace_RemoteDaemonManager_PingSessionManager_Input, host, port));

            // Execute the command
            ExecuteCommandAndWait(ref pingSessionManagerCommand, timeout);
            // Verify the last command was executed successfully and obtain the parameter values
            resultValue = pingSessionManagerCommand.DbCommandInst.Parameters["result"].Value;

            // DBNull.Value.ToString() is empty, so a DBNull result gives "" instead of failing the
            // byte[] cast. A byte array's ToString is its type name, so any array passes this
            // test.
            if (resultValue != null && resultValue.ToString().Trim().Length > 0)
            {
               reply = ByteArrayToString((byte[])resultValue);
            }
            else
            {
               reply = "";
            }

            // Exit trace and return
            dbg.Exit(0, 0);
            return;
         }
         catch (CommandExecutionException)
         {
            // The session manager did not answer in time: the callers go on without it
            throw;
         }
         catch (Exception exc)
         {
            String msg = exc.Message;
            String errorMsg = CNLS.loadString(ResourceIDs.E_PING_SESSION_MANAGER);
            errorMsg = String.Format( errorMsg, host, port );
            String appendErrorMsg = CNLS.loadString(ResourceIDs.E_APPENDED_DESCRIPTION);
            appendErrorMsg = String.Format(appendErrorMsg, ResourceIDs.Daemon_Host);
            errorMsg = errorMsg + ResourceIDs.Caret_Return + appendErrorMsg + ResourceIDs.Colon + msg;
            throw (new Exception(errorMsg));
         }
      }

      /// <summary>
      /// Launches the session manager through the run command: port and timeout become command
      /// parameters, and the byte result becomes reply. The wait on the command is fixed at 10 s
      /// whatever timeout is.
      /// </summary>
      private void RunSessionManager(DbTransaction transaction, int port, int timeout, out string reply)
      {
         DebugTrace dbg = new DebugTrace(ResourceIDs.BeginGroupTraceGeneric, traceDebugger, 3, ResourceIDs.Trace_RemoteDaemonManager_RunSessionManager);

         if (runSessionManagerCommand == null)
         {
            buildRunSessionManagerCommand();
         }

         // now set the params
         runSessionManagerCommand.DbCommandInst.Parameters["port"].Value = port;
         runSessionManagerCommand.DbCommandInst.Parameters["timeout"].Value = timeout;
         runSessionManagerCommand.DbCommandInst.Parameters["result"].Value = null;
         runSessionManagerCommand.DbCommandInst.Connection = transaction.Connection;
         runSessionManagerCommand.DbCommandInst.Transaction = transaction;

         dbg.Text(DebugTrace.COMMON_TRACE_POINT_START, String.Format(ResourceIDs.Trace_RemoteDaemonManager_PingSessionManager_Input, port));

         // Execute the command
         ExecuteCommandAndWait(ref runSessionManagerCommand, 10);
         reply = ByteArrayToString( (byte[]) runSessionManagerCommand.DbCommandInst.Parameters["result"].Value );

         dbg.Exit(0, 0);
      }

      private static string ByteArrayToString(byte[] byteArray)
      {
         return ( UnifiedDebugger.ByteArrayToString(byteArray) );
      }

      private byte[] StringToByteArray(string request)
      {
         return (UnifiedDebugger.StringToByteArray(request));
      }

      /// <summary>
      /// The callers catch DebuggerException or DebuggerProtocolException around this to tell a
      /// rejected reply from a good one.
      /// </summary>
      private void CheckReply(string reply)
      {
         UnifiedDebugger.CheckReply( reply );
      }

      
      /// <summary>
      /// Narrows the int port to ushort. In the default unchecked context 65535 stays 65535, while
      /// 70000 would wrap to 4464 (70000 - 65536).
      /// </summary>
      public void LookupDaemonHost( out string host, out ushort port ) {
         int intPort = 0;
         LookupSessionManager( out host, out intPort );
         port = (ushort) intPort;
      }

      /// <summary>
      /// Releases a pending ExecuteCancellableCommandAndWait from outside. Its completion-code
      /// check then decides whether it throws.
      /// </summary>
      public void TaskSet() {
          m_commandCompletedEvent.Set();
      }

      /// <summary>
      /// Timeout 0 makes the ping wait indefinitely. The connection and transaction are left open
      /// afterwards.
      /// </summary>
      public void PingSessionManager( string host, ushort port, out string reply ) {
         OpenConnectionAndBeginTransaction();

         // Check that the session manager is supported
         CheckSessionManagerSupport();

         PingSessionManager( m_transaction, host, port, 0, out reply );
      }

      /// <summary>
      /// Cancellation is offered only while the task status is Running.
      /// </summary>
      public override bool canCancel() {
         return (m_status == TaskStatus.Running);
      }

      /// <summary>
      /// Only raises the flag, and returns true whatever the state. The worker thread notices the
      /// flag after its 100 ms sleep between pings, so cancellation is not immediate.
      /// </summary>
      public override bool cancel() {
         lock (m_lock)
         {
            m_cancelled = true;
         }

         return (true);
      }



      /// <summary>
      /// Task body. It reads the daemon host and port from the settings and turns a false result
      /// from StartSessionManager into an exception with a formatted error message. The finally
      /// sets m_eventCompletedEvent whether this succeeds or throws, which ends the wait loop in
      /// start.
      /// </summary>
      protected override void run()
      {
         string host = m_settings.getDebuggerDaemonHost();
         int port = m_settings.getDebuggerDaemonPort();

         try
         {
            // Start the session manager
            if ( !StartSessionManager(host, port) )
            {
               string errorMessage;
               errorMessage = CNLS.loadString(ResourceIDs.E_CANNOT_START_SESSION_MANAGER);

               errorMessage = String.Format(errorMessage, host, port);

               errorMessage = CNLS.loadString(ResourceIDs.Title_Errors) + ResourceIDs.Caret_Return + errorMessage;

               throw new Exception( errorMessage );
            }
         }
         finally
         {
            // Set the event so that the waiter knows
            m_eventCompletedEvent.Set();
         }
      }

      /// <summary>
      /// A DB2 parameter gets the provider-specific Blob type, and any other provider gets the
      /// generic DbType.Binary.
      /// </summary>
      private static void SetTypeToBlob(VSParameter parameter)
      {
      // The debugInfo need to be set accordingly to show a binary BLOB
      if (parameter.DbParameterInst is IBM.Data.DB2.DB2Parameter)
      {
          ((IBM.Data.DB2.DB2Parameter)parameter.DbParameterInst).DB2Type = IBM.Data.DB2.DB2Type.Blob;
      }
      else
      {
          parameter.DbParameterInst.DbType = DbType.Binary;
      }
      }

   }

}
