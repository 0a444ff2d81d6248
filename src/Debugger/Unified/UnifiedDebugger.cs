using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

using IBM.Data.Tools.db2vcutl;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vsutl.Client;
using IBM.Data.Tools.db2vutlx;

using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Utilities.Common;

using System.Xml;

namespace IBM.Data.Tools.Debugger.Unified
{
  //===========================================================================
  /// <summary>
  /// Provides a common interface for the Unified Call Stack Viewer (UCSV).
  /// 
  /// </summary>
  //===========================================================================
  [System.Runtime.InteropServices.ComVisible(false)]
  public class UnifiedDebugger : IDisposable
  {
    const string fileName = "Debugger.cs";
    const VsaiTraceComponent traceDebugger = VsaiTraceComponent.Debugger;

    // Parameter names of the session-manager procedures: end (ESM) and look up (SMLU)
    public const string ESM_COM_GROUPNAME_PARAM = "groupname";
    public const string ESM_COM_USERNAME_PARAM = "username";
    public const string ESM_COM_RESULT_PARAM = "result";
    public const string SMLU_GROUPNAME_PARAM = "groupname";
    public const string SMLU_USERNAME_PARAM = "username";

    // The reference count
    uint m_RefCount;

    // Our VSCommands
    VSCommand initializeClientCommand = null;
    VSCommand recvClientReportsCommand = null;
    VSCommand sendClientCommandsCommand = null;
    VSCommand sendClientRequestsCommand = null;
    VSCommand terminateClientCommand = null;

    // The connection pool (not to be confused with IBM.Data.DB2.DB2ConnectionPool)
    private ConnectionPool m_connectionPool;

    // The database connection to the database that the stored procedure is running in.
    // This is the only way to get at the database that the unified call stack is
    // trying to debug without crossing into another process outside the JVM.  If
    // we open our own connection to another database, we'll be in a different
    // process which won't work.
    DbConnection m_connection = null;
    // The transaction that spans all operations on m_connection
    DbTransaction m_transaction = null;

    // Debugging settings for the database that will be debugged.
    DebuggingSettings m_settings;
    DebuggerCommandBuilder m_commandBuilder;

