// Stand-in for the vendor's DB2Transaction (IBM.Data.DB2): a PostgreSQL transaction (Npgsql) on a
// DB2Connection or IfxConnection.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace IBM.Data.DB2
{
    public sealed class DB2Transaction : DbTransaction
    {
        readonly StandInConnection m_connection;

        internal DB2Transaction(StandInConnection connection, NpgsqlTransaction inner)
        {
            m_connection = connection;
            Inner = inner;
        }

        internal NpgsqlTransaction Inner { get; }

        protected override DbConnection DbConnection => Inner.Connection == null ? null : m_connection;

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit()
        {
            lock (m_connection)
                DB2Exception.Run(Inner.Commit);
        }

        public override void Rollback() => DB2Exception.Run(Inner.Rollback);
    }
}
