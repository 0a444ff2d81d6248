/*
 * Routes commands to a debugging daemon on a dedicated internal thread and passes the daemon's
 * reports back to a controller. The constructor builds every collaborator from a settings string
 * and creates, without starting, a thread that runs run; start() launches it. Each loop() pass
 * sends all queued command payloads, then delivers every waiting report, then reports whether a
 * stop was requested through shutdown() or a named stop event. The mShuttingDown and mTerminated
 * flags are shared between caller threads and the internal thread under lock(this). abort() hands
 * the teardown to a separate thread that waits up to three seconds for the internal thread and
 * then kills any active session.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using IBM.Data.Tools.Debugger;     // DebugOutput, ExceptionHandlers
using IBM.Data.Tools.db2vcxml;     // DebuggingSettings
using IBM.Data.Tools.db2vutlx;     // Trace

namespace IBM.Data.Tools.db2psmd
{
    //************************************************
    /// <summary>
    /// Wrapper class for routing commands to and from the DB2PSMD.
    ///
    /// @remark A RouterThread instance has two distinct threads: an external thread implicit
    ///         in the creating instance, and an internal thread that it uses to communicate
    ///         with DB2PSMD.
    /// </summary>
    //************************************************
    [ComVisible(false)]
    public partial class
           RouterThread
     {
        #region struct FileMarks

        /// <summary>
        /// Numeric marks passed with each trace call so that a trace record can be tied to one
        /// point in this class; the values are only labels and carry no meaning beyond telling
        /// trace points apart.
        /// </summary>
        [ComVisible(false)]
        private struct FileMarks
        {
            //
            // File part marks: (File: RouterThread.cs)
            //
            public const int RouterThreadCtorEnter    = 1;
            public const int RouterThreadCtorExit     = 2;
            public const int InitEnter                = 3;
            public const int InitThreadAssert         = 4;
            public const int InitExit                 = 5;
            public const int StartEnter               = 6;
            public const int StartExit                = 7;
            public const int InitSessionEnter         = 8;
            public const int InitSessionExit          = 9;
            public const int LoopEnter                = 10;
            public const int LoopLockingThis0         = 11;
            public const int LoopLockedThis0          = 12;
            public const int LoopUnlockedThis0        = 13;
            public const int LoopLockingCommandQueue0 = 14;
            public const int LoopLockedCommandQueue0  = 15;
            public const int LoopUnlockedCommandQueue0 = 16;
            public const int LoopLockingThis1         = 17;
            public const int LoopLockedThis1          = 18;
            public const int LoopUnlockedThis1        = 19;
            public const int LoopExit                 = 20;
            public const int RunEnter                 = 21;
            public const int KillSessionLockingCommandManager0 = 22;
            public const int KillSessionLockedCommandManager0  = 23;
            public const int KillSessionUnlockedCommandManager0 = 24;
            public const int RunExit                  = 25;
            public const int SendCommandEnter         = 26;
            public const int SendCommandExit          = 27;
            public const int HandleReportsEnter       = 28;
            public const int HandleReportsException0  = 29;
            public const int HandleReportsExit        = 30;
            public const int GetCmdComposerEnter      = 31;
            public const int GetCmdComposerExit       = 32;
            public const int GetSessionIsActiveEnter  = 33;
            public const int GetSessionIsActiveExit   = 34;
            public const int SuspendEnter             = 35;
            public const int SuspendExit              = 36;
            public const int ResumeEnter              = 37;
            public const int ResumeExit               = 38;
            public const int ShutdownEnter            = 39;
            public const int ShutdownLockingThis      = 40;
            public const int ShutdownLockedThis       = 41;
            public const int ShutdownUnlockedThis     = 42;
            public const int ShutdownExit             = 43;
            public const int JoinEnter                = 44;
            public const int JoinExit                 = 45;
            public const int InitSessionNoActiveSession = 46;
            public const int HandleReportsException1  = 47;
            public const int RunException0            = 48;
            public const int RunException1            = 49;
            public const int RunException2            = 50;
            public const int RunException3            = 51;
            public const int AbortEnter               = 52;
            public const int AbortExit                = 53;
            public const int InitNoDebugOutput        = 54;
            public const int RunException4            = 55;
            public const int RunException5            = 56;
            public const int RunException6            = 57;
            public const int KillSessionException0    = 58;
            public const int KillSessionException1    = 59;
            public const int GetSessionIdEnter        = 60;
            public const int GetSessionIdLocking      = 61;
            public const int GetSessionIdLocked       = 61;
            public const int GetSessionIdUnlocked     = 62;
            public const int GetSessionIdExit         = 63;
            public const int RunThreadAbort           = 64;
            public const int MonitorEnter             = 65;
            public const int MonitorMessage0          = 66;
            public const int MonitorExit              = 67;
            public const int InitSessionMessage0      = 68;
            public const int MonitorMessage1          = 69;
            public const int MonitorMessage2          = 70;
            public const int KillSessionEnter         = 71;
            public const int KillSessionExit          = 72;
            public const int InitSessionMessage1      = 73;
            public const int RouterThreadCtorText0    = 74;
            public const int ShutdownText0            = 75;
            public const int ShutdownText1            = 76;
            public const int LoopText0                = 77;
            public const int AbortText0               = 78;
            public const int AbortText1               = 79;
            public const int ShutdownText2            = 80;
            public const int ShutdownText3            = 81;
        }

        #endregion struct FileMarks


        //-------------------------------------------------------------------
        // Trace class instances for tracing: RouterThread.cs
        //-------------------------------------------------------------------
        private const Trace.TraceArea     traceDebugger = Trace.TraceArea.Debugger;
        /// <summary>
        /// Passed to every Trace.Entry call so that trace records name this source.
        /// </summary>
        private const string              fileName      = "RouterThread.cs";

        private       int                 mSleepTime    = 100;
        private       Thread              thread;                // The internal thread
        private       ReportHandler       reportHandler;         // A Report gathering thread
        private       DebuggingSettings   mDebuggingSettings;
        private       CommandComposer     mCommandComposer;      // A thread blocking Dequeue() API on CommandQueue
        private       CommandManager      commandManager;        // The smart-pipe to DB2PSMD.
        private       IDebugOutput        mDebugOutput;
        /// <summary>
        /// Stays at -1 unless the settings string carries a session id.
        /// </summary>
        private       int                 mSessionId = (-1);
        private       IDaemonManager      mDaemonManager;
        /// <summary>
        /// Set once by the first shutdown() call so that later calls only trace; read and written
        /// under lock(this).
        /// </summary>
        private bool mShuttingDown;
        /// <summary>
        /// Set by shutdown() under lock(this) and polled by loop() under the same lock, which is
        /// how a caller thread asks the internal thread to stop.
        /// </summary>
        private bool mTerminated;
        //
        // Stop self-thread event when shutdown via API call
        //
        private EventWaitHandle mStopEvent;
        //
        // Stop self-thread event when start-event detected
        //
        private EventWaitHandle mStartEvent;
        //
        // Thread routine return event when thread successfully returned from its thread routine (run)
        //
        private EventWaitHandle mThreadEndEvent;

        /// <summary>
        /// One Trace object per method, created in the static constructor before any instance
        /// exists.
        /// </summary>
        private static Trace
            RouterThreadCtorTrace,
            InitTrace,
            StartTrace,
            InitSessionTrace,
            LoopTrace,
            RunTrace,
            KillSessionTrace,
            SendCommandTrace,
            HandleReportsTrace,
            GetCmdComposerTrace,
            GetSessionIsActiveTrace,
            SuspendTrace,
            MonitorTrace,
            AbortTrace,
            JoinTrace,
            ShutdownTrace,
            ResumeTrace
            ;

        // The whole constructors
        public RouterThread(IController controller, string debuggingSettings, string templateFile)
        {
            // FileMark.RouterThreadCtorEnter
            RouterThreadCtorTrace.Entry("RouterThread", traceDebugger, 4, fileName, FileMarks.RouterThreadCtorEnter);

            // The composer receives this before _init has set any field, so at that moment every
            // instance field still holds its default value.
            _init(new CommandComposer(this, templateFile), debuggingSettings, controller);

            // FileMark.RouterThreadCtorExit
            RouterThreadCtorTrace.Exit(FileMarks.RouterThreadCtorExit, 0);
        }

        // Initializer called by constructors
        private void _init(CommandComposer commandComposer, string debuggingSettings, IController controller)
        {
            // FileMark.InitEnter
            InitTrace.Entry("_init", traceDebugger, 4, fileName, FileMarks.InitEnter);

            // FileMark.InitThreadAssert
            InitTrace.Assert(thread == null, FileMarks.InitThreadAssert, "Expecting no thread object to be present at creation time.");
            // Parsed first because the event names, the CommandManager and the daemon manager
            // below are all built from these settings.
            mDebuggingSettings = new DebuggingSettings(debuggingSettings);
            if (mDebuggingSettings.hasSessionID())
            {
                mSessionId = mDebuggingSettings.getSessionID();
                InitTrace.Text(0, string.Format("SessionId: {0}", mSessionId));
            }

            // Each named event is optional and stays null when the settings give no name; loop()
            // checks mStopEvent for null before polling it.
            if (mDebuggingSettings.hasStopEventName())
            {
                mStopEvent = new EventWaitHandle(false, EventResetMode.ManualReset, mDebuggingSettings.getStopEventName());
                // Opening an existing named event ignores the initial-state argument, so Reset
                // makes sure a stop signal left over from earlier is not seen as a new request.
                mStopEvent.Reset();
            }
            if (mDebuggingSettings.hasStartEventName())
            {
                mStartEvent = new EventWaitHandle(false, EventResetMode.ManualReset, mDebuggingSettings.getStartEventName());
                mStartEvent.Reset();
            }
            if (mDebuggingSettings.hasThreadEndEventName())
            {
                mThreadEndEvent = new EventWaitHandle(false, EventResetMode.ManualReset, mDebuggingSettings.getThreadEndEventName());
                mThreadEndEvent.Reset();
            }
            // The controller is registered for debug output only when it implements IDebugOutput;
            // otherwise mDebugOutput stays null.
            if (controller is IDebugOutput)
            {
                mDebugOutput = (IDebugOutput) controller;
                DebugOutput.AddDebugOutput(mDebugOutput);
            }

            // Reports read from the daemon are handed to this handler, which passes them on to the
            // same controller.
            reportHandler = new ReportHandler(controller);
            mCommandComposer = commandComposer;
            commandManager = new CommandManager(mDebuggingSettings);
            mDaemonManager = DaemonManagerFactory.CreateDaemonManager(mDebuggingSettings);

            // The thread is created here but not started; start() must be called exactly once,
            // because Thread.Start on a thread that has already been started throws
            // ThreadStateException.
            thread = new Thread(this.run);
            // Naming the thread after the runtime type makes it recognisable in a debugger's
            // thread list.
            thread.Name = this.GetType().Name ;

            // FileMark.InitExit
            InitTrace.Exit(FileMarks.InitExit, 0);
        }

        // Start the internal thread
        public void start()
        {
            // FileMark.StartEnter
            StartTrace.Entry("start", traceDebugger, 4, fileName, FileMarks.StartEnter);

            // Launches run on the internal thread and returns at once without waiting for the
            // session to come up.
            thread.Start();

            // FileMark.StartExit
            StartTrace.Exit(FileMarks.StartExit, 0);
        }

        // Called by run() to initialize the PD session unless a session is already active.
        public void initSession()
        {
            // FileMark.InitSessionEnter
            InitSessionTrace.Entry("initSession", traceDebugger, 4, fileName, FileMarks.InitSessionEnter);

            // An already active session is only recorded in the trace; the daemon is not started a
            // second time.
            if (commandManager.ActiveSession)
            {
                // FileMark.InitSessionNoActiveSession
                InitSessionTrace.Exception(FileMarks.InitSessionNoActiveSession, "", 0);
            }
            else
            {
             try
             {
                // Order matters: the daemon is started before the command manager opens its
                // session, and the report handler is initialised last; if any step throws, the
                // later ones are skipped.
                mDaemonManager.start();
                commandManager.initSession();
                reportHandler.initSession();
            }
          catch (Exception e)
            {
                // FileMark.InitSessionMessage0
                InitSessionTrace.Text(FileMarks.InitSessionMessage0, e.ToString());
                // The failure is traced and then rethrown, so whoever called initSession still
                // sees it.
                throw e; // ... and re-throw the exception
            }
            }

            // FileMark.InitSessionExit
            InitSessionTrace.Exit(FileMarks.InitSessionExit, 0);
        }

        // Called by run() to define the iteration in order to serialize the communication with DB2PSMD.
        public bool loop()
        {
            // FileMark.LoopEnter
            LoopTrace.Entry("loop", traceDebugger, 8, fileName, FileMarks.LoopEnter);

            // The return value is true only when a stop has been requested; false tells the caller
            // to run another pass.
            bool isStopRequested = false, hasMoreCommands = true;
            Payload data = null;
            // Drains the composer completely: each non-null payload is sent at once, and the first
            // null returned by dequeue ends the drain.
            while (hasMoreCommands)
            {
                data = mCommandComposer.dequeue();
                if (data != null)
                {
                    sendCommand(data);
                }
                else
                {
                    hasMoreCommands = false;
                }
            }

            // Reports are collected only after all pending commands have gone out, so replies to
            // this pass's commands can be picked up in the same pass.
            handleReports();

            // mTerminated is written by shutdown() on another thread, so it is read under the same
            // lock.
            lock(this)
            {
                isStopRequested = mTerminated;
            }
            // A stop already requested through shutdown() skips the event check entirely.
            if (isStopRequested)
            {
                // FileMark.LoopText0
                LoopTrace.Text(FileMarks.LoopText0, "");
            }
            else if (mStopEvent != null)
            {
                // A timeout of zero polls the named event without blocking, so an unsignalled
                // event costs the loop no waiting time.
                isStopRequested = mStopEvent.WaitOne(0, false);
                if (isStopRequested)
                {
                    LoopTrace.Text(0, "");
                }
            }

            bool returnValue    = isStopRequested;
            // FileMark.LoopExit
            LoopTrace.Exit(FileMarks.LoopExit, returnValue ? 1 : 0);
            return returnValue;
        }

        // Called when closing a DB2PSMD session
        private void killSession()
        {
            // FileMark.KillSessionLockingCommandManager0
            KillSessionTrace.Text(FileMarks.KillSessionLockingCommandManager0, "");
            // Locking commandManager keeps two threads from checking ActiveSession and killing the
            // session at the same time.
            lock (commandManager)
            {
                // FileMark.KillSessionLockedCommandManager0
                KillSessionTrace.Text(FileMarks.KillSessionLockedCommandManager0, "");
                try
                {
                    // Only an active session is killed, so calling this when no session is open
                    // does nothing besides tracing.
                    if (commandManager.ActiveSession)
                    {
                        commandManager.killSession();
                    }
                }
                catch (DB2.DB2Exception e)
                {
                    // FileMark.KillSessionException0
                    ExceptionHandlers.HandleDB2Exception(KillSessionTrace, e, FileMarks.KillSessionException0);
                }
                catch (Exception e)
                {
                    // FileMark.KillSessionException1
                    ExceptionHandlers.HandleException(KillSessionTrace, e, FileMarks.KillSessionException1);
                }
            }

            // FileMark.KillSessionUnlockedCommandManager0
            KillSessionTrace.Text(FileMarks.KillSessionUnlockedCommandManager0, "");
            KillSessionTrace.Exit(0, 0);
        }

        // Called by loop() to send a plan payload to DB2PSMD
        private void sendCommand(Payload commandData)
        {
            // FileMark.SendCommandEnter
            SendCommandTrace.Entry("sendCommand", traceDebugger, 4, fileName, FileMarks.SendCommandEnter);

            // Payloads reach the command manager in the order loop() dequeued them, because only
            // the internal thread calls this.
            commandManager.send(commandData);

            // FileMark.SendCommandExit
            SendCommandTrace.Exit(FileMarks.SendCommandExit, 0);
        }

        // Called by loop() to dequeue reports from an active PD session
        private void handleReports()
        {
            // FileMark.HandleReportsEnter
            HandleReportsTrace.Entry("handleReports", traceDebugger, 8, fileName, FileMarks.HandleReportsEnter);

            // Ends either when getReport returns null or when the command manager says no report
            // follows the current one.
            bool hasMoreReports = true;
            while (hasMoreReports)
            {
                Payload data = commandManager.getReport();
                if (data == null)
                {
                    hasMoreReports = false;
                }
                else
                {
                    // The flag is read before the report is delivered, yet the report is still
                    // delivered: with two waiting reports where the second clears the flag, both
                    // reach the handler and no third getReport call is made.
                    hasMoreReports = commandManager.hasMoreReports;
                    // Each report is handed on as its XML text together with its binary data.
                    reportHandler.invoke(data.xmlString, data.binData);
                }
            }

            // FileMark.HandleReportsExit
            HandleReportsTrace.Exit(FileMarks.HandleReportsExit, 0);
        }

        // Called by the loop() to obtain the command Q to queue command messages.
        public CommandComposer CmdComposer
        {
            // Returns the composer given to _init; the exit trace records 1 when it is present and
            // 0 when it is null.
            get
            {
                // FileMark.GetCmdComposerEnter
                GetCmdComposerTrace.Entry("CmdComposer", traceDebugger, 4, fileName, FileMarks.GetCmdComposerEnter);

                // FileMark.GetCmdComposerExit
                GetCmdComposerTrace.Exit(FileMarks.GetCmdComposerExit, (mCommandComposer != null) ? 1 : 0);
                return mCommandComposer;
            }
        }

        // Requests the internal thread to terminate; repeated calls only trace.
        public void shutdown()
        {
            // FileMark.ShutdownEnter
            ShutdownTrace.Entry("shutdown", traceDebugger, 4, fileName, FileMarks.ShutdownEnter);

            bool alreadyShuttingDown = false;
            // Checking and setting the flag inside one lock means that when two threads call
            // shutdown() at once, only one of them goes on to set mTerminated.
            lock (this)
            {
                alreadyShuttingDown = mShuttingDown;
                if (!alreadyShuttingDown)
                {
                    mShuttingDown = true;
                }
            }

            // A repeated call changes no state and only leaves a trace record.
            if (alreadyShuttingDown)
            {
                ShutdownTrace.Text(FileMarks.ShutdownText3, "");
            }
            else
            {
                ShutdownTrace.Text(FileMarks.ShutdownText0, "");
                ShutdownTrace.Text(FileMarks.ShutdownText1, "");
                // Setting mTerminated under lock(this) pairs with the locked read in loop(); the
                // internal thread sees the request at the end of its current pass, not at once.
                lock (this)
                {
                    mTerminated = true;
                }
                ShutdownTrace.Text(FileMarks.ShutdownText2, "");
            }

            // FileMark.ShutdownExit
            ShutdownTrace.Exit(FileMarks.ShutdownExit, 0);
        }

        /// <summary>
        /// The waitTime parameter specifies the number of milliseconds to wait for the thread to terminate.
        /// </summary>
        private bool join(int waitTime)
        {
             // FileMark.JoinEnter
            JoinTrace.Entry("join", traceDebugger, 4, fileName, FileMarks.JoinEnter);

            // A missing or already finished thread counts as terminated, so the result is true in
            // those cases.
            bool result = true;
            if (thread != null)
            {
                if (thread.IsAlive)
                {
                    // Thread.Join returns false when waitTime runs out before the thread ends, for
                    // example after 3000 ms with the thread still busy.
                    result = thread.Join(waitTime);
                }
            }

            // FileMark.JoinExit
            JoinTrace.Exit(FileMarks.JoinExit, result ? 1 : 0);
            return result;
        }

        // Called to cancel a RouterThread instance that has some indefinite internal state
        public void abort()
        {
            // FileMark.AbortEnter
            AbortTrace.Entry("abort", traceDebugger, 2, fileName, FileMarks.AbortEnter);

            // The teardown runs on a new thread so that the caller is not held up by the
            // up-to-three-second wait in monitor().
            new Thread(this.monitor).Start();

            // FileMark.AbortExit
            AbortTrace.Exit(FileMarks.AbortExit, 0);
        }

        // Called by abort() to wait for the internal thread to terminate and then kill the DB2PSMD session
        public void monitor()
        {
            // FileMark.MonitorEnter
 MonitorTrace.Entry("monitor", traceDebugger, 3, fileName, FileMarks.MonitorEnter);

            Thread loopThread = null;
            // Waits at most 3000 ms; the result is not checked, because the session is killed
            // either way.
            join(3000);
            // The thread reference is read under lock(this), like the other fields the internal
            // thread and callers share.
            lock (this)
            {
                loopThread = thread;
            }

            // These branches only trace whether the internal thread has ended; none of them
            // changes what happens next.
            if (loopThread != null)
            {
                if (loopThread.IsAlive)
                {
                    // FileMark.MonitorMessage0
                    MonitorTrace.Text(FileMarks.MonitorMessage0, "Waiting for thread to terminate");
                }
                else
                {
                    // FileMark.MonitorMessage1
                    MonitorTrace.Text(FileMarks.MonitorMessage1, "");
                }
            }
            else
            {
                // FileMark.MonitorMessage2
                MonitorTrace.Text(FileMarks.MonitorMessage2, "Thread already gone");
            }

            // The session is killed even if the internal thread is still running after the wait.
            killSession();

            // FileMark.MonitorExit
            MonitorTrace.Exit(FileMarks.MonitorExit, 0);
        }

        //****************************
        //
        // Static class constructor
        //
        //***************************
        static RouterThread()
        {

            // Every Trace field is filled here, before the first instance is built, so the
            // constructor's own entry trace has an object to call.
            RouterThreadCtorTrace = new Trace();
            InitTrace = new Trace();
            StartTrace = new Trace();
            InitSessionTrace = new Trace();
            LoopTrace = new Trace();
            RunTrace = new Trace();
            KillSessionTrace = new Trace();
            SendCommandTrace = new Trace();
            HandleReportsTrace = new Trace();
            GetCmdComposerTrace = new Trace();
            GetSessionIsActiveTrace = new Trace();
            SuspendTrace = new Trace();
            MonitorTrace = new Trace();
            AbortTrace = new Trace();
            JoinTrace = new Trace();
            ShutdownTrace = new Trace();
            ResumeTrace = new Trace();
        }        

    }

}
