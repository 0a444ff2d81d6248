/*
 * Runs a debug session against the DB2 debug proxy through database commands that share one DB2
 * connection and one read-committed transaction. The constructor builds the connection and,
 * through a command builder chosen from the debugging settings, the report and send commands.
 * initSession must come first: it opens the connection, starts the transaction, marks the session
 * active and runs the init command. getReport and send then move Payload objects (XML text plus
 * binary data) under that transaction, keyed by the session id. killSession runs the kill command
 * at most once per active session, then commits and closes everything through close.
 */
using System;
using System.Diagnostics;

using System.Runtime.InteropServices;


using Microsoft.VisualStudio.Shell.Interop;

using Microsoft.VisualStudio.Debugger.Interop;

using IBM.Data.DB2;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Debugger;

namespace IBM.Data.Tools.db2psmd
{
	// This class manages the sending and receiving of Visual Studio .NET debugger related
	// commands from and to the debug agent. It handles all the database communication
	// between the add-in and the debugger proxy and the database level API usage.
	[ComVisible(false)]
	public class CommandManager
	{
		// *********************************************************************
		// Trace

		const db2vutlx.MethodTrace.Area traceDebugger = db2vutlx.MethodTrace.Area.DebugAddin;
		/// <summary>
		/// Passed to every trace, assert and error call so that each entry names this source file.
		/// </summary>
		const String fileName = "CommandManager.cs";

		[ComVisible(false)]
		private struct FileMarks
		{
			public const Int32 CommandManagerCtorEnter						= 1;
			public const Int32 CommandManagerCtorExit						= 2;
			public const Int32 InitEnter									= 3;
			public const Int32 InitExit										= 4;
			public const Int32 InitAssert0									= 5;
			public const Int32 SetSessionIdEnter							= 6;
			public const Int32 SetSessionIdExit								= 7;
			public const Int32 GetHasMoreReportsEnter						= 8;
			public const Int32 GetHasMoreReportsExit						= 9;
			public const Int32 GetActiveSessionEnter						= 10;
			public const Int32 GetActiveSessionLockingThis					= 11;
			public const Int32 GetActiveSessionLockedThis					= 12;
			public const Int32 GetActiveSessionUnlockedThis					= 13;
			public const Int32 GetActiveSessionExit							= 14;
			public const Int32 ConnectEnter									= 15;
			public const Int32 ConnectExit									= 16;
			public const Int32 GetReportEnter								= 17;
			public const Int32 GetReportError0								= 18;
			public const Int32 GetReportLockingThis							= 19;
			public const Int32 GetReportLockedThis							= 20;
			public const Int32 GetReportUnlockedThis						= 21;
			public const Int32 GetReportTimeout								= 23;
			public const Int32 GetReportDefault								= 24;
			public const Int32 GetReportExit								= 25;
			public const Int32 SendEnter									= 26;
			public const Int32 SendLockingThis								= 27;
			public const Int32 SendLockedThis								= 28;
			public const Int32 SendUnlockedThis								= 29;
			public const Int32 SendException0								= 30;
			public const Int32 SendException1								= 31;
			public const Int32 SendError0									= 32;
			public const Int32 SendExit										= 33;
			public const Int32 InitSessionEnter								= 34;
			public const Int32 InitSessionLockingThis						= 35;
			public const Int32 InitSessionLockedThis						= 36;
			public const Int32 InitSessionUnlockedThis						= 37;
			public const Int32 InitSessionError0							= 38;
			public const Int32 InitSessionExit								= 39;
			public const Int32 KillSessionEnter								= 40;
			public const Int32 KillSessionLockingThis						= 41;
			public const Int32 KillSessionLockedThis						= 42;
			public const Int32 KillSessionUnlockedThis						= 43;
			public const Int32 KillSessionError0							= 44;
			public const Int32 KillSessionExit								= 45;
			public const Int32 CloseEnter									= 46;
			public const Int32 CloseExit									= 47;
			public const Int32 KillSessionAssert0							= 48;
			public const Int32 KillSessionInfo								= 49;
			public const Int32 GetReportException0							= 50;
			public const Int32 KillSessionException0							= 52;
			public const Int32 InitSessionException0							= 53;
			public const Int32 ConnectException0							= 54;
			public const Int32 CommandManagerDtorEnter						= 55;
			public const Int32 CommandManagerDtorExit						= 56;
			public const Int32 CommandManagerDtorException0					= 57;
			public const Int32 CommandManagerDtorException1					= 58;
			public const Int32 CommandManagerDtorException2					= 59;
			public const Int32 CommandManagerDtorException3					= 60;
			public const Int32 CloseException0								= 61;
			public const Int32 CloseException1								= 62;
			public const Int32 CloseException2								= 63;
			public const Int32 CloseException3								= 64;
			public const Int32 GetReportMessage0							= 65;
			public const Int32 SendMessage0									= 66;
			public const Int32 SendMessage1									= 67;
			public const Int32 KillSessionMessage0							= 68;
			public const Int32 KillSessionMessage1							= 69;
			public const Int32 KillSessionMessage2							= 70;
			public const Int32 InitSessionText0								= 71;
			public const Int32 InitSessionText1								= 72;
			public const Int32 ConnectText0									= 73;
			public const Int32 ConnectText1									= 74;
			public const Int32 ConnectText2									= 75;
			public const Int32 SendMessage2									= 76;
			public const Int32 InitText0									= 77;
			public const Int32 KillSessionMessage3							= 78;
			public const Int32 KillSessionText0								= 79;
			public const Int32 CommandManagerDtorAssert0					= 80;
		}

