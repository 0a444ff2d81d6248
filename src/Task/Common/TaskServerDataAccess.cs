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

    /// <summary>Runs a script on the server, statement by statement: the statements end at lines holding only the
    /// script terminator (VSSettings), else the script is one statement.</summary>
    public class TaskExecuteScript : Task
    {
        private readonly string m_script;
        private readonly Core m_connection;

        internal TaskExecuteScript(string script, string title, TaskManager manager, Core connection) : base(manager)
        {
            m_script = script;
            m_connection = connection;
            SetTaskTitle(title);
        }

        protected override void Execute()
        {
            string terminator;
            string[] statements = { m_script };
            if (Utilities.Common.VSSettings.GetScriptTerminators(out terminator))
                statements = System.Text.RegularExpressions.Regex.Split(m_script,
                    @"^[ \t]*" + System.Text.RegularExpressions.Regex.Escape(terminator) + @"[ \t]*\r?$", System.Text.RegularExpressions.RegexOptions.Multiline);
            VSConnection connection = new VSProviderFactory().CreateConnection(m_connection.ConnString, m_connection.InvariantName);
            try
            {
                foreach (string statement in statements)
                    if (statement.Trim().Length > 0)
                        connection.CreateCommand(statement.Trim()).ExecuteCommand();
            }
            finally
            {
                connection.DbConnectionInst.Close();
            }
        }
    }

    public class TaskServerDataAccess
    {
        public TaskExecuteScript createTaskExecuteScript(string script, string title, TaskManager manager, Core connection)
        {
            return new TaskExecuteScript(script, title, manager, connection);
        }


        public TaskExecuteRoutine createTaskExecuteProcedure(RuntimeSettingsRoutine settings, TaskManager manager, VSConnection connection, bool unused = false)
        {
            return new TaskExecuteRoutine(settings, manager, connection);
        }
    }
}
