using IBM.Data.Tools.db2vcnui;
using IBM.Data.Tools.Task.Common;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Shell;

namespace IBM.Data.Tools.Provider.Package.Common
{
    /// <summary>The IDE's services as the provider layer uses them.</summary>
    public static class VSServiceProvider
    {
        private static TaskManager s_taskManager;

        /// <summary>The task manager the package's server tasks run under.</summary>
        public static TaskManager TaskManagerInst
        {
            get { return s_taskManager ?? (s_taskManager = TaskManager.createTaskManager()); }
        }

        /// <summary>The name Server Explorer gives the connection with this connection string, if it holds one.</summary>
        public static bool FixConnNameInVSCache(string connectionString, string invariantName, out string connectionName)
        {
            connectionName = null;
            DataProviderManager providerManager = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DataProviderManager)) as DataProviderManager;
            DataExplorerConnectionManager connectionManager = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DataExplorerConnectionManager)) as DataExplorerConnectionManager;
            DataConnectionFactory connectionFactory = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DataConnectionFactory)) as DataConnectionFactory;
            DataExplorerConnection connection;
            if (!MVSDataHelpers.FindDataExplorerConnection(providerManager, connectionManager, connectionFactory, invariantName, connectionString, out connection))
                return false;
            connectionName = connection.DisplayName;
            return true;
        }
    }
}