		/// <summary>
		/// One static trace object per method, shared by all instances of the class.
		/// </summary>
		private static db2vutlx.MethodTrace CommandManagerCtorTrace					= new db2vutlx.MethodTrace();
		private static db2vutlx.MethodTrace CommandManagerDtorTrace					= new db2vutlx.MethodTrace();
		private static db2vutlx.MethodTrace InitTrace									= new db2vutlx.MethodTrace();
		private static db2vutlx.MethodTrace GetHasMoreReportsTrace					= new db2vutlx.MethodTrace();
		private static db2vutlx.MethodTrace GetActiveSessionTrace						= new db2vutlx.MethodTrace();
		private static db2vutlx.MethodTrace ConnectTrace								= new db2vutlx.MethodTrace();
		private static db2vutlx.MethodTrace GetReportTrace							= new db2vutlx.MethodTrace();
		private static db2vutlx.MethodTrace SendTrace									= new db2vutlx.MethodTrace();
		private static db2vutlx.MethodTrace InitSessionTrace							= new db2vutlx.MethodTrace();
		private static db2vutlx.MethodTrace KillSessionTrace							= new db2vutlx.MethodTrace();
		private static db2vutlx.MethodTrace CloseTrace								= new db2vutlx.MethodTrace();

		// *********************************************************************


		private DB2Command getReportCommand;
		/// <summary>
		/// Fetched once from the builder in _init and reused by every send, so its parameters keep
		/// the previous call's values until they are overwritten.
		/// </summary>
		private DB2Command sendCommand;
		/// <summary>
		/// Created in _init, opened in connect, and closed and set to null in close.
		/// </summary>
		private DB2Connection mConnection;
		/// <summary>
		/// Begun in connect and assigned to every command before it executes; nothing is committed
		/// until close.
		/// </summary>
		private DB2Transaction xaction;

		private DebuggingSettings mDebuggingSettings;
		/// <summary>
		/// Set only when the settings supply a non-null connection string; connect copies it onto
		/// the connection before opening.
		/// </summary>
		private String mConnectionString;
		private db2vdbtk.CommandBuilder mCommandBuilder;

		/// <summary>
		/// Stays -1 unless the settings carry a session id; every command receives it, cast to
		/// Double, in the InPIPShmKey parameter.
		/// </summary>
		private int mSessionId = -1;

