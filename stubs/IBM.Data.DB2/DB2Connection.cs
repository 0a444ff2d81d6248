// Stand-in for the vendor's DB2Connection and DB2ConnPool (IBM.Data.DB2): a DbConnection that hands its work
// on to PostgreSQL (stubs/db2server) through Npgsql, and the pool-wide debug info that the connections opened
// after DB2ConnPool.SetDebugInfo carry. Only the members the package calls.
//
// Connection string: the DB2 keys Server=<host>[:<port>], Database, UID (User ID), PWD (Password) and
// CurrentSchema are turned into Npgsql's Host/Port/Database/Username/Password/Search Path; other keys are
// dropped. Missing parts default to this machine: host 127.0.0.1, port $DB2SERVER_PORT (else 50000),
// database $DB2SERVER_DATABASE (else sample), user $DB2SERVER_USER (else db2admin). Database and schema names
// fold to lower case, as the server folds unquoted names.
//
// Debug hand-shake: a connection opened while a debug info string is set on its pool keeps that string with
// the server's connection id (the backend process id) put in its C word, in the form
// M<host>:<port>,I<client>,P<pid>,T<tid>,C<connection>,L<level>; it hands it back through InternalProperty2,
// and the pool queues "<debug info> <connection string>" for InternalOperation15.
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace IBM.Data.DB2
{
    /// <summary>The work shared by DB2Connection and IfxConnection.</summary>
    public abstract class StandInConnection : DbConnection
    {
        readonly DebugInfoPool m_pool;
        NpgsqlConnection m_connection;
        string m_connectionString = "";
        string m_debugInfo = "";

        internal StandInConnection(DebugInfoPool pool, string connectionString)
        {
            m_pool = pool;
            m_connectionString = connectionString ?? "";
        }

        internal NpgsqlConnection Inner => m_connection;

        internal int DefaultCommandTimeout => m_pool.CommandTimeout;

        public override string ConnectionString
        {
            get => m_connectionString;
            set => m_connectionString = value ?? "";
        }

        public override string Database => m_connection?.Database ?? ToNpgsql(m_connectionString).Database;

        public override string DataSource => ToNpgsql(m_connectionString).Host;

        public override string ServerVersion => OpenInner().ServerVersion;

        public override ConnectionState State => m_connection?.FullState ?? ConnectionState.Closed;

        /// <summary>Whether the connection runs under the debugger (set on open from the pool's debug info).</summary>
        public bool DebugOn { get; set; }

        /// <summary>The debug info the server answered for this connection, "" when none was set.</summary>
        public string InternalProperty2 => m_debugInfo;

        /// <summary>The server's product and version.</summary>
        public string ServerType => "PostgreSQL/" + OpenInner().ServerVersion;

        public override void Open()
        {
            if (m_connection != null)
                throw new InvalidOperationException("The connection is already open.");
            var connection = new NpgsqlConnection(ToNpgsql(m_connectionString).ConnectionString);
            DB2Exception.Run(connection.Open);
            m_connection = connection;
            string info = m_pool.DebugInfo;
            if (!string.IsNullOrEmpty(info))
            {
                m_debugInfo = WithConnectionId(info, connection.ProcessID);
                DebugOn = true;
                m_pool.Opened.Add(m_debugInfo + " " + m_connectionString);
            }
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (m_connection == null)
                return;
            m_connection.Dispose();
            m_connection = null;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        public override void ChangeDatabase(string databaseName)
        {
            DB2Exception.Run(() => OpenInner().ChangeDatabase(databaseName.ToLowerInvariant()));
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new DB2Transaction(this, DB2Exception.Run(() => OpenInner().BeginTransaction(isolationLevel)));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new DB2Command { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        internal NpgsqlConnection OpenInner()
        {
            if (m_connection == null)
                throw new InvalidOperationException("The connection is not open.");
            return m_connection;
        }

        static string WithConnectionId(string info, int connectionId)
        {
            var words = new System.Collections.Generic.List<string>(info.Split(','));
            words.RemoveAll(w => w.StartsWith("C"));
            words.Insert(Math.Min(4, words.Count), "C" + connectionId);
            return string.Join(",", words);
        }

        internal static NpgsqlConnectionStringBuilder ToNpgsql(string connectionString)
        {
            var db2 = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var pg = new NpgsqlConnectionStringBuilder
            {
                Host = "127.0.0.1",
                Port = int.Parse(Environment.GetEnvironmentVariable("DB2SERVER_PORT") ?? "50000"),
                Database = Environment.GetEnvironmentVariable("DB2SERVER_DATABASE") ?? "sample",
                Username = Environment.GetEnvironmentVariable("DB2SERVER_USER") ?? "db2admin",
                Pooling = false,
            };
            foreach (string key in db2.Keys)
            {
                string value = db2[key].ToString();
                switch (key.ToUpperInvariant())
                {
                    case "SERVER":
                    case "HOST":
                        string[] hostPort = value.Split(':');
                        pg.Host = hostPort[0];
                        if (hostPort.Length > 1)
                            pg.Port = int.Parse(hostPort[1]);
                        break;
                    case "DATABASE":
                        pg.Database = value.ToLowerInvariant();
                        break;
                    case "UID":
                    case "USER ID":
                        pg.Username = value.ToLowerInvariant();
                        break;
                    case "PWD":
                    case "PASSWORD":
                        pg.Password = value;
                        break;
                    case "CURRENTSCHEMA":
                        pg.SearchPath = value.ToLowerInvariant();
                        break;
                }
            }
            return pg;
        }
    }

    /// <summary>The debug info and command timeout a pool gives the connections opened after they are set.</summary>
    internal sealed class DebugInfoPool
    {
        internal volatile string DebugInfo;
        internal volatile int CommandTimeout = 30;
        internal readonly BlockingCollection<string> Opened = new BlockingCollection<string>();
    }

    public sealed class DB2Connection : StandInConnection
    {
        public DB2Connection() : base(DB2ConnPool.Pool, "") { }

        public DB2Connection(string connectionString) : base(DB2ConnPool.Pool, connectionString) { }

        public new DB2Transaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return (DB2Transaction)BeginDbTransaction(isolationLevel);
        }
    }

    public sealed class DB2ConnPool
    {
        internal static readonly DebugInfoPool Pool = new DebugInfoPool();

        /// <summary>Sets the debug info the next connections carry; "" or null clears it.</summary>
        public static void SetDebugInfo(string debugInfo)
        {
            Pool.DebugInfo = debugInfo;
        }

        /// <summary>Sets the debug info and the default command timeout (seconds) of the next commands.</summary>
        public static int InternalOperation11(string debugInfo, int commandTimeout)
        {
            SetDebugInfo(debugInfo);
            Pool.CommandTimeout = commandTimeout;
            return 0;
        }

        /// <summary>Waits for the next connection opened with debug info: "&lt;debug info&gt; &lt;connection string&gt;".</summary>
        public static int InternalOperation15(ref string connectionString)
        {
            connectionString = Pool.Opened.Take();
            return 0;
        }
    }
}