    //=========================================================================
    /// <summary>
    /// Constructor, sets the settings interface for the data.
    /// </summary>
    /// 
    /// <param name="settings">
    /// Debugging settings interface that contains the databases 
    /// setting that will be debugged. 
    /// </param>
    ///   
    //=========================================================================
    public UnifiedDebugger(DebuggingSettings settings, ConnectionPool connectionPool)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 4, "");
      this.m_settings = settings;
      this.m_connectionPool = connectionPool;
      tp.Trace(0, 0);
    }

    //=========================================================================
    /// <summary>
    /// Called by the COM wrapper when another reference is added to this object.
    /// 
    /// </summary>
    //=========================================================================
    public uint AddRef()
    {
      uint result;
      lock (this)
      {
        result = ++m_RefCount;
      }

      return result;
    }

    //=========================================================================
    /// <summary>
    /// Called when COM wrapper releases the reference to the object, if the 
    /// reference count goes to zero the object will self destruct.
    /// 
    /// </summary>
    //=========================================================================
    public uint Release()
    {
      lock (this)
      {
        uint result = --m_RefCount;
        if (0 == result)
        {
          Dispose();
        }
        return result;
      }
    }

    //=========================================================================	
    /// <summary>
    /// Initialize/validate database for debugging.
    /// This function is to be called once per database, not during
    /// operations for a client.
    /// </summary>
    /// 
    /// <returns>n/a</returns>
    //=========================================================================	
    public void Initialize()
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 2, "");
      OpenConnectionAndBeginTransaction(out m_connection, out m_transaction);
      tp.Trace(0, 0);
    }

    //=========================================================================	
    /// <summary>
    /// Clean up anything that was initialized for debugging.
    /// This function is to be called once all debuggers are finished.
    /// </summary>
    /// 
    /// <returns>n/a</returns>
    //=========================================================================	
    public void Uninitialize()
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 2, "");
      tp.TraceInfo(0, "");
      RollbackAndClose(ref m_connection, ref m_transaction);
      tp.Trace(0, 0);
    }

    //=========================================================================
    /// <summary>
    /// Return the transaction that is being used by the debugger.
    /// May be null if the internal stored procedures are not supported by the
    /// database.
    /// </summary>
    //=========================================================================
    public DbTransaction ClientTransaction
    {
      get
      {
        return m_transaction;
      }
    }

    //=========================================================================
    /// <summary>
    /// Session end.  Informs the debug stored procedures that a particular
    /// client is no longer interested in being debugged.
    /// </summary>
    /// 
    /// <returns>n/a</returns>
    //=========================================================================
    public void EndClientSession(string clientID, string host, int port)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 2, "");
      string reply = null;
      string request = "<" + Tag.SESSION_INITIALIZE + " " + Attr.CLIENTID + "='" + clientID + "'/>";
      tp.Trace(0, request);

      if (m_transaction == null)
      {
        tp.Trace(0, "Exiting debug session without stored procedures", 0);
        tp.Trace(0, 0);
        return;
      }

      this.TerminateClient(m_transaction, host, port, request, out reply);
      tp.Trace(0, reply);
      CheckReply(reply);

      tp.Trace(0, 0);
    }

    //=========================================================================
    /// <summary>
    /// Session begin, Informs the debug stored procedures that a particular
    /// client is interested in being debugged and is ready and willing to
    /// create debug data.
    /// </summary>
    /// 
    /// <returns>n/a</returns>
    //=========================================================================
    public void StartClientSession(string clientID, string host, int port)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 2, "");
      string reply = null;
      string request = "<" + Tag.SESSION_INITIALIZE + " " + Attr.CLIENTID + "='" + clientID + "'/>";

      tp.Trace(0, request.Trim());
      this.InitializeClient(m_transaction, host, port, request.Trim(), out reply);
      tp.Trace(0, reply);
      CheckReply(reply);

      tp.Trace(0, 0);
    }

    //=========================================================================
    /// <summary>
    /// Check the reply for errors.
    /// </summary>
    /// 
    /// <returns>n/a</returns>
    //=========================================================================
    internal static void CheckReply(string reply)
    {
      XmlDocument doc;
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 2, "");
      try
      {
        int returnCode = 0;
        string errorInfo = null, returnInfo = null, returnCodeText;
        XmlNode nodeReturnCode, nodeReturnInfo, nodeError;
        if (reply != null)
        {
          // Parse the reply
          if (reply.Length > 0)
          {
            doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(reply);

            nodeReturnCode = doc.SelectSingleNode(Tag.RETURN_CODE);
            if (nodeReturnCode != null)
            {
              returnCodeText = nodeReturnCode.Value;
              returnCode = Int32.Parse(returnCodeText);
              if (returnCode != 0 && returnCode != (int)ErrorCode.CON_TIMEOUT)
              {
                nodeReturnInfo = doc.SelectSingleNode(Tag.RETURN_INFO);
                if (nodeReturnInfo != null)
                {
                  returnInfo = nodeReturnInfo.Value;
                }

                nodeError = doc.SelectSingleNode(Tag.ERROR);
                if (nodeError != null)
                {
                  errorInfo = nodeError.InnerText;
                }

                if (errorInfo != null && errorInfo.Length > 0)
                {
                  throw new DebuggerProtocolException(returnCode, returnInfo, errorInfo);
                }
                throw new DebuggerProtocolException(returnCode, returnInfo);
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        tp.Trace(0, e.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(e));
        throw e;
      }
      finally
      {
        tp.Trace(0, 0);
      }
    }

    //=========================================================================
    /// <summary>
    /// Private helper function to take a connection from the pool and
    /// begin a transaction on it.
    /// </summary>
    /// 
    /// <returns>n/a</returns>
    //=========================================================================
    void OpenConnectionAndBeginTransaction(out DbConnection connection, out DbTransaction transaction)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 3, "");
      tp.TraceInfo(0, "");

      connection = m_connectionPool.NewConnection();
      if (connection == null)
      {
        throw new NoConnectionAvailableException();
      }
      transaction = connection.BeginTransaction(IsolationLevel.ReadUncommitted);

      tp.Trace(0, 0);
    }

    void RollbackAndClose(ref DbConnection connection, ref DbTransaction transaction)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 3, "");
      try
      {
        if (transaction != null)
        {
          try
          {
            // See if the connection is still valid
            if (transaction.Connection.State == ConnectionState.Open)
            {
              tp.TraceInfo(0, "");
              // We may be doing a rollback in the context of a debugger session
              // which leaves a command pending.  If we roll back before the command
              // is completed, the server will return an error.
              transaction.Rollback();
            }
            else
            {
              tp.TraceInfo(0, "Connection State: " + transaction.Connection.State);
            }
          }
          catch (Exception e)
          {
            tp.Trace(0, e.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(e));
          }
          transaction = null;
        }
        if (connection != null)
        {
          m_connectionPool.ReturnConnection(connection);

          connection = null;
        }
      }
      catch (InvalidOperationException e)
      {
        // Could be in a bad state if the connection was deleted
        tp.Trace(0, e.ToString(), 0);
      }
      catch (DbException e)
      {
        // We might be in a bad state if one exists
        tp.Trace(0, e.ToString(), 0);
      }

      tp.Trace(0, 0);
    }

    //=========================================================================
    /// <summary>
    /// Builds the command for starting a debug session on the host.
    /// </summary>
    //=========================================================================
    private void buildInitializeClientCommand()
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 3, "");
      if (m_commandBuilder == null)
      {
        m_commandBuilder = m_connectionPool.GetCommandBuilder();
        if (m_commandBuilder == null)
        {
          tp.Trace(0, 0);
          return;
        }
      }
      initializeClientCommand = m_commandBuilder.GetInitializeClientCommand();
      tp.Trace(0, 0);
    }

    //=========================================================================
    /// <summary>
    /// Builds the command for retrieving all pending reports on the host.
    /// </summary>
    //=========================================================================
    private void buildRecvClientReportsCommand()
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 3, "");
      if (m_commandBuilder == null)
      {
        m_commandBuilder = m_connectionPool.GetCommandBuilder();
        if (m_commandBuilder == null)
        {
          tp.Trace(0, 0);
          return;
        }
      }
      recvClientReportsCommand = m_commandBuilder.GetRecvClientReportsCommand();
      tp.Trace(0, 0);
    }

    static void SetTypeToBlob(VSParameter parameter)
    {
      if (parameter.DbParameterInst is DB2.DB2Parameter)
      {
        ((DB2.DB2Parameter)parameter.DbParameterInst).DB2Type = DB2.DB2Type.Blob;
      }
      else
      {
        parameter.DbParameterInst.DbType = System.Data.DbType.Binary;
      }
    }

    //=========================================================================
    /// <summary>
    /// Builds the command for sending Xway commands to the host.
    /// </summary>
    //=========================================================================
    private void buildSendClientCommandsCommand()
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 3, "");
      if (m_commandBuilder == null)
      {
        m_commandBuilder = m_connectionPool.GetCommandBuilder();
        if (m_commandBuilder == null)
        {
          tp.Trace(0, 0);
          return;
        }
      }
      sendClientCommandsCommand = m_commandBuilder.GetSendClientCommandsCommand();
      tp.Trace(0, 0);
    }

    //=========================================================================
    /// <summary>
    /// Builds the command for sending requests to the host.
    /// </summary>
    //=========================================================================
    private void buildSendClientRequestsCommand()
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 3, "");
      if (m_commandBuilder == null)
      {
        m_commandBuilder = m_connectionPool.GetCommandBuilder();
        if (m_commandBuilder == null)
        {
          tp.Trace(0, 0);
          return;
        }
      }
      sendClientRequestsCommand = m_commandBuilder.GetSendClientRequestsCommand();
      tp.Trace(0, 0);
    }

    //=========================================================================
    /// <summary>
    /// Builds the command for terminating a debug session on the host.
    /// </summary>
    //=========================================================================
    private void buildTerminateClientCommand()
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 3, "");
      if (m_commandBuilder == null)
      {
        m_commandBuilder = m_connectionPool.GetCommandBuilder();
        if (m_commandBuilder == null)
        {
          tp.Trace(0, 0);
          return;
        }
      }
      terminateClientCommand = m_commandBuilder.GetTerminateClientCommand();
      tp.Trace(0, 0);
    }

    //=========================================================================
    /// <summary>
    /// Sends a request to the server to initialize for a client.
    /// Sets up a session between the stored procedures and the client allowing
    /// replies and xway messages to queue up on the server for the client.
    /// </summary>
    //=========================================================================
    void InitializeClient(DbTransaction transaction, string host, int port, string request, out string reply)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 2, "");

      VsaiDB2Trace.FncEntry(20);
      reply = "";

      try
      {
        if (initializeClientCommand == null) {
          buildInitializeClientCommand();
        }
        initializeClientCommand.DbCommandInst.Parameters[VSParameterConst.HOST].Value = host;
        initializeClientCommand.DbCommandInst.Parameters[VSParameterConst.PORT].Value = port;
        initializeClientCommand.DbCommandInst.Parameters[VSParameterConst.REQUEST].Value = StringToByteArray(request);
        initializeClientCommand.DbCommandInst.Parameters[VSParameterConst.REPLY].Value = null;

        initializeClientCommand.DbCommandInst.Connection = transaction.Connection;
        initializeClientCommand.DbCommandInst.Transaction = transaction;
        // Quick fix for dead servers.
        initializeClientCommand.DbCommandInst.CommandTimeout = 10;
        initializeClientCommand.DbCommandInst.ExecuteNonQuery();

        reply = ByteArrayToString((byte[])initializeClientCommand.DbCommandInst.Parameters[VSParameterConst.REPLY].Value);

        VsaiDB2Trace.FncData(20, 1, reply);
        VsaiDB2Trace.FncRetcode(20, 0);
        tp.Trace(0, 0);
      }
      catch (Exception e)
      {
        string exceptionMessage = e.Message;
        VsaiDB2Trace.FncData(20, 2, exceptionMessage);
        throw new Exception(exceptionMessage);
      }
    }


    //=========================================================================
    /// <summary>
    /// Sends a request for reports to the server.
    /// If successful a reply will be sent back to the caller, if there are
    /// reports that match the filter, then the reports will be sent back.
    /// </summary>
    //=========================================================================
    public void RecvClientReports(DbTransaction transaction, string host, int port, string request, out string reply, out string xmlData, out byte [] binData)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 8, "");

      VsaiDB2Trace.FncEntry(21);
      reply = "";
      xmlData = "";

      try
      {
        if (recvClientReportsCommand == null) {
          buildRecvClientReportsCommand();
        }
        recvClientReportsCommand.DbCommandInst.Parameters[VSParameterConst.HOST].Value = host;
        recvClientReportsCommand.DbCommandInst.Parameters[VSParameterConst.PORT].Value = port;
        recvClientReportsCommand.DbCommandInst.Parameters[VSParameterConst.REQUEST].Value = StringToByteArray(request);
        recvClientReportsCommand.DbCommandInst.Parameters[VSParameterConst.REPLY].Value = null;
        recvClientReportsCommand.DbCommandInst.Parameters[VSParameterConst.XML_DATA].Value = null;
        recvClientReportsCommand.DbCommandInst.Parameters[VSParameterConst.BIN_DATA].Value = null;

        recvClientReportsCommand.DbCommandInst.Connection = transaction.Connection;
        recvClientReportsCommand.DbCommandInst.Transaction = transaction;
        // Quick fix for dead servers.
        recvClientReportsCommand.DbCommandInst.CommandTimeout = 10;
        recvClientReportsCommand.DbCommandInst.ExecuteNonQuery();

        reply = ByteArrayToString((byte[])recvClientReportsCommand.DbCommandInst.Parameters[VSParameterConst.REPLY].Value);
        xmlData = ByteArrayToString((byte[])recvClientReportsCommand.DbCommandInst.Parameters[VSParameterConst.XML_DATA].Value);
        binData = (byte[])recvClientReportsCommand.DbCommandInst.Parameters[VSParameterConst.BIN_DATA].Value;

        VsaiDB2Trace.FncData(21, 1, xmlData);
        VsaiDB2Trace.FncRetcode(21, 0);
        tp.Trace(0, 0);
      }
      catch (Exception e)
      {
        VsaiDB2Trace.FncData(21, 2, e.Message);
        throw;
      }
    }

    //=========================================================================
    /// <summary>
    /// Send Xway commands to the server.
    /// If successful a reply will be sent back to the caller.
    /// </summary>
    //=========================================================================
    public void SendClientCommands(DbTransaction transaction, string host, int port, string request, string xmlData, byte [] binData, out string reply)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 2, "");

      reply = "";
      VsaiDB2Trace.FncEntry(22);

      try
      {
        if (sendClientCommandsCommand == null) {
          buildSendClientCommandsCommand();
        }
        sendClientCommandsCommand.DbCommandInst.Parameters[VSParameterConst.HOST].Value = host;
        sendClientCommandsCommand.DbCommandInst.Parameters[VSParameterConst.PORT].Value = port;
        sendClientCommandsCommand.DbCommandInst.Parameters[VSParameterConst.REQUEST].Value = StringToByteArray(request);
        sendClientCommandsCommand.DbCommandInst.Parameters[VSParameterConst.XML_DATA].Value = StringToByteArray(xmlData);
        sendClientCommandsCommand.DbCommandInst.Parameters[VSParameterConst.BIN_DATA].Value = binData;
        sendClientCommandsCommand.DbCommandInst.Parameters[VSParameterConst.REPLY].Value = null;

        sendClientCommandsCommand.DbCommandInst.Connection = transaction.Connection;
        sendClientCommandsCommand.DbCommandInst.Transaction = transaction;
        // Quick fix for dead servers.
        sendClientCommandsCommand.DbCommandInst.CommandTimeout = 10;
        sendClientCommandsCommand.DbCommandInst.ExecuteNonQuery();

        reply = ByteArrayToString((byte[])sendClientCommandsCommand.DbCommandInst.Parameters[VSParameterConst.REPLY].Value);

        tp.Trace(0, 0);
        VsaiDB2Trace.FncData(22, 1, reply);
        VsaiDB2Trace.FncRetcode(22, 0);
      }
      catch (Exception e)
      {
        VsaiDB2Trace.FncData(22, 2, e.Message);
        throw;
      }
    }

    //=========================================================================
    /// <summary>
    /// Send client requests to the server.
    /// A client uses requests to stop, step, or continue the debugged programs.
    /// If successful a reply will be sent back to the client, if the request
    /// is incorrect, the server will return the correct xway so the client
    /// can format a correct request in the future.
    /// </summary>
    //=========================================================================
    public void SendClientRequests(DbTransaction transaction, string host, int port, string request, out string reply)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 2, "");
      
      reply = "";

      request = request.Replace("\t", "");
      request = request.Replace("\n", @"\n");
      request = request.Replace("\r", @"\r");
      request = request.Replace("'", @"\q");
      request = request.Replace(@"\;", @"\f").Trim();

      VsaiDB2Trace.FncEntry(23);
      
      try
      {
        if (sendClientRequestsCommand == null) {
          buildSendClientRequestsCommand();
        }
        sendClientRequestsCommand.DbCommandInst.Parameters[VSParameterConst.HOST].Value = host;
        sendClientRequestsCommand.DbCommandInst.Parameters[VSParameterConst.PORT].Value = port;
        sendClientRequestsCommand.DbCommandInst.Parameters[VSParameterConst.REQUEST].Value = StringToByteArray(request);
        sendClientRequestsCommand.DbCommandInst.Parameters[VSParameterConst.REPLY].Value = null;

        sendClientRequestsCommand.DbCommandInst.Connection = transaction.Connection;
        sendClientRequestsCommand.DbCommandInst.Transaction = transaction;
        // Quick fix for dead servers.
        sendClientRequestsCommand.DbCommandInst.CommandTimeout = 10;
        sendClientRequestsCommand.DbCommandInst.ExecuteNonQuery();

        reply = ByteArrayToString((byte[])sendClientRequestsCommand.DbCommandInst.Parameters[VSParameterConst.REPLY].Value);

        tp.Trace(0, 0);
        VsaiDB2Trace.FncData(23, 1, reply);
        VsaiDB2Trace.FncRetcode(23, 0);
      }
      catch (Exception e)
      {
        VsaiDB2Trace.FncData(23, 2, e.Message);
        throw;
      }
    }

    //=========================================================================
    /// <summary>
    /// Terminate a client session with host.
    /// This function terminates the connection between a client and the server.
    /// A client may try to re-initialize with the server, in that case it will
    /// not receive new reports that are generated by the server when it is
    /// determining the client is not there.
    /// </summary>
    //=========================================================================
    private void TerminateClient(DbTransaction transaction, string host, int port, string request, out string reply)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 2, "");

      reply = "";
      VsaiDB2Trace.FncEntry(24);

      try
      {
        if (terminateClientCommand == null)
        {
          buildTerminateClientCommand();
        }

        if (terminateClientCommand == null)
        {
          reply = "";
        }
        else
        {
          terminateClientCommand.DbCommandInst.Parameters[VSParameterConst.HOST].Value = host;
          terminateClientCommand.DbCommandInst.Parameters[VSParameterConst.PORT].Value = port;
          terminateClientCommand.DbCommandInst.Parameters[VSParameterConst.REQUEST].Value = StringToByteArray(request);
          terminateClientCommand.DbCommandInst.Parameters[VSParameterConst.REPLY].Value = null;

          terminateClientCommand.DbCommandInst.Connection = transaction.Connection;
          terminateClientCommand.DbCommandInst.Transaction = transaction;
          // Quick fix for dead servers.
          terminateClientCommand.DbCommandInst.CommandTimeout = 10;
          terminateClientCommand.DbCommandInst.ExecuteNonQuery();
          reply = ByteArrayToString((byte[])terminateClientCommand.DbCommandInst.Parameters[VSParameterConst.REPLY].Value);
        }

        tp.Trace(0, 0);
        VsaiDB2Trace.FncData(24, 1, reply);
        VsaiDB2Trace.FncRetcode(24, 0);
      }
      catch (Exception e)
      {
        VsaiDB2Trace.FncData(24, 2, e.Message);
      }
    } // TerminateClient().


    //=========================================================================
    /// <summary>
    /// Associates a byte[] with a request buffer (string).
    /// </summary>
    //=========================================================================
    public static string ByteArrayToString(byte[] byteArray)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 8, "");
      tp.Trace(0, "byteArray", byteArray);

      Encoding byteDecoder = new UTF8Encoding();
      string buffer = byteDecoder.GetString(byteArray, 0, byteArray.Length);

      tp.TraceInfo(0, buffer);
      tp.Trace(0, 0);
      return buffer;
    }

    //=========================================================================
    /// <summary>
    /// Associates a request buffer (string) with a byte[].
    /// </summary>
    //=========================================================================
    public static byte[] StringToByteArray(string request)
    {
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 8, "");

      tp.TraceInfo(0, request);

      byte[] byteArray;
      Encoding byteEncoder = new UTF8Encoding();

      if (request != null)
      {
      	byteArray = byteEncoder.GetBytes(request);
      }
      else
      {
        // Null string, make a new empty byteArray of length 0;
	  byteArray = new byte[0];
      }

      tp.Trace(0, "byteArray", byteArray);
      tp.Trace(0, 0);
      return byteArray;
    }

    //=========================================================================
    /// <summary>
    /// Translates the debug info structure from the server to real ints and
    /// strings.
    /// </summary>
    //=========================================================================
    public static void CrackDebugInfo(string debugInfo, ref string host, ref ushort port, ref string clientID, 
        ref UInt32 processID, ref UInt32 threadID, ref UInt32 connectionID, ref UInt16 diagnosticLevel)
    {
      char c;
      string word;
      VsaiTracePoint tp = new VsaiTracePoint(fileName, traceDebugger, 3, "");
      tp.TraceInfo(0, debugInfo);

      host = "";
      port = 0;
      clientID = "";
      processID = 0;
      threadID = 0;
      connectionID = 0;
      diagnosticLevel = 0;

      string[] wordsInString = debugInfo.Split(new char[] { ',' });
      if (wordsInString.Length <= 0)
      {
        tp.Trace(0, 0);
        return;
      }

      foreach (string currentString in wordsInString)
      {
        word = currentString;
        if (word == null || word.Length == 0)
        {
          continue;
        }
        c = word[0];
        switch (c)
        {
          case 'M':
            {
	          string [] hostPortStrings = word.Substring(1).Split(new char[] { ':'}, 2);
              host = hostPortStrings[0];
              if (false == UInt16.TryParse(hostPortStrings[1], out port))
              {
                tp.TraceInfo(0, hostPortStrings[1]);
              }
              break;
            }

          case 'I':
            {
              clientID = word.Substring(1);
              break;
            }

          case 'P':
            {
              if (false == UInt32.TryParse(word.Substring(1), out processID))
              {
                tp.TraceInfo(0, word.Substring(1));
              }
              break;
            }

          case 'T':
            {
              if (false == UInt32.TryParse(word.Substring(1), out threadID))
              {
                tp.TraceInfo(0, word.Substring(1));
              }
              break;
            }

          case 'C':
            {
              if (false == UInt32.TryParse(word.Substring(1), out connectionID))
              {
                tp.TraceInfo(0, word.Substring(1));
              }
              break;
            }

          case 'L':
            {
              if (false == UInt16.TryParse(word.Substring(1), out diagnosticLevel))
              {
                tp.TraceInfo(0, word.Substring(1));
              }
              break;
            }

          default:
            tp.TraceInfo(0, c.ToString());
            break;
        }
      }
      tp.Trace(0, 0);
    }
    

    //=========================================================================
    /// <summary>
    /// Dispose.
    /// This object will be shut down.
    /// Consider this private even though it is declared as public.
    /// </summary>
    /// <returns>n/a</returns>
    // -------------------------------------------------------------------------
    public void Dispose()
    {
      Uninitialize();
    }
  }
}