		/// <summary>
		/// Written to the InPIPTimeOut parameter on each getReport call.
		/// </summary>
		private int mWaitTime = 100;

		/// <summary>
		/// Starts true so a caller that drains reports enters its loop before the first call; after
		/// that it reflects only the most recent getReport.
		/// </summary>
		private bool mHasMoreReports = true;
		/// <summary>
		/// Set to true by connect, read under the lock by ActiveSession, and tested and cleared
		/// under the lock by killSession.
		/// </summary>
		private bool mActiveSession = false;

		public CommandManager(DebuggingSettings debuggingSettings)
		{
			CommandManagerCtorTrace._meth ( fileName, traceDebugger, 4, "", FileMarks.CommandManagerCtorEnter );
			_init(debuggingSettings);
			CommandManagerCtorTrace._exit ( FileMarks.CommandManagerCtorExit );
			return;
		}

		/*
			This function parses any input parameters and sets the internal structures accordingly.
		*/
		private void _init(DebuggingSettings debuggingSettings)
		{
			// Initialize the debug proxy command manager
			String connectionString = null;

			InitTrace._meth ( fileName, traceDebugger, 4, "", FileMarks.InitEnter );

			// The very next line dereferences the settings, so a null argument is caught here
			// first.
			InitTrace._assert ( debuggingSettings != null, FileMarks.InitAssert0, fileName );

			if( debuggingSettings.hasSessionID() )
				mSessionId = debuggingSettings.getSessionID();

			mDebuggingSettings = debuggingSettings;
			connectionString = mDebuggingSettings.getConnectionString();
			if (connectionString != null) 
			{
				mConnectionString = connectionString;
				mConnection = new DB2Connection(connectionString);
			}
			else
			{
				// With no connection string, connect later assigns mConnectionString to this
				// connection before opening it.
				mConnection = new DB2Connection();
			}

			InitTrace._text ( 0, "" );

			mCommandBuilder = db2vdbtk.CommandBuilderFactory.getCommandBuilder(mDebuggingSettings);

			InitTrace._text ( 0, "" );

			// The builder gets the connection before the report and send commands are requested
			// from it; getReport and send never set cm.Connection themselves, while killSession
			// does.
			mCommandBuilder.setConnection(mConnection);
			getReportCommand = mCommandBuilder.getReportCommand();
			sendCommand = mCommandBuilder.getSendCommand();

			InitTrace._exit ( FileMarks.InitExit );
		}

		// The end-of-debug protocol piece expects that all events are consumed so it can properly
		// terminate the debug session, otherwise it will keep trying to generate another event to
		// the debugger but there is nobody to consume it.
		public bool hasMoreReports
		{
			get
			{
				GetHasMoreReportsTrace._meth ( fileName, traceDebugger, 4, "", FileMarks.GetHasMoreReportsEnter );
				GetHasMoreReportsTrace._exit ( FileMarks.GetHasMoreReportsExit, mHasMoreReports ? 1 : 0 );
				return mHasMoreReports;
			}
		}

		public bool ActiveSession
		{
			get
			{
				GetActiveSessionTrace._meth ( fileName, traceDebugger, 4, "", FileMarks.GetActiveSessionEnter );

				bool rv = false;
				GetActiveSessionTrace._text ( FileMarks.GetActiveSessionLockingThis, "" );
				// Reads the flag under the same lock killSession uses, so a read never interleaves
				// with its test-and-clear.
				lock(this)
				{
					GetActiveSessionTrace._text ( FileMarks.GetActiveSessionLockedThis, "" );
					rv = mActiveSession;
				}
				GetActiveSessionTrace._text ( FileMarks.GetActiveSessionUnlockedThis, "" );

				GetActiveSessionTrace._exit ( FileMarks.GetActiveSessionExit, rv ? 1 : 0 );
				return rv;
			}
		}

