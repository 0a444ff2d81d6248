using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Provider.Common;

namespace IBM.Data.Tools.db2vtask
{
    /// <summary>How a task ends its transaction.</summary>
    public enum DbCommitRollback { Commit, Rollback }

    /// <summary>What the caller hands a task: the debug session it runs in, the routine's parameters and how to end
    /// its transaction.</summary>
    public class VSDBTaskInformer
    {
        public readonly string SessionId;
        public readonly ArrayList Parameters;
        public readonly DbCommitRollback CommitRollback;

        public VSDBTaskInformer(string sessionId, ArrayList parameters, DbCommitRollback commitRollback)
        {
            SessionId = sessionId;
            Parameters = parameters;
            CommitRollback = commitRollback;
        }
    }

    /// <summary>A task of the DB2 v8 debugger as its caller drives it.</summary>
    public interface ITask
    {
        void SetTaskName(string name);
        ArrayList InvokeTaskMultipleResults(out string errorMessage);
    }

    /// <summary>Runs the tasks one at a time.</summary>
    public class TaskDispatcher
    {
        private static readonly TaskDispatcher s_instance = new TaskDispatcher();

        public static TaskDispatcher Instance(object owner) { return s_instance; }

        internal ArrayList Run(DBQueryTask task, out string errorMessage)
        {
            lock (this)
            {
                return task.Run(out errorMessage);
            }
        }
    }

    public class DBTaskFactory
    {
        public DBQueryTask CreateTask(string routine, VSDBTaskInformer informer, int kind, object owner, TaskDispatcher dispatcher, DebuggingSettings settings)
        {
            return new DBQueryTask(routine, informer, dispatcher, settings);
        }
    }

    /// <summary>Calls a routine on the connection the debugging settings name, with the informer's parameters, in a
    /// transaction of its own that it commits or rolls back as the informer says (rolls back when the call fails).
    /// Each result set comes back as a DataSet; a failure comes back as the error message.</summary>
    public class DBQueryTask : ITask
    {
        private readonly string m_routine;
        private readonly VSDBTaskInformer m_informer;
        private readonly TaskDispatcher m_dispatcher;
        private readonly DebuggingSettings m_settings;
        private string m_name;

        internal DBQueryTask(string routine, VSDBTaskInformer informer, TaskDispatcher dispatcher, DebuggingSettings settings)
        {
            m_routine = routine;
            m_informer = informer;
            m_dispatcher = dispatcher;
            m_settings = settings;
        }

        public void SetTaskName(string name) { m_name = name; }

        public ArrayList InvokeTaskMultipleResults(out string errorMessage) { return m_dispatcher.Run(this, out errorMessage); }

        internal ArrayList Run(out string errorMessage)
        {
            ArrayList results = new ArrayList();
            errorMessage = null;
            using (DB2Connection connection = new DB2Connection(m_settings.getConnectionString()))
            {
                connection.Open();
                DbTransaction transaction = connection.BeginTransaction();
                bool failed = false;
                try
                {
                    DbCommand command = connection.CreateCommand();
                    command.Transaction = transaction;
                    command.CommandTimeout = 0;
                    string markers = "";
                    foreach (DbParameter parameter in m_informer.Parameters)
                    {
                        command.Parameters.Add(parameter);
                        markers += (markers.Length > 0 ? ", " : "") + "?";
                    }
                    command.CommandText = "CALL " + m_routine + "(" + markers + ")";
                    using (DbDataReader reader = command.ExecuteReader())
                        foreach (DataTable table in VSCommand.ReadResultSets(reader))
                        {
                            DataSet dataSet = new DataSet(m_name ?? m_routine);
                            dataSet.Tables.Add(table);
                            results.Add(dataSet);
                        }
                }
                catch (DbException e)
                {
                    failed = true;
                    errorMessage = e.Message;
                }
                if (failed || m_informer.CommitRollback == DbCommitRollback.Rollback)
                    transaction.Rollback();
                else
                    transaction.Commit();
            }
            return results;
        }
    }
}
