/*
 * Exposes the session manager's connection name, port, debug daemon host and debug daemon port as
 * properties, each forwarding to a static SessionManagerSettings method; getters receive the value
 * through an out parameter.
 */
using System;

using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.Debugger.Unified
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class PersistSessionManagerConfiguration : IPersistSessionManagerConfiguration
    {
      /// <summary>
      /// Nothing is cached here: every get calls into SessionManagerSettings again, and every set
      /// is passed straight through.
      /// </summary>
      public String ConnectionName
      {
      
        get
        {
          string result;

          SessionManagerSettings.getConnectionName(out result);
          return result;
        }

        set
        {
          SessionManagerSettings.setConnectionName(value);
        }
      }

      public UInt16 Port
      {
        get
        {
          UInt16 result = 0;

          SessionManagerSettings.getPort (out result);
          return result;
        }
        set 
        {
          SessionManagerSettings.setPort (value);
        }
      }

      public string DebugDaemonHost
      {
        get
        {
          string result;

          SessionManagerSettings.getDebugDaemonHost (out result);
          return result;
        }
        set 
        {
          SessionManagerSettings.setDebugDaemonHost (value);
        }
      }

      public UInt16 DebugDaemonPort
      {
        get
        {
          UInt16 result = 0;

          SessionManagerSettings.getDebugDaemonPort(out result);
          return result;
        }
        set 
        {
        }
      }

    }
}