		private void connect()
		{
			ConnectTrace._meth ( fileName, traceDebugger, 4, "", FileMarks.ConnectEnter );

			mConnection.ConnectionString = mConnectionString;

			DateTime nowB4 = DateTime.Now;
			ConnectTrace._text ( FileMarks.ConnectText0, "open: " + nowB4.ToString("HH:mm:ss.fff") );
			mConnection.Open();
			DateTime nowIn = DateTime.Now;
			ConnectTrace._text ( FileMarks.ConnectText1, "opened: " + nowIn.ToString("HH:mm:ss.fff") );
			// Every later command joins this read-committed transaction, and its work is kept only
			// when close commits it.
			xaction = mConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
			DateTime nowAfter = DateTime.Now;
			ConnectTrace._text ( FileMarks.ConnectText2, "transaction: " + nowAfter.ToString("HH:mm:ss.fff") );
			// Set last, so it becomes true only after Open and BeginTransaction both succeed; if
			// either throws, killSession later skips both the kill command and close.
			mActiveSession = true;

			ConnectTrace._exit ( FileMarks.ConnectExit );
		}

		/*
			This function performs a db2 command to the debug advisor. It also performs the conversion
			from the command data structure returned by the database call to a class instance.
		*/
		public Payload getReport()
		{
			Int32 rc = 0;
			Payload payload = null;
			ResultCodes result1;

			DB2Parameter parm;

			GetReportTrace._meth ( fileName, traceDebugger, 8, "", FileMarks.GetReportEnter );

			rc = 0;
			payload = null;

			// Test for external calls to init this function
			GetReportTrace._assert ( getReportCommand != null, 0, fileName );

			DB2Command cm = getReportCommand;
			
			// Cleared before execution, so an exception or any result other than OK leaves it
			// false; only the OK branch can set it back to true.
			mHasMoreReports = false;

			cm.Parameters[CPs.InPIPShmKey].Value = (Double)mSessionId;
			cm.Parameters[CPs.InPIPTimeOut].Value = mWaitTime;
			cm.Parameters[CPs.OUTPXmlData].Size = 32700;

			// Logs the values held before execution, which for this reused command are the ones
			// left from the previous call.
			if (cm.Parameters.Contains(CPs.OUTPIRC))
				GetReportTrace._text ( 0, "rc: " + cm.Parameters[CPs.OUTPIRC].Value.ToString() );
			else
				GetReportTrace._text ( 0, "rc: -" );

			if (cm.Parameters.Contains(CPs.RETURN))
				GetReportTrace._text ( 0, "return: " + cm.Parameters[CPs.RETURN].Value.ToString() );
			else
				GetReportTrace._text ( 0, "return: -" );

			// This is the output buffer size in effect when the command runs.
			cm.Parameters[CPs.OUTPXmlData].Size = 32767;
			cm.Transaction = xaction;
			cm.ExecuteNonQuery();
					
			// Enum.Parse on a numeric string also succeeds for numbers ResultCodes does not name;
			// such values reach the default branch and yield no payload.
			rc = (Int32)cm.Parameters[CPs.RETURN].Value;
			result1 = (ResultCodes)Enum.Parse(typeof(ResultCodes), rc.ToString());

			// OK returns a filled payload; NOTFOUND, TIMEOUT and unnamed codes return null with
			// mHasMoreReports false; DUPLICATE, NOMEMORY, INVALID and FAILED throw.
			switch (result1)
			{
				case ResultCodes.OK:
					payload = new Payload();

					parm = cm.Parameters[CPs.OUTPXmlData];
					payload.xmlString = (string) parm.Value;
		
					parm = cm.Parameters[CPs.OUTPBinData];
						
					GetReportTrace._text ( FileMarks.GetReportMessage0, 
						String.Format("type: {0}, size: {1}, value: {2}", parm.DB2Type, parm.Size, parm.Value.GetType()) );

					// The cast requires the binary output value to be a byte array.
					payload.binData = (byte[]) parm.Value;
		
					// Test for more messages from the debug proxy
					parm = cm.Parameters[CPs.OUTPIRcMessages];
					// For example, a count of 3 sets mHasMoreReports to true and a count of 0 sets
					// it to false.
					mHasMoreReports = (Int32)parm.Value > 0;
					break;

				case ResultCodes.DUPLICATE:
				case ResultCodes.NOMEMORY:
				case ResultCodes.INVALID:
				case ResultCodes.FAILED:
					GetReportTrace._error ( FileMarks.GetReportError0, fileName, (int)result1 );
					throw new DebuggerException(ResourceIDs.ProtocolError);

				// No report was available within the wait time, so null is returned and the caller
				// can poll again.
				case ResultCodes.NOTFOUND:
				case ResultCodes.TIMEOUT:
				default:
					break;
			}

			GetReportTrace._exit ( FileMarks.GetReportExit, payload != null ? 1 : 0 );
			return payload;
		}

