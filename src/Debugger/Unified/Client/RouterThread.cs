using System;
using System.Threading;
using System.Runtime.InteropServices;

using IBM.Data.Tools;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.db2vc2cs;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.Debugger.Unified.Report;
using IBM.Data.ToolsUI;
using IBM.Data.DB2;

/*=============================================================================
  THREAD STARTS: Session (Database Connection) STARTS
  THREAD STARTS: Session is INITIALIZED
 
  THREAD LOOPS:  Session Reports are SENT
  THREAD LOOPS:  Session Commands are RETRIEVED and EXECUTED

  THREAD ENDS  : Session END is REQUESTED
  THREAD ENDS  : Session Report is returned that SESSION has ENDED
  THREAD ENDS  : Session (Database Connection) ENDS
 
==============================================================================*/

namespace IBM.Data.Tools.Debugger.Unified.Client
{
	[ComVisible(false)]
	public class RouterThread : System.IDisposable
	{
		private const db2vutlx.MethodTrace.Area traceDebugger = db2vutlx.MethodTrace.Area.Debugger;
		
		private const string fileName  = @"RouterThreadUD.cs" ;

		[ComVisible(false)]
		private enum FileMarks : int
		{
			RouterThreadCtorEnter = 1,
			RouterThreadCtorExit,
			InitEnter,
			InitThreadAssert,
			InitExit,
			StartEnter,
			StartExit,
			InitSessionEnter,
			InitSessionExit,
			LoopEnter,
			LoopLockingThis0,
			LoopLockedThis0,
			LoopUnlockedThis0,
			LoopLockingCommandQueue0,
			LoopLockedCommandQueue0,
			LoopUnlockedCommandQueue0,
			LoopLockingThis1,
			LoopLockedThis1,
			LoopUnlockedThis1,
			LoopExit,
			RunEnter,
			KillSessionLockingCommandManager0,
			KillSessionLockedCommandManager0,
			KillSessionUnlockedCommandManager0,
			RunExit,
			SendCommandEnter,
			SendCommandExit,
			HandleReportsEnter, HandleReportsException0, HandleReportsExit,
			GetCmdComposerEnter, GetCmdComposerExit,
			GetSessionIsActiveEnter, GetSessionIsActiveExit,
			SuspendEnter, SuspendExit,
			ResumeEnter, ResumeExit,
			ShutdownEnter,
			ShutdownLockingThis,
			ShutdownLockedThis,
			ShutdownUnlockedThis,
			ShutdownExit,
			JoinEnter,
			JoinExit,
			InitSessionNoActiveSession,
			HandleReportsException1,
			RunException0,
			RunException1,
			RunException2,
			RunException3,
			AbortEnter,
			AbortExit,
			InitNoDebugOutput,
			RunException4,
			RunException5,
			RunException6,
			KillSessionException0,
			KillSessionException1,
			GetSessionIdEnter,
			GetSessionIdLocking,
			GetSessionIdLocked = GetSessionIdLocking,
			GetSessionIdUnlocked,
			GetSessionIdExit,
			RunThreadAbort,
			MonitorEnter,
			MonitorMessage0, MonitorExit,
			InitSessionMessage0,
			MonitorMessage1, MonitorMessage2,
			KillSessionEnter, KillSessionExit,
			InitSessionMessage1,
			RouterThreadCtorText0,
			ShutdownText0, ShutdownText1,
			LoopText0,
			AbortText0, AbortText1,
			ShutdownText2, ShutdownText3
		}
		
		private static     db2vutlx.MethodTrace RouterThreadCtorTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace InitTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace StartTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace InitSessionTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace LoopTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace RunTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace KillSessionTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace SendCommandTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace HandleReportsTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace GetCmdComposerTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace GetSessionIsActiveTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace SuspendTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace MonitorTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace AbortTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace JoinTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace ShutdownTrace = new db2vutlx.MethodTrace();
		private static     db2vutlx.MethodTrace ResumeTrace = new db2vutlx.MethodTrace();

		private Thread thread;
		private ReportHandler reportHandler;
	
		private int mSleepTime = 100;

		private string mClientID;
  		private string mConnectionID;
			
		private DebuggingSettings mDebuggingSettings;
		
		private CommandComposer    mCommandComposer;
		private CommandManager    commandManager;
		
		private IDebugOutput mDebugOutput;
		
