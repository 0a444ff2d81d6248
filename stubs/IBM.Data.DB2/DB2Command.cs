// Stand-in for the vendor's DB2Command (IBM.Data.DB2): runs its SQL on PostgreSQL through Npgsql.
//
// Translation (the only ones made):
// - CommandType.Text: each '?' marker outside quotes becomes $1, $2, ... bound to the parameters in order.
//   "CALL name(?, ...)" (markers only) is run as the stored procedure "name".
// - CommandType.StoredProcedure: a server procedure is a PostgreSQL function (stubs/db2server/schema.sql).
//   "name" runs as SELECT * FROM name($1, ...), bound by position, as the server binds them, to the Input and
//   InputOutput parameters. Names fold to lower case as the server folds unquoted names.
// - When the command has Output, InputOutput or ReturnValue parameters, the first row answered holds their
//   values: a parameter takes the column of its own name, else the next column by position; a ReturnValue
//   parameter takes the column return_value, else 0 (a procedure that sets no return status returns 0). Such a
//   call has no result set. Otherwise the rows answered are the result set.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace IBM.Data.DB2
{
    public sealed class DB2Command : DbCommand
    {
        static readonly Regex CallMarkersOnly = new Regex(@"^\s*CALL\s+([^\s(]+)\s*(?:\(\s*(?:\?\s*(?:,\s*\?\s*)*)?\))?\s*;?\s*$",
            RegexOptions.IgnoreCase);

        readonly DB2ParameterCollection m_parameters = new DB2ParameterCollection();
        StandInConnection m_connection;
        DB2Transaction m_transaction;
        int? m_timeout;
        bool m_prepared;
        volatile NpgsqlCommand m_running;

        public DB2Command() { }

        public DB2Command(string commandText)
        {
            CommandText = commandText;
        }

        public override string CommandText { get; set; } = "";
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public override int CommandTimeout
        {
            get => m_timeout ?? m_connection?.DefaultCommandTimeout ?? 30;
            set => m_timeout = value;
        }

        public new DB2ParameterCollection Parameters => m_parameters;

        protected override DbParameterCollection DbParameterCollection => m_parameters;

        protected override DbConnection DbConnection
        {
            get => m_connection;
            set => m_connection = (StandInConnection)value;
        }

        protected override DbTransaction DbTransaction
        {
            get => m_transaction;
            set => m_transaction = (DB2Transaction)value;
        }

        protected override DbParameter CreateDbParameter() => new DB2Parameter();

        public override void Cancel()
        {
            m_running?.Cancel();
        }

        /// <summary>Has the server prepare the statement now; later runs use the prepared statement.</summary>
        public override void Prepare()
        {
            using (NpgsqlCommand command = Build())
                DB2Exception.Run(command.Prepare);
            m_prepared = true;
        }

        // Calls on one connection from several threads run one after the other, as the vendor's client serializes them.
        public override int ExecuteNonQuery()
        {
            lock ((object)m_connection ?? this)
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                while (reader.NextResult())
                {
                }
                return reader.RecordsAffected;
            }
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
                return DB2Exception.Run(() => reader.Read() ? reader.GetValue(0) : null);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            NpgsqlCommand command = Build();
            m_running = command;
            try
            {
                if (m_prepared)
                    DB2Exception.Run(command.Prepare);
                NpgsqlDataReader reader = DB2Exception.Run(() => command.ExecuteReader(behavior));
                List<DB2Parameter> outputs = m_parameters.Items.Where(p => p.Direction != ParameterDirection.Input).ToList();
                if (outputs.Count == 0)
                    return reader;
                using (reader)
                {
                    bool row = DB2Exception.Run(reader.Read);
                    SetOutputs(outputs, reader, row);
                }
                return new DataTableReader(new DataTable());
            }
            finally
            {
                m_running = null;
            }
        }

        NpgsqlCommand Build()
        {
            if (m_connection == null)
                throw new InvalidOperationException("The command has no connection.");
            string text = CommandText;
            List<DB2Parameter> bound;
            Match call = CommandType == CommandType.Text ? CallMarkersOnly.Match(text) : Match.Empty;
            if (CommandType == CommandType.StoredProcedure || call.Success)
            {
                string name = call.Success ? call.Groups[1].Value : text;
                bound = m_parameters.Items.Where(p => p.Direction == ParameterDirection.Input
                    || p.Direction == ParameterDirection.InputOutput).ToList();
                text = "SELECT * FROM " + name.Replace("\"", "").Trim().ToLowerInvariant() + "("
                    + string.Join(", ", bound.Select((p, i) => "$" + (i + 1))) + ")";
            }
            else
            {
                bound = m_parameters.Items;
                text = NumberMarkers(text);
            }

            var command = new NpgsqlCommand(text, m_connection.OpenInner(), m_transaction?.Inner);
            int timeout = CommandTimeout;
            command.CommandTimeout = timeout > int.MaxValue / 1000 ? 0 : timeout;
            foreach (DB2Parameter p in bound)
            {
                var parameter = new NpgsqlParameter { Value = p.Value ?? DBNull.Value };
                if (parameter.Value != DBNull.Value)
                    parameter.NpgsqlDbType = p.NpgsqlDbType;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        static string NumberMarkers(string text)
        {
            var sql = new StringBuilder();
            char quote = '\0';
            int marker = 0;
            foreach (char c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '?')
                {
                    sql.Append('$').Append(++marker);
                    continue;
                }
                sql.Append(c);
            }
            return sql.ToString();
        }

        static void SetOutputs(List<DB2Parameter> outputs, NpgsqlDataReader reader, bool row)
        {
            var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
            var claimed = new bool[columns.Count];
            int next = 0;
            foreach (DB2Parameter p in outputs)
            {
                bool isReturn = p.Direction == ParameterDirection.ReturnValue;
                int column = columns.FindIndex(c => string.Equals(c, p.ParameterName.TrimStart('@', ':'),
                    StringComparison.OrdinalIgnoreCase));
                if (column < 0 && isReturn)
                    column = columns.IndexOf("return_value");
                while (column < 0 && !isReturn && next < columns.Count)
                {
                    if (!claimed[next] && columns[next] != "return_value")
                        column = next;
                    next++;
                }
                if (column >= 0 && row)
                {
                    claimed[column] = true;
                    p.Value = reader.GetValue(column);
                }
                else
                {
                    p.Value = isReturn ? (object)0 : DBNull.Value;
                }
            }
        }
    }
}