		/*
			This function performs a db2 command to the debug advisor. It also performs the conversion
			from the given class instance to a command data structure to pass in the database call.
		*/
		public void send(Payload payload)
		{
			Int32 rc;
			ResultCodes result1;

			DB2Parameter parm;

			SendTrace._meth ( fileName, traceDebugger, 4, "", FileMarks.SendEnter );

			rc = 0;

			// Test for external calls to init this function
			SendTrace._assert ( sendCommand != null, 0, fileName );
			DB2Command cm = sendCommand;
			
			cm.Parameters[CPs.InPIPShmKey].Value = (Double)mSessionId;

			SendTrace._text ( FileMarks.SendMessage2, String.Format("session: {0}", mSessionId) );

			// Both payload fields are dereferenced, so xmlString and binData must be non-null; the
			// XML parameter size is the string's character count.
			parm = cm.Parameters[CPs.InPIXmlData];
			parm.Value = payload.xmlString;
			parm.Size = payload.xmlString.Length;
			
			parm = cm.Parameters[CPs.InPIBinData];
			// The binary parameter size is set to the array length, for example 512 for a 512-byte
			// array.
			int binOutSize = payload.binData.Length;
			parm.Value = payload.binData;
			parm.Size = binOutSize;
			String messageS = String.Format("binary size: {0}", binOutSize);
			SendTrace._text ( FileMarks.SendMessage1, messageS );

			// Logs values held before execution, which come from the previous use of this reused
			// command.
			if (cm.Parameters.Contains(CPs.OUTPIRC))
				SendTrace._text ( 0, "rc: " + cm.Parameters[CPs.OUTPIRC].Value.ToString() );
			else
				SendTrace._text ( 0, "rc: -" );

			if (cm.Parameters.Contains(CPs.RETURN))
				SendTrace._text ( 0, "return: " + cm.Parameters[CPs.RETURN].Value.ToString() );
			else
				SendTrace._text ( 0, "return: -" );

			cm.Transaction = xaction;
			cm.ExecuteNonQuery();
			
			rc = (Int32)cm.Parameters[CPs.RETURN].Value;

			result1 = (ResultCodes)Enum.Parse(typeof(ResultCodes), rc.ToString());

			// Unlike getReport, NOTFOUND and TIMEOUT count as protocol errors here, and only OK or
			// an unnamed code returns normally.
			switch (result1) 
			{
				case ResultCodes.DUPLICATE:
				case ResultCodes.NOMEMORY:
				case ResultCodes.NOTFOUND:
				case ResultCodes.INVALID:
				case ResultCodes.FAILED:
				case ResultCodes.TIMEOUT:
					SendTrace._error ( FileMarks.SendError0, fileName, (int)result1 );
					throw new DebuggerException(ResourceIDs.ProtocolError);

				case ResultCodes.OK:
				default:
					break;
			}

			SendTrace._exit ( FileMarks.SendExit );
		}