		private bool mShuttingDown = false;
		private bool mTerminated = false;
	
		private System.Threading.EventWaitHandle mStopEvent;
		private System.Threading.EventWaitHandle mStartEvent;
		private System.Threading.EventWaitHandle mThreadEndEvent;
		
		// added for getting reports
		private object  this_lock = new object();

		public RouterThread( IController controller, DebuggingSettings debuggingSettings )
		{
			RouterThreadCtorTrace.Record( fileName, (db2vutlx.MethodTrace.Area) traceDebugger, 
				4, fileName,
				(int) FileMarks.RouterThreadCtorEnter /* Trace Enter */ );

			Initialize( new CommandComposer(this), debuggingSettings, controller );

			RouterThreadCtorTrace.Record((int) FileMarks.RouterThreadCtorExit, 0 /* Trace Exit */ );
		}

		private void Initialize( CommandComposer commandComposer, 
			DebuggingSettings debuggingSettings, IController controller )
		{
			InitTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 18), (db2vutlx.MethodTrace.Area) traceDebugger, 4, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 18), (int) FileMarks.InitEnter /* Trace Enter */ );

			InitTrace.Record( this.thread == null /* Trace Assert */, (int) FileMarks.InitThreadAssert, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 18) );

			// save the debugging settings
			this.mDebuggingSettings = debuggingSettings;

			// get the ClientID
			if ( mDebuggingSettings.hasClientID() )
			{
				// get the ClientID
				mClientID = mDebuggingSettings.getClientID();
				InitTrace.Text( 0, string.Format( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 18), (object)mClientID ) );
			}

			// get the ConnectionID
			if ( mDebuggingSettings.hasConnectionID() )
			{
				// get the ConnectionID
				mConnectionID = mDebuggingSettings.getConnectionID();
				InitTrace.Text( 0, string.Format( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 18), (object)mConnectionID ) );
			}

			// create stop waitHandle if needed 
			if ( mDebuggingSettings.hasStopEventName() )
			{
				mStopEvent = new EventWaitHandle( 	false, 		// initially not signaled
					EventResetMode.ManualReset, 
					mDebuggingSettings.getStopEventName() );
				
				// unset the flag
				mStopEvent.Reset();
			}

			// create start waitHandle if needed
			if ( mDebuggingSettings.hasStartEventName() )
			{
				mStartEvent = new EventWaitHandle( 	false, 		// initially not signaled
					EventResetMode.ManualReset, 
					mDebuggingSettings.getStartEventName() );
				
				// unset the flag
				mStartEvent.Reset();
			}

			// create threadEnd waitHandle if needed
			if ( mDebuggingSettings.hasThreadEndEventName() )
			{
				// create waitHandle for controller to block on until
				// ready to shutdown
				mThreadEndEvent = new EventWaitHandle( 	false, 		// initially not signaled
					EventResetMode.ManualReset, 
					mDebuggingSettings.getThreadEndEventName() );
				
				// unset the flag
				mThreadEndEvent.Reset();
			}

			// the controller receives the debug output if it can
			if ( controller is IDebugOutput )
			{
				mDebugOutput = (IDebugOutput) controller;
				DebugOutput.AddDebugOutput( mDebugOutput );
			}

			lock( this_lock )
			{
				reportHandler = new  ReportHandler( controller );
			}

			mCommandComposer = commandComposer;
			this.commandManager = new CommandManager(mDebuggingSettings);
			// create processing thread
			thread = new Thread(new ThreadStart(run));

			thread.Name = this.GetType().Name;

			InitTrace.Record( (int) FileMarks.InitExit, 0 /* Trace Exit */ );
		}
		
		public void start()
		{
			StartTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 8), (db2vutlx.MethodTrace.Area) traceDebugger, 
				4, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 8), (int) FileMarks.StartEnter /* Trace Enter */ );

			thread.Start();
			
			StartTrace.Record( (int) FileMarks.StartExit, 0 /* Trace Exit */ );
		}
		
		public void initSession()
		{
			InitSessionTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 10), (db2vutlx.MethodTrace.Area) traceDebugger, 
				4, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 10), (int) FileMarks.InitSessionEnter /* Trace Enter */ );

			// a session that is already active needs no initialization
			if ( commandManager.ActiveSession )
			{	
				InitSessionTrace.Record((int) FileMarks.InitSessionNoActiveSession, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 10), 0 );
			}
			else
			{
				try
				{	
					commandManager.initSession();
					lock( this_lock )
					{
						reportHandler.initSession(); 
					}
				}
				catch( Exception e )
				{
					InitSessionTrace.Text( (int) FileMarks.InitSessionMessage0, e.ToString()); 
					throw e;
				}
			}

			InitSessionTrace.Record( (int) FileMarks.InitSessionExit, 0 /* Trace Exit */ );
		}
		
		//
		// loop()
		//
		// sends every queued command to the command manager, hands any
		// pending reports to the report handler and then checks whether
		// the session should stop
		//
		// Input:
		//   None
		//
		// Output:
		//   return true if the session should stop
		//	 return false if the session should go on
		//
		public bool loop()
		{
			bool isStopRequested = false;
			Request command = null;
			bool haveMoreCommands = true;
	
			LoopTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 2), (db2vutlx.MethodTrace.Area) traceDebugger, 
				8, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 2), (int) FileMarks.LoopEnter /* Trace Enter */ );
	
			// -- Check if there are any commands from client to be executed
			while( haveMoreCommands )
			{
				command = mCommandComposer.dequeue();
			
				if ( command != null )
				{
					sendCommand( command );
				}
				else
				{
					haveMoreCommands = false;
				}
			}

			// -- send back any reports
			handleReports();

			lock( this )
			{
				// once a shutdown has been requested ... stop when no
				// commands are left
				isStopRequested = mCommandComposer.isEmpty() && mTerminated;
			}

			if ( isStopRequested )
			{
				LoopTrace.Text( (int) FileMarks.LoopText0, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 2) );
			}
			else if ( mStopEvent != null )
			{
				// -- check to see if controlling thread has asked us to stop
				isStopRequested = mStopEvent.WaitOne( 0, false );

				if ( isStopRequested )
				{
					LoopTrace.Text( 0, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 2) );
				}
			}
			
			LoopTrace.Record( (int) FileMarks.LoopExit, isStopRequested?1:0 /* Trace Exit */ );
			return isStopRequested;
		}

		//
		// the routerthread execution cycle
		//
		public void run()
		{
			bool isStopRequested = false;
			bool shouldExit      = false;
			
			RunTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14), (db2vutlx.MethodTrace.Area) traceDebugger, 
				4, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14), (int) FileMarks.RunEnter /* Trace Enter */ );

			try
			{
				initSession();

				// tell the controller that the session has started
				if ( mStartEvent != null )
					mStartEvent.Set();
			
				isStopRequested = false;
			
				while( !isStopRequested ) // while user has not requested a stop
				{
					isStopRequested = loop();

					if ( isStopRequested )
					{
						RunTrace.Text( 0, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14) );
					}
					else
					{
						// yield to any waiting threads
						Thread.Sleep( mSleepTime );
					}
				}
			}
			catch ( ThreadAbortException /* exception */ )
			{
				RunTrace.Text( (int) FileMarks.RunThreadAbort, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14) ); 

				Thread.ResetAbort();		// explicitly reset the abort
			}
			catch ( DB2Exception e  )
			{
				DebugOutput.OutputDebugString( ResourceIDs.FatalException + IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14));
					
				for (int i = 0; i < 1; i++)
				{
					RunTrace.Record( (int) FileMarks.RunException4 , i.ToString() + IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14) /* Delimiter */ + e.Errors[i].Message + IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14) /* Delimiter */ + e.Errors[i].NativeError.ToString() + IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14) /* Delimiter */ + e.Errors[i].Source + IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14) /* Delimiter */ + e.Errors[i].SQLState /* Trace Text */, 0 /* Trace Return Code */ );

					DebugOutput.OutputDebugString( e.Errors[i].Message + IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14));
				}

				RunTrace.Record( (int) FileMarks.RunException5, e.StackTrace /* Trace Text */, 0 /* Trace Return Code */ );
			}
			catch (DebuggerProtocolException exc)
			{
				try
				{
					shouldExit = false;

					lock( this )			// check to see if we should exit
					{
						shouldExit = mTerminated;
					}
				
					if ( !shouldExit && mStopEvent != null )
						shouldExit = mStopEvent.WaitOne( 0, false );

					if ( !shouldExit )
					{
						DebugOutput.OutputDebugString( ResourceIDs.FatalException + IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14));
						DebugOutput.OutputDebugString( exc.Message + IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14));

						RunTrace.Record( (int) FileMarks.RunException6, exc.ToString(), 0 /* Trace Return Code */ );
					}
				}
				catch {}

			}
			catch ( Exception exc )
			{
				try
				{
					shouldExit = false;

					lock( this )			// check to see if we should exit
					{
						shouldExit = mTerminated;
					}
				
					if ( !shouldExit && mStopEvent != null )
						shouldExit = mStopEvent.WaitOne( 0, false );

					if ( !shouldExit )
					{
						DebugOutput.OutputDebugString( ResourceIDs.FatalException + IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14));
						DebugOutput.OutputDebugString( exc.Message + IBM.Data.Tools.Debugger.WaitForEventTask.b("", 14));

						RunTrace.Record( (int) FileMarks.RunException6, exc.ToString(), 0 /* Trace Return Code */ );
					}
				}
				catch {}


			}
			finally
			{
				try {
					if ( mStartEvent != null )
						mStartEvent.Set();		// in case init session failed

					lock( this_lock )
					{
						if ( reportHandler != null )
							reportHandler.endSession();
					}
				
					// End the session
					killSession();
				}
				catch ( Exception e )
				{
					RunTrace.Record( 0, e.ToString(), 0 /* Trace Return Code */ );
				}
			}

			// the debugger output is no longer needed
			if ( mDebugOutput != null )
			{
				DebugOutput.RemoveDebugOutput( mDebugOutput );
				mDebugOutput = null;
			}
			
			// signal that the thread has ended
			if ( mThreadEndEvent != null )
				mThreadEndEvent.Set();
			
			RunTrace.Record( (int) FileMarks.RunExit, 0 /* Trace Exit */ );
		}

		private void killSession()
		{
			KillSessionTrace.Text( (int) FileMarks.KillSessionLockingCommandManager0, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 2) /*Trace Locking*/);
			lock(commandManager)
			{		
				KillSessionTrace.Text( (int) FileMarks.KillSessionLockedCommandManager0, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 2) /*Trace Locked*/);
				try
				{
					while (commandManager.ActiveSession)
					{
						commandManager.killSession();
					}
				}
				catch( DB2Exception e )
				{
					ExceptionHandlers.HandleDB2Exception( KillSessionTrace, e, 58 );
				}
				catch (Exception e)
				{
					ExceptionHandlers.HandleException( KillSessionTrace, e, 59 );
				}
			}
			
			KillSessionTrace.Text( (int) FileMarks.KillSessionUnlockedCommandManager0, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 2) /*Trace Unlocked*/);

			KillSessionTrace.Record( 0, 0 /* Trace Exit */);
		}

		//
		// Processes an incoming commandData that has been assigned to this
		// request manager and hands it off to the command manager
		//
		private void sendCommand(Request commandData)
		{
			SendCommandTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 4), (db2vutlx.MethodTrace.Area) traceDebugger, 
				4, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 4), (int) FileMarks.SendCommandEnter /* Trace Enter */ );

			try
			{
				commandManager.send( commandData ); 
			}
			catch (Exception e)
			{
				SendCommandTrace.Record( 0, e.ToString(), Marshal.GetHRForException(e) /* Trace Return Code */ );
				throw e;
			}
			finally
			{
				SendCommandTrace.Record( (int) FileMarks.SendCommandExit, 0 /* Trace Exit */ );
			}
		}
		
		//
		// checks the database and returns a report to the caller
		//
		// call to see if the platform has any debugging report
		//    information to send back to the dbgThread debugger
		//
		// if there is a report to send back ... then pass it to the dbgThread
		// debugger
		//
		private void handleReports()
		{
			Payload  atom  = null;
			bool     ready;

			HandleReportsTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 12), (db2vutlx.MethodTrace.Area) traceDebugger, 
				8, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 12), (int) FileMarks.HandleReportsEnter /* Trace Enter */ );
						
			ready = true;
			
			while (ready)
			{
				atom = commandManager.getReport();

				if (atom != null)	// there is a report
				{
					ready = 
						commandManager.hasMoreReports;

					lock( this_lock )
					{
						if ( reportHandler != null )
							reportHandler.invoke( atom.xmlString, atom.binData, commandManager.getDB2Connection());
					}
				}
				else
				{
					ready = false;
				}
			}

			HandleReportsTrace.Record( (int) FileMarks.HandleReportsExit, 0 /* Trace Exit */ );
		}

		public CommandComposer CmdComposer
		{
			get
			{
				GetCmdComposerTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 2), (db2vutlx.MethodTrace.Area) traceDebugger, 
					4, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 2), (int) FileMarks.GetCmdComposerEnter /* Trace Enter */ );

				GetCmdComposerTrace.Record( (int) FileMarks.GetCmdComposerExit, (mCommandComposer != null)?1:0 /* Trace Exit */ );
				return mCommandComposer;
			}
		}
	
		public void shutdown()
		{
			bool shuttingDown = false;

			ShutdownTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 6), (db2vutlx.MethodTrace.Area) traceDebugger, 
				4, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 6), (int) FileMarks.ShutdownEnter /* Trace Enter */ );

			// atomically set the shutdown flag
			lock( this )
			{
				shuttingDown = mShuttingDown;

				if ( !shuttingDown )
				{
					mShuttingDown = true;
				}
			}

			if ( shuttingDown )
			{
				ShutdownTrace.Text( (int) FileMarks.ShutdownText3, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 6) );
			}
			else
			{
				ShutdownTrace.Text( (int) FileMarks.ShutdownText0, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 6) );
				ShutdownTrace.Text( (int) FileMarks.ShutdownText1, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 6) );

				lock( this )
				{
					// record session end sent to server for a client debugger
					if ( mCommandComposer != null )
					{
						CommandComposer endClientSessionComposer 
							= new CommandComposer(mCommandComposer.commandQueue);
						endClientSessionComposer.startCommandBatch();
						endClientSessionComposer.Terminate(mClientID);
						endClientSessionComposer.endCommandBatch();
					}
					
					// tell the main loop to stop
					mTerminated = true;
				}

				ShutdownTrace.Text( (int) FileMarks.ShutdownText2, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 6) );
			}

			ShutdownTrace.Record((int) FileMarks.ShutdownExit, 0 /* Trace Exit */ );
		}
	
		private bool join(int waitTime)
		{
			bool wait;

			JoinTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 8), (db2vutlx.MethodTrace.Area) traceDebugger, 
				4, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 8), (int) FileMarks.JoinEnter /* Trace Enter */ );

			wait = true;
			
			if (thread != null && thread.IsAlive)
			{
				wait = thread.Join(waitTime);
			}

			JoinTrace.Record((int) FileMarks.JoinExit, wait?1:0 /* Trace Exit */ );
			return wait;
		}
	
		public void abort()
		{
			AbortTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 2), (db2vutlx.MethodTrace.Area) traceDebugger, 
				2, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 2), (int) FileMarks.AbortEnter /* Trace Enter */ );
			
			new Thread(new ThreadStart(monitor)).Start();

			AbortTrace.Record( (int) FileMarks.AbortExit, 0 /* Trace Exit */ );
		}

		public void monitor()
		{
			Thread localThread;
			
			MonitorTrace.Record( IBM.Data.Tools.Debugger.WaitForEventTask.b("", 16), (db2vutlx.MethodTrace.Area) traceDebugger, 
				3, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 16), (int) FileMarks.MonitorEnter /* Trace Enter */ );

			localThread = null;
		
			join(3000);
		
			lock( this )
			{
				// take a copy of the thread object
				localThread = thread;
			}
		
			if (localThread == null)
			{
				MonitorTrace.Text( (int) FileMarks.MonitorMessage2, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 16) ); // thread reference is null
			}
			else if (localThread.IsAlive)
			{
				MonitorTrace.Text( (int) FileMarks.MonitorMessage0, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 16) ); // thread is still alive
			}
			else
			{
				MonitorTrace.Text( (int) FileMarks.MonitorMessage1, IBM.Data.Tools.Debugger.WaitForEventTask.b("", 16) ); // thread has already finished
			};
	 
			// tell the session to stop NOW!!
			killSession();
			
			MonitorTrace.Record( (int) FileMarks.MonitorExit, 0 /* Trace Exit */ );
		}
	
		// --------------------------------------------------------
		// Cleanup resources on this object
		// -- make sure the report_handler cleans itself up
		// --------------------------------------------------------
		void IDisposable.Dispose()
		{
			lock( this_lock )
			{
				while ( reportHandler != null )
				{
					((IDisposable) reportHandler).Dispose();
					reportHandler = null;
				}
			}
		}
	}
}
