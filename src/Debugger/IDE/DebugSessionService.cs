using System;
using System.Threading;
using System.Runtime.InteropServices;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.DB2;

namespace IBM.Data.Tools.Debugger.IDE {
  /// <summary>
  /// Singleton that sets the debug information on the DB2 connection pool and, on a background thread, receives
  /// debug connection information and passes it on to the registered connection listener.
  /// </summary>
  [ComVisible(false)]
  public class DebugSessionService {
    private object m_lock = new object();
    private static DebugSessionService s_instance = null;
    private static object s_instanceLock = new Object();

    private Thread m_connectionListenerThread;
    private IConnectionListener m_listener;
    /// <summary>
    /// Private constructor. This class is singleton, so accessors go through static methods.
    /// </summary>
    private DebugSessionService() {
      AutoLog tracer = new AutoLog( "DebugSessionService", TraceLog.Component.Debugger, 3, fileName );
      tracer.TraceExit( 0, 0 );
    }

    static private string fileName;

    /// <summary>
    /// Accessor for the singleton DebugInfo object. NOTE the first time this is accessed, it create the (singleton) DebugInfo
    /// object but it does not start the connection thread. The connection thread will not be started until the client
    /// sets a debug connection listener. <seealso cref="ConnectionListener"/>
    /// </summary>
    public static DebugSessionService getService() {
      AutoLog tracer = new AutoLog( "getService", TraceLog.Component.Debugger, 2, fileName );

      DebugSessionService s = null;
      bool createServiceThread = false;
      lock ( s_instanceLock ) {
        if ( s_instance == null ) {
          s_instance = new DebugSessionService();
          createServiceThread = true;
        }

        s = s_instance;
      }

      tracer.TraceExit( 0, createServiceThread ? 0 : 1 );
      return s;
    }

    private void start() {
      AutoLog tracer = new AutoLog( "start", TraceLog.Component.Debugger, 3, fileName );
      try {
        bool threadStarted = false;
        lock ( m_lock ) {
          if ( m_connectionListenerThread == null ) {
            m_connectionListenerThread = new Thread( new ThreadStart( this.RunConnectionThread ) );
            m_connectionListenerThread.IsBackground = true;
            m_connectionListenerThread.Start();
            threadStarted = true;
          }
        }
        if ( threadStarted ) {
          return;
        }

        tracer.TraceInfo( 0, "Thread already running." );
      } catch ( Exception ex ) {
        tracer.TraceError( 0, ex.ToString(), Marshal.GetHRForException( ex ) );
        throw ex;
      } finally {
        tracer.TraceExit( 0, 0 );
      }
    }


    /// <summary>
    /// Sets the debug information on the DB2 connection pool. The global command timeout is set to the
    /// largest possible value.
    /// </summary>
    public string DebugInfoString {
      set {
        AutoLog tracer = new AutoLog( "DebugInfoString", TraceLog.Component.Debugger, 2, fileName );
        tracer.TraceInfo( 0, value );
        int retcode = SetDebugInfoAndCommandTimeout( value, int.MaxValue );
        if ( retcode != 0 ) {
          tracer.TraceInfo( 0, "Error setting debug info: " + retcode );
          throw new EnablingExternalDebuggingFailedException();
        }
        tracer.TraceExit( 0, 0 );
      }
    }

    private static int SetDebugInfoAndCommandTimeout( string debugInfo, int commandTimeout ) {
      return DB2.DB2ConnPool.InternalOperation11( debugInfo, commandTimeout );
    }

    /// <summary>
    /// Sets the listener that is told about new debug connections. The previous listener is disposed if it
    /// is disposable. Setting a listener starts the connection thread if it is not running yet.
    /// </summary>
    public IConnectionListener ConnectionListener {
      set {
        AutoLog tracer = new AutoLog( "ConnectionListener", TraceLog.Component.Debugger, 2, fileName );
        lock ( m_lock ) {
          if ( m_listener is IDisposable ) {
            ( (IDisposable)m_listener ).Dispose();
          }
          m_listener = value;
          if ( m_listener != null ) {
            start();
          }
        }
        if ( value == null ) {
          tracer.TraceInfo( 0, "Value set and thread already running. No need to start." );
        }
        tracer.TraceExit( 0, 0 );
      }
    }

    private void RunConnectionThread() {
      AutoLog tracer = new AutoLog( "RunConnectionThread", TraceLog.Component.Debugger, 3, fileName );
      try {
        int rc;
        string sTemp;
        string sTemp2;
        IConnectionListener listener;
        bool stopThread = false;
        while ( !stopThread ) {
          sTemp = "";
          sTemp2 = "";
          listener = null;
          rc = 0;

          try {
            rc = GetDebugInfoAndConnectionString( ref sTemp );
          } catch ( Exception ex ) {
            rc = Marshal.GetHRForException( ex );
          }
          if ( rc != 0 ) {
            tracer.TraceError( 0, "RC = {0}", rc );
          } else {
            string[] parts = sTemp.Split( new char[] { ' ' }, 2 );
            sTemp2 = parts[0];
            sTemp = parts[1];
            for ( int i = 0; i < sTemp.Length; i++ ) {
              if ( char.IsControl( sTemp[i] ) ) {
                sTemp = sTemp.Substring( 0, i );
                tracer.TraceInfo( 0, "Connection string cut at a control character." );
                break;
              }
            }
            tracer.TraceInfo( 0, "Connection info: " + sTemp2 + " " + sTemp );
            lock ( m_lock ) {
              listener = m_listener;
            }
            if ( listener != null ) {
              listener.NewConnection( sTemp2, sTemp );
            }
          }
          lock ( m_lock ) {
            listener = m_listener;
            if ( listener == null ) {
              stopThread = true;
              m_connectionListenerThread = null;
            }
          }
          if ( listener == null ) {
            tracer.TraceInfo( 0, "No listener set. Stopping connection thread." );
          }
        }
      } catch ( Exception ex ) {
        tracer.TraceError( 0, ex.ToString(), Marshal.GetHRForException( ex ) );
      }
      tracer.TraceExit( 0, 0 );
    }


    private static int GetDebugInfoAndConnectionString( ref string connectionString ) {
      AutoLog tracer = new AutoLog( "GetDebugInfoAndConnectionString", TraceLog.Component.Debugger, 3, fileName );

      int rc = DB2.DB2ConnPool.InternalOperation15( ref connectionString );

      tracer.TraceExit( 0, rc );
      return rc;
    }

    static DebugSessionService() {
      fileName = Utilities.Common.CNLS.loadString( 928 );
    }
  }

}
