using System.Data;
using System.Data.Common;
using IBM.Data.Tools.Provider.Common;

namespace IBM.Data.Tools.Task.Common
{
    /// <summary>NoTran: the command runs in the transaction it carries (if any); NEW: the task runs it in a transaction
    /// of its own, committed when it succeeds.</summary>
    public enum VSTransactionOption { NoTran, NEW }

    /// <summary>How a routine runs: its call command and transaction option (the callers pass null for the first two).</summary>
    public class RuntimeSettingsRoutine
    {
        public RuntimeSettingsRoutine(object routine, object parameterValues, VSCommand command, VSTransactionOption transactionOption)
        {
            Command = command;
            TransactionOption = transactionOption;
        }

        internal VSCommand Command { get; private set; }
        internal VSTransactionOption TransactionOption { get; private set; }
    }

    /// <summary>Calls a routine on the server and hands each result set it returns to the listeners.</summary>
    public class TaskExecuteRoutine : Task
    {
        private readonly RuntimeSettingsRoutine m_settings;
        private readonly VSConnection m_connection;

        internal TaskExecuteRoutine(RuntimeSettingsRoutine settings, TaskManager manager, VSConnection connection) : base(manager)
        {
            m_settings = settings;
            m_connection = connection;
        }

        protected override void Execute()
        {
            DbCommand command = m_settings.Command.DbCommandInst;
            if (command.Connection == null) command.Connection = m_connection.DbConnectionInst;
            DbTransaction own = null;
            if (m_settings.TransactionOption == VSTransactionOption.NEW && command.Transaction == null)
                command.Transaction = own = command.Connection.BeginTransaction();
            try
            {
                DataSet result = new DataSet();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (!reader.IsClosed)
                    {
                        DataTable table = new DataTable();
                        table.Load(reader);
                        if (table.Columns.Count > 0) result.Tables.Add(table);
                    }
                }
                if (own != null) own.Commit();
                if (result.Tables.Count > 0) AddResultSet(result);
            }
            catch
            {
                if (own != null) own.Rollback();
                throw;
            }
            finally
            {
                if (own != null) command.Transaction = null;
            }
        }
    }

    public class TaskServerDataAccess
    {
        public TaskExecuteRoutine createTaskExecuteProcedure(RuntimeSettingsRoutine settings, TaskManager manager, VSConnection connection, bool unused = false)
        {
            return new TaskExecuteRoutine(settings, manager, connection);
        }
    }
}
