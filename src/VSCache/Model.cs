/*
 * Answers catalog questions from one shared instance: GetVSServerObject asks SYSCAT.ROUTINES for a
 * routine's specific name and wraps it in a small XML document, and GetConnectionInfoString turns
 * a Server Explorer connection name into connection XML.
 */
using System.Data.Common;
using System.Xml;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.db2vcnui;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Shell;
using IBM.Data.Tools.Debugger.Tools;

namespace IBM.Data.Tools.VSCache
{
    /// <summary>The catalog cache: server objects described as XML, read from the server's catalog.</summary>
    public class Model
    {
        /// <summary>
        /// Built once at type initialization; createMaster hands back this same instance on every
        /// call.
        /// </summary>
        private static readonly Model s_master = new Model();

        public static Model createMaster() { return s_master; }

        /// <summary>A routine of the procedures folder as &lt;coll&gt; holding its catalog row (&lt;specificName&gt;);
        /// null when the catalog has no such routine.</summary>
        public string GetVSServerObject(VSProc procedures, string schema, string name)
        {
            // Name is compared with both SPECIFICNAME and ROUTINENAME, so either form finds the
            // routine; if several rows match, ExecuteScalar keeps the first row's value.
            VSCommand command = procedures.VsConnectionInst.CreateCommand(
                "SELECT SPECIFICNAME FROM SYSCAT.ROUTINES WHERE ROUTINESCHEMA = ? AND (SPECIFICNAME = ? OR ROUTINENAME = ?)");
            // Markers are positional, so values go in the order schema, name, name to line up with
            // the three markers.
            foreach (string value in new[] { schema, name, name })
            {
                DbParameter parameter = command.DbCommandInst.CreateParameter();
                parameter.Value = value;
                command.DbCommandInst.Parameters.Add(parameter);
            }
            // No row gives null and a NULL column gives DBNull, which the as cast also turns into
            // null.
            string specificName = command.DbCommandInst.ExecuteScalar() as string;
            if (specificName == null) return null;
            XmlDocument document = new XmlDocument();
            XmlElement coll = document.CreateElement("coll");
            coll.AppendChild(document.CreateElement("specificName")).InnerText = specificName;
            document.AppendChild(coll);
            // For specific name P1 the result is <coll><specificName>P1</specificName></coll>;
            // InnerText escapes XML characters in the name.
            return document.OuterXml;
        }

        /// <summary>The connection XML (VSConnection.GetXml) of the Server Explorer connection of that name.</summary>
        public string GetConnectionInfoString(string connectionName)
        {
            string connectionString, invariantName;
            if (!MVSDataHelpers.getServerNameAndConnString((DataConnectionFactory)Package.GetGlobalService(typeof(DataConnectionFactory)),
                    (DataExplorerConnectionManager)Package.GetGlobalService(typeof(DataExplorerConnectionManager)),
                    (DataProviderManager)Package.GetGlobalService(typeof(DataProviderManager)), connectionName, out connectionString, out invariantName))
                throw new VSCacheException(connectionName);
            return new VSProviderFactory().CreateConnection(connectionString, invariantName).GetXml();
        }
    }
}