		/*
			This function performs init_session to the debug advisor.
		*/
		public void initSession()
		{
			Int32 hr;
			ResultCodes result1;

			InitSessionTrace._meth ( fileName, traceDebugger, 4, "", FileMarks.InitSessionEnter );

			// The connection is opened and the transaction begun before the init command is built,
			// so a failure in connect propagates before any command runs.
			connect();

			// Test for external calls to init this function
			InitSessionTrace._assert ( mCommandBuilder != null, 0, fileName );

			// Requested from the builder on each call rather than cached in a field.
			DB2Command cm = mCommandBuilder.getInitSessionCommand();

			InitSessionTrace._text ( FileMarks.InitSessionText0, String.Format("session: {0}", mSessionId) );

			cm.Parameters[CPs.InPIPShmKey].Value = (Double)mSessionId;

			InitSessionTrace._text ( FileMarks.InitText0, String.Format("session: {0}", mSessionId) );

			// These trace lines log whatever the output parameters hold before the command runs.
			if (cm.Parameters.Contains(CPs.OUTPIRC))
				InitSessionTrace._text ( 0, "rc: " + cm.Parameters[CPs.OUTPIRC].Value.ToString() );
			else
				InitSessionTrace._text ( 0, "rc: -" );

			if (cm.Parameters.Contains(CPs.RETURN))
				InitSessionTrace._text ( 0, "return: " + cm.Parameters[CPs.RETURN].Value.ToString() );
			else
				InitSessionTrace._text ( 0, "return: -" );

			cm.Transaction = xaction;

			InitSessionTrace._text ( 0, "command: " + cm.CommandText );
			
			InitSessionTrace._text ( 0, "executing" );

			cm.ExecuteNonQuery();

			InitSessionTrace._text ( 0, "executed" );

			// The init result is read from the RETURN parameter just like the report and send
			// results.
			hr = (Int32)cm.Parameters[CPs.RETURN].Value;

			result1 = (ResultCodes)Enum.Parse(typeof(ResultCodes), hr.ToString());

			switch (result1) 
			{
				case ResultCodes.DUPLICATE:
				case ResultCodes.NOMEMORY:
				case ResultCodes.NOTFOUND:
				case ResultCodes.INVALID:
				case ResultCodes.FAILED:
				case ResultCodes.TIMEOUT:
					InitSessionTrace._error ( FileMarks.InitSessionError0, fileName, (int)result1 );
					// Throws ProtocolException rather than the DebuggerException used by getReport
					// and send; the session stays marked active, so killSession will still run the
					// kill command and close.
					throw new ProtocolException();

				case ResultCodes.OK:
				default:
					break;
			}

			InitSessionTrace._exit ( FileMarks.InitSessionExit );
		}

