/*
 * Wraps a provider DbConnection, either DB2 or Informix, for the package. VSProviderFactory picks
 * the provider by invariant name and builds a VSConnection. That VSConnection records a Core
 * holding the name, connection string, invariant name and platform, plus a FeatureList that
 * answers by platform. Commands come from CreateCommand, which opens the connection when it is
 * closed. GetXml serializes the Core for the debug settings, and InitializeDebug turns that XML
 * into the commands that start and end a session. VSCommand and VSParameter wrap the provider's
 * own objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Xml;
using IBM.Data.DB2;
using IBM.Data.Informix;
using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.Provider.Common
{
    /// <summary>What a server offers the package; LUW servers offer the debuggers, z/OS routine versions.</summary>
    public enum ProviderFeature
    {
        StoredProcedureWithParameters,
        ProcedureVersions,
        DebuggingCreationOfProcedures,
        UNIFIED_DEBUGGER,
        SESSION_MANAGER,
        /// <summary>
        /// An alias with the same value as SESSION_MANAGER, so both names reach the same switch
        /// case.
        /// </summary>
        Feature_SessionManager = SESSION_MANAGER
    }

    /// <summary>The features of one connection's server.</summary>
    public class FeatureList
    {
        private VSConnection m_connection;

        internal FeatureList(VSConnection connection) { m_connection = connection; }

        public bool IsFeatureSupported(ProviderFeature feature)
        {
            // Platform is worked out from the connection's type on every call.
            DbPlatformName platform = m_connection.Platform;
            // StoredProcedureWithParameters holds on every platform and ProcedureVersions only on
            // z/OS. Every other feature, including UNIFIED_DEBUGGER and SESSION_MANAGER, holds
            // only on LUW, so an Informix connection answers false to them.
            switch (feature)
            {
                case ProviderFeature.StoredProcedureWithParameters:
                    return true;
                case ProviderFeature.ProcedureVersions:
                    return platform == DbPlatformName.ZOS;
                default:
                    return platform == DbPlatformName.LUW;
            }
        }
    }

    /// <summary>The named connection a VSConnection stands for.</summary>
    public class Core
    {
        /// <summary>
        /// Public fields that the VSConnection constructor fills from the DbConnection;
        /// ConnectionName reads and writes Name.
        /// </summary>
        public string Name;
        public string ConnString;
        public string InvariantName;
        /// <summary>
        /// The platform enum's name as text, such as "LUW" or "Informix"; GetXml writes it out as
        /// an attribute.
        /// </summary>
        public string DbPlatformName;

        public string ConnectionName
        {
            get { return Name; }
            set { Name = value; }
        }
    }

    /// <summary>A connection of the provider layer: the provider's DbConnection and what the package asks of it.</summary>
    public class VSConnection
    {
        public DbConnection DbConnectionInst { get; set; }
        public Core DataConn { get; private set; }
        public FeatureList ListOfFeatures { get; private set; }

        internal VSConnection(DbConnection connection, string invariantName)
        {
            DbConnectionInst = connection;
            // Core is a snapshot taken at construction; later changes to DbConnectionInst do not
            // update it.
            DataConn = new Core { Name = connection.Database, ConnString = connection.ConnectionString, InvariantName = invariantName };
            // Platform reads DbConnectionInst, so it must come after the assignment above.
            DataConn.DbPlatformName = Platform.ToString();
            ListOfFeatures = new FeatureList(this);
        }

        internal DbPlatformName Platform
        {
            // Every connection that is not an IfxConnection counts as LUW; only those two values
            // come out of this property.
            get { return DbConnectionInst is IfxConnection ? DbPlatformName.Informix : DbPlatformName.LUW; }
        }

        internal DbConnection Open()
        {
            // Only a Closed connection is opened; a connection in any other state is returned as
            // it is.
            if (DbConnectionInst.State == ConnectionState.Closed)
                DbConnectionInst.Open();
            return DbConnectionInst;
        }

        public bool IsFeatureSupported(ProviderFeature feature) { return ListOfFeatures.IsFeatureSupported(feature); }

        /// <summary>
        /// Made once for each VSConnection, so two VSConnections on the same server still get
        /// different identities.
        /// </summary>
        private readonly Guid m_connGuid = Guid.NewGuid();

        /// <summary>This connection's identity, naming the designer documents opened on it.</summary>
        public Guid GetConnGuid() { return m_connGuid; }

        /// <summary>
        /// Each read builds a new VSProc bound to this connection.
        /// </summary>
        public VSProc ProceduresFolderProvider { get { return new VSProc(this); } }

        public bool DebugOn
        {
            set
            {
                // Each provider has its own DebugOn property, so the setter casts to whichever
                // connection type is held.
                if (DbConnectionInst is IfxConnection)
                    ((IfxConnection)DbConnectionInst).DebugOn = value;
                else
                    ((DB2Connection)DbConnectionInst).DebugOn = value;
            }
        }

        /// <summary>The connection XML the debug settings carry (see db2vcxml.ConnectionXml).</summary>
        public string GetXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(ConnectionXml.Root);
            root.SetAttribute(ConnectionXml.Name, DataConn.Name);
            root.SetAttribute(ConnectionXml.InvariantName, DataConn.InvariantName);
            root.SetAttribute(ConnectionXml.Platform, DataConn.DbPlatformName);
            // Name, invariant name and platform go in attributes of the root, while the connection
            // string becomes the text of a child element, escaped as XML.
            root.AppendChild(doc.CreateElement(ConnectionXml.ConnectionString)).InnerText = DataConn.ConnString;
            doc.AppendChild(root);
            // The XML has no declaration, since none was added to the document.
            return doc.OuterXml;
        }

        public VSCommand CreateCommand(string sql) { return CreateCommand(sql, CommandType.Text); }

        public VSCommand CreateCommand(string sql, CommandType commandType)
        {
            // Open() runs first, so creating any command connects the underlying connection.
            DbCommand command = Open().CreateCommand();
            command.CommandText = sql;
            command.CommandType = commandType;
            return new VSCommand(command);
        }

        public DebuggerCommandBuilder GetDebuggerCommandBuilder() { return new DebuggerCommandBuilder(this); }

        /// <summary>
        /// Prepares a routine-debugger session: the commands that open and close it on the server, and the
        /// debugger daemon to use (none: the server's own debugger agent serves LUW).
        /// </summary>
        public void InitializeDebug(int sessionID, out VSCommand setSession, out VSCommand cleanupSession,
                                    out string daemonHost, out ushort daemonPort)
        {
            DebuggingSettings settings = new DebuggingSettings();
            settings.setConnectionXml(GetXml());
            // The command builder is chosen from settings built from this connection's own XML.
            db2vdbtk.CommandBuilder builder = db2vdbtk.CommandBuilderFactory.getCommandBuilder(settings);
            // The session commands run on the DB2 connection, opened here if it was closed.
            builder.setConnection((DB2Connection)Open());
            DB2Command init = builder.getInitSessionCommand();
            DB2Command kill = builder.getKillSessionCommand();
            // The same session id goes into the InPIPShmKey parameter of both commands as a
            // double; session 42 is stored as 42.0.
            init.Parameters[CPs.InPIPShmKey].Value = (double)sessionID;
            kill.Parameters[CPs.InPIPShmKey].Value = (double)sessionID;
            setSession = new VSCommand(init);
            cleanupSession = new VSCommand(kill);
            daemonHost = null;
            daemonPort = 0;
        }
    }

    public class VSProviderFactory
    {
        public VSProvider CreateProvider(string invariantName) { return new VSProvider(invariantName); }

        public VSConnection CreateConnection(string connectionString, string invariantName)
        {
            DbConnection connection = CreateProvider(invariantName).CreateDbConnection();
            connection.ConnectionString = connectionString;
            return new VSConnection(connection, invariantName);
        }
    }

    /// <summary>One of the two providers, by invariant name: IBM.Data.Informix, else IBM.Data.DB2.</summary>
    public class VSProvider
    {
        internal const string Informix = "IBM.Data.Informix";
        private string m_invariantName;

        internal VSProvider(string invariantName) { m_invariantName = invariantName; }

        public DbConnection CreateDbConnection()
        {
            // Only the exact, case-sensitive name "IBM.Data.Informix" gives an IfxConnection; any
            // other name gives a DB2Connection.
            return m_invariantName == Informix ? (DbConnection)new IfxConnection("") : new DB2Connection();
        }

        public VSConnection CreateConnection(DbConnection connection) { return new VSConnection(connection, m_invariantName); }
    }

    public class VSCommand
    {
        public DbCommand DbCommandInst { get; private set; }

        internal VSCommand(DbCommand command) { DbCommandInst = command; }

        /// <summary>
        /// Returns the count that ExecuteNonQuery reports from the provider.
        /// </summary>
        public int ExecuteCommand() { return DbCommandInst.ExecuteNonQuery(); }

        /// <summary>Reads every result set of a command's reader, each into a table of its own.</summary>
        internal static List<DataTable> ReadResultSets(DbDataReader reader)
        {
            List<DataTable> tables = new List<DataTable>();
            do
            {
                // A result set with no columns adds no table; inside a do-while, continue jumps to
                // the NextResult test, so the reader still moves on.
                if (reader.FieldCount == 0) continue;
                DataTable table = new DataTable();
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                // One buffer is reused for every row; Rows.Add copies the values into the new row,
                // so reusing it does not alter rows already added.
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
                tables.Add(table);
            } while (reader.NextResult());
            return tables;
        }
    }

    public class VSParameter
    {
        public DbParameter DbParameterInst { get; private set; }

        internal VSParameter(DbParameter parameter) { DbParameterInst = parameter; }
    }

    /// <summary>The parameter names of the unified debugger's client procedures.</summary>
    public static class VSParameterConst
    {
        /// <summary>
        /// The client commands' parameters carry these names, so callers set and read values by
        /// them.
        /// </summary>
        public const string HOST = "HOST";
        public const string PORT = "PORT";
        public const string REQUEST = "REQUEST";
        public const string REPLY = "REPLY";
        public const string XML_DATA = "XML_DATA";
        public const string BIN_DATA = "BIN_DATA";
    }
}
