/*
 * Wraps a unified debugger so a client can send requests and commands to a debugger daemon and
 * pull reports back from it. It also provides a string writer that declares UTF-8 and a holder for
 * report payloads. CommandManager's constructor reads the DebuggingSettings, looks up a
 * transaction (and through it the connection) and a connection pool by name in ObjectMap, and
 * builds a UnifiedDebugger from the pool. send and getReport both hand the transaction, daemon
 * host and port to that debugger, and the XML replies are checked with UnifiedDebugger.CheckReply.
 * getReport also updates the flag read through hasMoreReports, which callers poll between reports.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.db2vcxml;

using IBM.Data.DB2;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
using IBM.Data.Tools.Debugger.Unified;

namespace IBM.Data.Tools.Debugger.Unified.Client
{
	////////////////////////////////////////////////////////
	// UTF8StringWriter
	//
	// Provides a text writer that contains UTF8-encoded Unicode 
	// characters as with the StringWriter, by changing the encoding type to UTF-8
	// for the Encoding property. It is the same as other StringWriters in
	// all other respects.
	//
	[ComVisible(false)]
	public class UTF8StringWriter : StringWriter
	{
		/// <summary>
		/// Only the declared encoding changes, for example the encoding an XmlWriter names in its
		/// XML declaration; the buffered characters are stored as in any StringWriter.
		/// </summary>
		public override Encoding Encoding 
		{
			get { return Encoding.UTF8; }
		}
	}

	[ComVisible(false)]
	public class CommandManager
	{
		#region Defines
		private const db2vutlx.MethodTrace.Area traceDebugger = db2vutlx.MethodTrace.Area.DBGR_TRACEAREAID;
		private const string  fileName = "CommandManagerUD.cs";
		/// <summary>
		/// One static trace object per traced member, shared by every CommandManager instance; each
		/// member opens with SRC_FileName1 on its own object and closes with a message call.
		/// </summary>
		static private db2vutlx.MethodTrace CommandManagerCtorTrace = new db2vutlx.MethodTrace();
		static private db2vutlx.MethodTrace CommandManagerDtorTrace = new db2vutlx.MethodTrace();
		static private db2vutlx.MethodTrace InitTrace = new db2vutlx.MethodTrace();
		static private db2vutlx.MethodTrace GetHasMoreReportsTrace = new db2vutlx.MethodTrace();
		static private db2vutlx.MethodTrace GetActiveSessionTrace = new db2vutlx.MethodTrace();
		static private db2vutlx.MethodTrace ConnectTrace = new db2vutlx.MethodTrace();
		static private db2vutlx.MethodTrace GetReportTrace = new db2vutlx.MethodTrace();
		static private db2vutlx.MethodTrace SendTrace = new db2vutlx.MethodTrace();
		static private db2vutlx.MethodTrace InitSessionTrace = new db2vutlx.MethodTrace();
		static private db2vutlx.MethodTrace KillSessionTrace = new db2vutlx.MethodTrace();
		static private db2vutlx.MethodTrace CloseTrace = new db2vutlx.MethodTrace();
		#endregion

		#region Members
		DebuggingSettings mDebuggingSettings;
		DbConnection mConnection;
		DbTransaction mTransaction;
		UnifiedDebugger mDebugger;
		/// <summary>
		/// Stays null when the settings carry no client ID; string.Format then writes it as an
		/// empty clientID attribute in the command strings.
		/// </summary>
		string mClientID;
		/// <summary>
		/// Host and port keep their defaults (null and 0) when the settings do not supply them.
		/// </summary>
		string mHost;
		int mPort;
		bool mActiveSession;

		// time to wait in millisec for the daemon to send back a reply
		int mWaitTime = 100;
		/// <summary>
		/// Starts true so the first poll reports pending work; only a reply that contains a
		/// NoReports element changes it.
		/// </summary>
		bool mHasMoreReports = true;

		#endregion

		#region Constructor
		// Here's where we set up everything and create the debugger.
		// Our command manager is then ready to send client 
		// requests and receive client reports

		/// <summary>
		///   Constructor for CommandManager.
		/// </summary>
		/// <param name="debuggingSettings"> object containing the information needed for us to connect to the daemon </param>
		public CommandManager (DebuggingSettings debuggingSettings)
		{
			CommandManagerCtorTrace.SRC_FileName1(DBGR.FILE_ID, 
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__, db2vutlx.MethodTrace.Area.DBGR_TRACEAREAID);
			Initialize (debuggingSettings);
			CommandManagerCtorTrace.SRC_MsgL_InNN(
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__, 0);
		}
		#endregion

		#region Destructor

		#endregion

		#region Methods

		// Initializes the command manager from the debugging settings
		private void Initialize (DebuggingSettings debuggingSettings)
		{
		  InitTrace.SRC_FileName1(DBGR.FILE_ID, 
				       DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__Initialize__, db2vutlx.MethodTrace.Area.DBGR_TRACEAREAID);

			InitTrace.SRC_DBG_PreCondX(debuggingSettings != null, "debuggingSettings != null", 
						DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__Initialize__);
			InitTrace.SRC_MsgL_Obj(debuggingSettings);

			// Set the fields we can get
			mDebuggingSettings = debuggingSettings;

			if (debuggingSettings.hasClientID ())
				mClientID = debuggingSettings.getClientID();

			// if there is a transaction
			if (debuggingSettings.hasTransactionName())
			{
				// The transaction name is a key into ObjectMap; the stored object must be a
				// DbTransaction or the cast throws. The connection is taken from the transaction,
				// so mConnection is set only when a transaction name is given.
				mTransaction = (DbTransaction)ObjectMap.GetObject(debuggingSettings.getTransactionName());
				mConnection = mTransaction.Connection;
			}
			if (debuggingSettings.hasDebuggerDaemonPort())			
				mPort  = debuggingSettings.getDebuggerDaemonPort();
			if (debuggingSettings.hasDebuggerDaemonHost())
				mHost = debuggingSettings.getDebuggerDaemonHost();

			// create the debugger
			if (debuggingSettings.hasConnectionPoolName())
			{
				// mDebugger is created only when a pool name is present; send and getReport call
				// it directly.
				String poolName = debuggingSettings.getConnectionPoolName();

				// The object stored under the pool name must be a ConnectionPool, or the cast
				// throws.
				ConnectionPool pool =
					(ConnectionPool) ObjectMap.GetObject(poolName);

				mDebugger = new UnifiedDebugger (mDebuggingSettings, pool);
			}
			InitTrace.SRC_MsgL_InNN(
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__Initialize__, 0);
		}

		// Returns whether there are any reports pending
		public bool hasMoreReports
		{
			get
			{
				GetHasMoreReportsTrace.SRC_FileName1(DBGR.FILE_ID, 
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__get_hasMoreReports___, db2vutlx.MethodTrace.Area.DBGR_TRACEAREAID);
				GetHasMoreReportsTrace.SRC_MsgL_InNB(
					DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__get_hasMoreReports___, 
					(mHasMoreReports) ? 1 : 0);
				// Returns the value set by the most recent getReport reply that contained a
				// NoReports element, or true if none has.
				return mHasMoreReports;
			}
		}

		public bool ActiveSession
		{			
			get
			{
				GetActiveSessionTrace.SRC_FileName1(DBGR.FILE_ID, 
									DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__get_ActiveSession___, db2vutlx.MethodTrace.Area.DBGR_TRACEAREAID);
				bool activeSession = false;
				GetActiveSessionTrace.SRC_MsgL_InNN(
					DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__get_ActiveSession___, 0);	
				// The flag is read while holding this instance's monitor, so readers synchronize
				// with any code that locks the same object.
				lock(this)		
				{
					GetActiveSessionTrace.SRC_MsgL_InNN(
						DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__get_ActiveSession___, 0);
					activeSession = mActiveSession;
				}
				GetActiveSessionTrace.SRC_MsgL_InNN(
					DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__get_ActiveSession___, 0);
				GetActiveSessionTrace.SRC_MsgL_OutB(activeSession);
				return activeSession;
			}
		}
		

		private void connect ()
		{
			ConnectTrace.SRC_FileName1(DBGR.FILE_ID, 
						   DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__connect___, db2vutlx.MethodTrace.Area.DBGR_TRACEAREAID);
			// Each check throws NoConnectionAvailableException: no transaction, no connection, or
			// a connection whose State is anything other than Open.
			if (mTransaction == null)
					throw(new NoConnectionAvailableException());
			if (mConnection == null)
				throw (new NoConnectionAvailableException ());
			if (mConnection.State != ConnectionState.Open)
				throw (new NoConnectionAvailableException ());

			ConnectTrace.SRC_MsgL_InNN(
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__connect___, 0);
		}

		// Gets a report from the daemon.
		// Note clients must call hasMoreReports to determine when all reports
		// have been pulled off this manager and is thus safe to call getReport again
		public Payload getReport ()
		{
			GetReportTrace.SRC_FileName1(DBGR.FILE_ID, 
									DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__getReport___, db2vutlx.MethodTrace.Area.DBGR_TRACEAREAID);
			Payload payload = null; // our return value
			const int db2Return = 0;

			// the xml document holding the reply
			XmlDocument xmlReport;

			// With client ID "c1" and the default wait this yields <dbgr_Command clientID="c1"
			// maxWaitForReplyInMSec="100" ></dbgr_Command>, asking the daemon to wait up to 100 ms
			// for a reply.
			string commandString =
				string.Format ("<dbgr_Command clientID=\"{0}\" maxWaitForReplyInMSec=\"{1}\" ></dbgr_Command>", mClientID, mWaitTime);

			GetReportTrace.SRC_MsgL_InNS(
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__getReport___, commandString);

			string xmlString, binData;
			byte [] binBytes;

			// The debugger returns the XML reply, a string part and a byte array through the out
			// parameters.
			mDebugger.RecvClientReports (mTransaction, mHost, mPort, commandString, out xmlString, out binData, out binBytes);

			// Stays 0 when the reply is empty or has no rc attribute, and that case is handled
			// below as success.
			int retcode = 0;

			if (xmlString != null && xmlString.Length > 0)
			{
				GetReportTrace.SRC_MsgL_InNS(
					DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__getReport___, xmlString);
				xmlReport = new XmlDocument ();
				xmlReport.LoadXml (xmlString);

				// The rc attribute of the root dbgr_CommandReply element holds the daemon's return
				// code; Int32.Parse throws FormatException if it is not numeric.
				XmlNode xmlHead = xmlReport.SelectSingleNode ("/dbgr_CommandReply/@rc");
				if (xmlHead != null)
					retcode = Int32.Parse (xmlHead.Value.ToString ());

				XmlNode xmlNoReports = xmlReport.SelectSingleNode ("/dbgr_CommandReply/NoReports");
				if (xmlNoReports != null)
				{
					// Case-insensitive match against "True": a NoReports text of "true" clears the
					// flag, while any other text, including "false" or empty, sets it. A reply
					// without the element leaves the flag as it was.
					if (String.Compare (
						bool.TrueString, xmlNoReports.InnerText, true) == 0)
						mHasMoreReports = false;
					else				
						mHasMoreReports = true;
				}
			}

			if (binData != null)
				GetReportTrace.SRC_MsgL_InNS(
					DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__getReport___, binData);
            
			// check the return code in the reply
			if (retcode == db2Return)
				payload = new Payload (binData, binBytes);
			else if (retcode != (int)ErrorCode.CON_TIMEOUT)
			{
				GetReportTrace.SRC_MsgL_InNS(
					DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__getReport___, xmlString);
				UnifiedDebugger.CheckReply(xmlString);
			}

			GetReportTrace.SRC_MsgL_InNB(
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__getReport___, 
				(payload != null) ? 1 : 0);
			
			return payload;
		}

		public DB2Connection getDB2Connection ()
		{
			// The is test is false for a null connection, so null comes back both when no
			// transaction was configured and when the connection is some other provider's type.
			if (mConnection is DB2Connection)
				return (DB2Connection)mConnection;
			else 
				return null;
		}
		
		// send a client request
		public void send (Request request)
		{
			String xmlString, binString, localCommand;
			SendTrace.SRC_FileName1(DBGR.FILE_ID, 
						DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__send___, db2vutlx.MethodTrace.Area.DBGR_TRACEAREAID);

			try
			{				
				// The request XML, when present and non-empty, is sent first and its reply
				// checked. The command below is then sent in the same call if it has XML text.
				if (request.requestXml != null)
				{						
					if (request.requestXml.Length > 0)
					{
						SendTrace.SRC_MsgL_InNS(
							DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__send___, request.requestXml);

						SendTrace.SRC_MsgL_Call(string.Format ("Sent client request to {0}:{1}", 
										       mHost, mPort));

						mDebugger.SendClientRequests
							(mTransaction, mHost, mPort, request.requestXml, out xmlString);
						SendTrace.SRC_MsgL_InNS(
							DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__send___, xmlString);
				
						UnifiedDebugger.CheckReply(xmlString);
					}
				}
				if (request.command != null)
				{
					if (request.command.xmlString != null &&
						!(request.command.xmlString.Length <= 0))
					{
						SendTrace.SRC_MsgL_InNS(
							DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__send___, request.command.xmlString);

						SendTrace.SRC_MsgL_Call(string.Format ("Sent client command to {0}:{1}",
										      mHost, mPort));
						
						// create a command string

						localCommand = string.Format ("<dbgr_Command clientID=\"{0}\" connectionID=\"{1}\" rid=\"{2}\" stackFrameID=\"{3}\" lenXML=\"{4}\" lenBin=\"{5}\"></dbgr_Command>", 
									      mClientID,
									      request.connectionID,
									      request.RID,	
									      request.stackFrameID,
									      request.command.xmlString.Length,
									      request.command.binData.Length);
						SendTrace.SRC_MsgL_Call(localCommand);

						// The daemon's reply to the command comes back in binString and goes
						// through the same CheckReply check as a request reply.
						mDebugger.SendClientCommands (mTransaction, mHost, mPort, localCommand, request.command.xmlString, request.command.binData, out binString);
						SendTrace.SRC_MsgL_InNS(
							DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__send___, binString);
						
						UnifiedDebugger.CheckReply(binString);
						return;
					}
				}
			
				return;
			}
			catch (Exception ex)
			{
				// Any failure, including one raised by CheckReply, is written to the trace and
				// then rethrown to the caller; the finally block below writes the exit trace on
				// both paths.
				SendTrace.SRC_Msg_1L_4SD_NR(
					DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__send___, ex.ToString());			
				throw(ex);
			}
			finally
			{
				SendTrace.SRC_MsgL_InNN(
					DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__send___, 0);
			}
		}
		
		// initialize a session
		public void initSession ()
		{
			InitSessionTrace.SRC_FileName1(DBGR.FILE_ID, 
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__initSession___, db2vutlx.MethodTrace.Area.DBGR_TRACEAREAID);
			
			InitSessionTrace.SRC_MsgL_InNN(
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__initSession___, 0);
			return;
		}

		// end the session
		public void killSession ()
		{
			KillSessionTrace.SRC_FileName1(DBGR.FILE_ID, 
						       DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__killSession___, db2vutlx.MethodTrace.Area.DBGR_TRACEAREAID);
		
			KillSessionTrace.SRC_MsgL_InNN(
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__killSession___, 0);
			return;
		}

		// release the connection and transaction
		private void close ()
		{
			CloseTrace.SRC_FileName1(DBGR.FILE_ID, 
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__close___, db2vutlx.MethodTrace.Area.DBGR_TRACEAREAID);
		
			// Only the references are dropped; the connection and transaction obtained from
			// ObjectMap are neither closed nor disposed here.
			mConnection = null;
			mTransaction = null;

			CloseTrace.SRC_MsgL_InNN(
				DBGR_ASSERT.L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__close___, 0);
		}
		#endregion
	}

	/// <summary>
	/// Holds one report's XML text and binary bytes; getReport returns one when the daemon's reply
	/// code is 0.
	/// </summary>
	[ComVisible(false)]
	public class Payload
	{
		#region Members
		byte[] mBinData;
		string mXmlString;
		#endregion

		#region Constructor
		/// <summary>
		/// Leaves both parts null until the properties are set.
		/// </summary>
		public Payload ()
		{
		}
		#region Variant: Payload (string, byte[])
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="xmlString">xml</param>
		/// <param name="binData">binary data</param>
		public Payload (string xmlString, byte[] binData)
		{
			mBinData = binData;
			mXmlString = xmlString;
		}
		#endregion
		#endregion

		#region Properties
		/// <summary>
		/// Plain get and set over the stored string, which may be null.
		/// </summary>
		public string xmlString
		{
			set {mXmlString = value;}
			get {return mXmlString;}
		}
		public byte[] binData
		{
			set {mBinData = value;}
			get {return mBinData;}
		}
		#endregion
	}
}