		/*
			This function performs kill session to the debug advisor.
		*/
		public void killSession()
		{
			Int32 rc;
			bool wasActive = false;
			ResultCodes result1;

			KillSessionTrace._meth ( fileName, traceDebugger, 4, "", FileMarks.KillSessionEnter );
			KillSessionTrace._text ( FileMarks.KillSessionInfo, "mpid: " + mSessionId );

			// The mActiveSession protects the command to be issued multiple times to the adviser.
			// The client could press the Kill button, then the Detach button in Visual Studio. As
			// a result, we end up here twice terminating the same session.

			wasActive = false;

			KillSessionTrace._text ( FileMarks.KillSessionMessage0, "" );
			// Tests and clears the flag together under the lock, so when Kill and Detach both
			// arrive only the first call sees true and goes on to the database.
			lock(this)
			{
				KillSessionTrace._text ( FileMarks.KillSessionMessage1, "" );
				wasActive = mActiveSession;
				mActiveSession = false;
			}

			KillSessionTrace._text ( FileMarks.KillSessionMessage2, "" );

			// When the session was not active nothing runs, and close is not called either.
			if (wasActive && mCommandBuilder != null)
			{
				DB2Command cm = mCommandBuilder.getKillSessionCommand();

				// The kill command targets the same session id as every other command.
				cm.Parameters[CPs.InPIPShmKey].Value = (Double)mSessionId;

				SendTrace._text ( FileMarks.KillSessionMessage3, String.Format("session: {0}", mSessionId) );

				if (cm.Parameters.Contains(CPs.OUTPIRC))
					KillSessionTrace._text ( 0, "rc: " + cm.Parameters[CPs.OUTPIRC].Value.ToString() );
				else
					KillSessionTrace._text ( 0, "rc: -" );

				if (cm.Parameters.Contains(CPs.RETURN))
					KillSessionTrace._text ( 0, "return: " + cm.Parameters[CPs.RETURN].Value.ToString() );
				else
					KillSessionTrace._text ( 0, "return: -" );

				// The connection is assigned here explicitly, unlike in getReport and send.
				cm.Connection = mConnection;
				cm.Transaction = xaction;

				// The try block covers only execution and result handling; the finally runs close
				// whether the command succeeds, fails in the driver or throws ProtocolException,
				// and any exception still propagates afterwards.
				try
				{
					KillSessionTrace._text ( 0, "executing" );
					cm.ExecuteNonQuery();
					KillSessionTrace._text ( 0, "executed" );

					rc = (Int32)cm.Parameters[CPs.RETURN].Value;
				
					result1 = (ResultCodes)Enum.Parse(typeof(ResultCodes), rc.ToString());

					switch (result1) 
					{
						case ResultCodes.OK:
							KillSessionTrace._text ( FileMarks.KillSessionText0, "" );
							break;

						case ResultCodes.DUPLICATE:
						case ResultCodes.NOMEMORY:
						case ResultCodes.NOTFOUND:
						case ResultCodes.INVALID:
						case ResultCodes.FAILED:
						case ResultCodes.TIMEOUT:
							KillSessionTrace._error ( FileMarks.KillSessionError0, fileName, (int)result1 );
							throw new ProtocolException();

						// Codes that ResultCodes does not name are ignored here, as in the other
						// methods.
						default:
							break;
					}
				}
				finally
				{
					close();
				}
			}
		}

		/// <summary>
		/// Commits the transaction, then closes the connection, handing any exception from either
		/// step to ExceptionHandlers; both fields are set to null so a repeated call skips the work
		/// already done.
		/// </summary>
		private void close()
		{
			CloseTrace._meth ( fileName, traceDebugger, 4, "", FileMarks.CloseEnter );

			// The commit comes before the connection is closed so that the session's work is kept.
			if (xaction != null)
			{
				try
				{
					DateTime nowB4 = DateTime.Now;
					CloseTrace._text ( 0, "commit: " + nowB4.ToString("HH:mm:ss.fff") );
					xaction.Commit();
				}
				catch (DB2Exception e)
				{
					ExceptionHandlers.HandleDB2Exception ( CloseTrace, e, FileMarks.CloseException0 );
				}
				catch (Exception e)
				{
					ExceptionHandlers.HandleException ( CloseTrace, e, FileMarks.CloseException1 );
				}
				// Cleared after the catch blocks, so a transaction whose commit threw is not
				// committed a second time.
				xaction = null;
			}

			if (mConnection != null)
			{
				try
				{
					DateTime nowAfter = DateTime.Now;
					CloseTrace._text ( 0, "close: " + nowAfter.ToString("HH:mm:ss.fff") );
					mConnection.Close();
				}
				catch (DB2Exception e)
				{
					ExceptionHandlers.HandleDB2Exception ( CloseTrace, e, FileMarks.CloseException2 );
				}
				catch (Exception e)
				{
					ExceptionHandlers.HandleException ( CloseTrace, e, FileMarks.CloseException3 );
				}
				// After this, mConnection is null and only a new CommandManager has a connection
				// to open.
				mConnection = null;
			}

			CloseTrace._exit ( FileMarks.CloseExit );
		}
	}
}
