using System.Runtime.InteropServices;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.db2vcutl;
using IBM.Data.Tools.db2vcxml;


namespace IBM.Data.Tools.Debugger.Unified.Client
{
    /// <summary>
    /// Daemon Manager Factory Class (UD-specific)
    /// </summary>
    [ComVisible(false)]
    public class DaemonManagerFactoryUD
    {
        /// <summary>
        /// Constructor
        /// </summary>
        private DaemonManagerFactoryUD()
        {
        }
        
        #region methods

        /// <summary>
        /// CreateDaemonManager method
        /// Daemon Manager is to start, stop the debugger daemon server
        /// </summary>
        /// <returns></returns>
        public static IDaemonManager CreateDaemonManager(
            ref DebuggingSettings debuggingSettings)
        {
            LocalDaemonManager localDaemonManager = null;
            IDaemonManager ret = null;
            bool useLocalDaemon = false;

            DebugOutput.OutputSeparatorDebugString();
            if (useLocalDaemon)
            {
                // if local SessionManager is available. The manager should be used.
                localDaemonManager = new LocalDaemonManager(ref debuggingSettings);
                if (localDaemonManager.canStart())
                {
                    ret = localDaemonManager;
                }
            }

            if (ret == null)
            {
                // No local SessionManager is available. Connect to remote one
                ret = new RemoteDaemonManager(ref debuggingSettings);
            }

            return ret;
        }
        #endregion
    }
}
