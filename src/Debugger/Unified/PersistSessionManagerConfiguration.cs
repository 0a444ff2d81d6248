using System;

using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.Debugger.Unified
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class PersistSessionManagerConfiguration : IPersistSessionManagerConfiguration
    {
      public String ConnectionName
      {
      
        get
        {
          string result;

          cd.getConnectionName(out result);
          return result;
        }

        set
        {
          cd.setConnectionName(value);
        }
      }

      public UInt16 Port
      {
        get
        {
          UInt16 result = 0;

          cd.getPort (out result);
          return result;
        }
        set 
        {
          cd.setPort (value);
        }
      }

      public string DebugDaemonHost
      {
        get
        {
          string result;

          cd.getDebugDaemonHost (out result);
          return result;
        }
        set 
        {
          cd.setDebugDaemonHost (value);
        }
      }

      public UInt16 DebugDaemonPort
      {
        get
        {
          UInt16 result = 0;

          cd.getDebugDaemonPort(out result);
          return result;
        }
        set 
        {
        }
      }

    }
}
