/*
 * Manages the database connections a debug session uses, all built from one connection string and
 * provider name. The constructor adds any saved password to the string, then creates and opens a
 * primary connection that is kept for the object's lifetime. NewConnection opens further
 * connections on a task-manager task while it keeps pumping UI messages. ReturnConnection closes
 * connections, and it waits through a StateChange handler when a connection is not open yet.
 * Dispose passes the primary connection to ReturnConnection and drops both references, so call it
 * when the session ends.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using System.Data.Common;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using IBM.Data.Tools.db2vutlx;

using IBM.Data.DB2;
using IBM.Data.Informix;

using IBM.Data.Tools.Provider.Common;

namespace IBM.Data.Tools.Debugger.Unified
{
	[ComVisible(false)]
	public class ConnectionPool:IDisposable
	{
		private const string fileName = @"ConnectionPool.cs";


		/// <summary>
		/// Stored after the password patch, so every connection opened later by NewConnection
		/// carries the same credentials.
		/// </summary>
		string m_connectionString;
		string m_invariantName;

		VSConnection m_vsConnection;
		DbConnection m_vsDbConnection;

		private const Traces traceDebugger = Traces.Debugger;

		public ConnectionPool( string connectionString, string providerName )
		{
			CodeLogging log = new CodeLogging( typeof( DebuggerResourceManager ).Name, traceDebugger, 4, DebuggerResourceManager.ResourceManager.GetString( "DEBUG_ENTER_LOG" ) );

			// Patch connection string so that any password saved on the initial connection is attached to it.
			DebuggerPackage.ConnectionStringWithPasswordFromConnectionStringWithoutPassword( providerName, ref connectionString );

			m_connectionString = connectionString;
			m_invariantName = providerName;

			// Start up connections
			VSProviderFactory vsPF = new VSProviderFactory();
			m_vsConnection = vsPF.CreateConnection( connectionString, providerName );

			// Hold onto the data connection as it has no other reference
			m_vsDbConnection = m_vsConnection.DbConnectionInst;
			// Only Executing and Fetching raise the assert, and only Closed and Broken cause an
			// Open call. Connecting, or any other state not listed, falls through the switch and
			// is left as it is.
			if( m_vsDbConnection.State != ConnectionState.Open )
			{
				switch( m_vsDbConnection.State )
				{
					case ConnectionState.Executing:
					case ConnectionState.Fetching:
						{
							log.Assert( false, 0, DebuggerResourceManager.ResourceManager.GetString( "ASSERT_DEBUGCONNECTIONPOOL_ConnectedState" ) + m_vsDbConnection.State );
							break;
						}

					case ConnectionState.Closed:
					case ConnectionState.Broken:
						{
							log.TraceInformation( 0, "This command is only for debugging. Debugger tries to open database connection. " );
							m_vsDbConnection.Open();
							break;
						}
				}
			}
			log.Exit( 0, 0 );
		}

		public DbConnection NewConnection()
		{
			CodeLogging log = new CodeLogging( typeof( DebuggerResourceManager ).Name, traceDebugger, 4, DebuggerResourceManager.ResourceManager.GetString( "DEBUG_ENTER_LOG" ) );
			DbConnection dbConnection = null;
			// Manual reset keeps the event signalled once it is set, so a signal raised between
			// two 100 ms waits is still seen by the next WaitOne.
			EventWaitHandle signal = new EventWaitHandle( false, EventResetMode.ManualReset );

			NewConnectionTask newConnTask = new NewConnectionTask( m_connectionString, signal, m_invariantName );

			ITaskManager tm = DebuggerPackage.s_Instance.GetService<ITaskManager>();
			tm.AddTask( newConnTask );
			do
			{
				// Wait for 100 ms or until the connection task signals
				if( signal.WaitOne( 100, true ) )
					break;
				// Pump the UI events
				Application.DoEvents();
			}
			while( true );
			signal.Close();

			// Any status other than Completed leaves dbConnection null, so callers must check the
			// result before use.
			if( newConnTask.status == TaskStatus.Completed)
			{
				dbConnection = newConnTask.Connection;
			}
			log.Exit( 0, ( dbConnection == null ) ? 0 : 1 );
			return dbConnection;
		}

		public DebuggerCommandBuilder GetCommandBuilder()
		{
			DebuggerCommandBuilder dcb = null;
			VSConnection conn = null;

			// Each call wraps the primary connection in a new VSConnection. If that wrapping
			// fails, AttachConnection logs the error and returns null, and this method then
			// returns null too.
			conn = AttachConnection( m_vsDbConnection );
			if( conn != null )
			{
				dcb = conn.GetDebuggerCommandBuilder();
			}
			return dcb;
		}

		public void ReturnConnection( DbConnection connection )
		{
			CodeLogging log = new CodeLogging( typeof( DebuggerResourceManager ).Name, traceDebugger, 4, DebuggerResourceManager.ResourceManager.GetString( "DEBUG_ENTER_LOG" ) );

			if( connection != null )
			{
				if( connection.State != ConnectionState.Open )
				{
					// Close the connection once it reaches the open state
					log.TraceInformation( 0, "Connection is not open, waiting for state change. State: " + connection.State );
					// Each call adds one handler. The handler removes itself before it calls back
					// into this method, so the handlers do not pile up.
					connection.StateChange += new StateChangeEventHandler( connection_StateChange );
				}
				else
				{
					// Switch debugging off before the connection is closed
					if( connection is DB2Connection )
					{
						( (DB2Connection)connection ).DebugOn = false;
					}
					if( connection is IfxConnection )
					{
						( (IfxConnection)connection ).DebugOn = false;
					}

					// Errors from Close are logged with their HRESULT and not passed to the
					// caller.
					try
					{
						log.TraceInformation( 0, "Closing debugger connection." );
						connection.Close();
						log.TraceInformation( 0, "Debugger connection closed." );
					}
					catch( Exception e )
					{
						log.TraceError( 0, e.ToString(), Marshal.GetHRForException( e ) );
					}
				}
			}

			log.Exit( 0, 0 );
		}

		void connection_StateChange( object sender, StateChangeEventArgs e )
		{ 
			CodeLogging logConnectionStateChangeLog = new CodeLogging(typeof(DebuggerResourceManager).Name, traceDebugger, 2,
					DebuggerResourceManager.ResourceManager.GetString("DEBUG_ENTER_LOG"));

			DbConnection conn = (sender as DbConnection);
			// If the new state is still not Open, ReturnConnection subscribes the handler again.
			// Example: on a change to Connecting, this handler unsubscribes, ReturnConnection
			// subscribes it again, and the close happens on the later change to Open.
			if (conn != null)
			{
				// Close DebugConnection
				conn.StateChange -= new StateChangeEventHandler( connection_StateChange );
				ReturnConnection(conn);
			}
			logConnectionStateChangeLog.Exit(0, 0);
		}

		public VSConnection AttachConnection( DbConnection connection )
		{
			CodeLogging log = new CodeLogging( typeof( DebuggerResourceManager ).Name, traceDebugger, 2, DebuggerResourceManager.ResourceManager.GetString( "DEBUG_ENTER_LOG" ) );
			VSConnection dataConn = null;

			try
			{
				VSProviderFactory factory = new VSProviderFactory();
				// The provider comes from the stored invariant name, so the wrapper matches the
				// provider the constructor used. Any exception is logged and null is returned.
				VSProvider provider = factory.CreateProvider( m_invariantName );

				dataConn = provider.CreateConnection( connection );
			}
			catch( Exception e )
			{
				log.TraceError( 0, e.ToString(), Marshal.GetHRForException( e ) );
			}

			log.Exit( 0, ( dataConn == null ) ? 0 : 1 );
			return dataConn;
		}

		public void DetachConnection()
		{
			CodeLogging log = new CodeLogging( typeof( DebuggerResourceManager ).Name, traceDebugger, 2, DebuggerResourceManager.ResourceManager.GetString( "DEBUG_ENTER_LOG" ) );

			AttachConnection( m_vsDbConnection );

			log.Exit( 0, 0 );
		}

		public void Dispose()
		{
			CodeLogging log = new CodeLogging( typeof( DebuggerResourceManager ).Name, traceDebugger, 2, DebuggerResourceManager.ResourceManager.GetString( "DEBUG_ENTER_LOG" ) );
			// The null check, together with clearing both fields, makes a second Dispose call do
			// nothing.
			if( m_vsDbConnection != null )
			{
				// Make sure that the underlying database connection is closed.
				ReturnConnection( m_vsDbConnection );
				m_vsDbConnection = null;
				m_vsConnection = null;
			}

			log.Exit( 0, 0 );
		}
	}
}
