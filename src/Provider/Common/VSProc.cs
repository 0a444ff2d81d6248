/*
 * Exposes a connection's routines as XML built from the DB2 catalog. Load runs two queries with
 * bound parameters. The first reads one SYSCAT.ROUTINES row matched by schema and specific name,
 * or by routine name on Informix. The second reads that routine's SYSCAT.ROUTINEPARMS rows by
 * ordinal, and the results are assembled into the <coll> document that StoredProcedure reads. The
 * Describe-based methods return that document as text, and GetRoutineSource writes its text
 * element to a temporary .sql file and registers that file.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Xml;
using IBM.Data.Tools.IBMObjects;

namespace IBM.Data.Tools.Provider.Common
{
    /// <summary>A folder of server objects of one connection.</summary>
    public class VSDbProviderObjectBase
    {
        public VSConnection VsConnectionInst { get; private set; }

        internal VSDbProviderObjectBase(VSConnection connection) { VsConnectionInst = connection; }

        /// <summary>Runs a script; null when it ran, else what went wrong.</summary>
        public string ExecuteScript(string script)
        {
            try
            {
                // Only DbException is caught and turned into its message; any other exception
                // reaches the caller.
                VsConnectionInst.CreateCommand(script).ExecuteCommand();
                return null;
            }
            catch (DbException e)
            {
                return e.Message;
            }
        }
    }

    public abstract class VSProviderObject<T> : VSDbProviderObjectBase
    {
        internal VSProviderObject(VSConnection connection) : base(connection) { }

        public abstract string GetRoutineSource(string schema, string specificName, string name);
    }

    /// <summary>The procedures of a connection, described from the server's catalog (SYSCAT.ROUTINES, SYSCAT.ROUTINEPARMS).</summary>
    public class VSProc : VSProviderObject<IProcedure>
    {
        internal VSProc(VSConnection connection) : base(connection) { }

        /// <summary>
        /// Informix routines are looked up by routine name, and those on any other platform by
        /// specific name.
        /// </summary>
        public bool SupportsSpecificName() { return VsConnectionInst.Platform != db2vcxml.DbPlatformName.Informix; }

        /// <summary>The command that sets the routine version of the session, where the server has versions.</summary>
        public VSCommand GetSetCurrentRoutineVersion(string version)
        {
            // Returns null rather than a command when the server has no routine versions.
            if (!VsConnectionInst.IsFeatureSupported(ProviderFeature.ProcedureVersions))
                return null;
            // The version is bound to the ? marker as a parameter, not joined into the SQL text.
            VSCommand command = VsConnectionInst.CreateCommand("SET CURRENT ROUTINE VERSION = ?");
            command.DbCommandInst.Parameters.Add(Parameter(command, version));
            return command;
        }

        /// <summary>The versions of a routine; the catalog keeps none.</summary>
        public string DeriveVersions(string schema, string name) { return null; }

        public string GetXmlDbObjectDetails(string schema, string name) { return Describe(schema, name, false); }

        public string GetXmlDbObjectDetailsDeep(string schema, string name) { return Describe(schema, name, true); }

        public string GetXmlIdsDbObjectDetailsDeep(string schema, string name, string version) { return Describe(schema, name, true); }

        /// <summary>Writes the routine's source to a local file and gives its path, null when there is no such routine.</summary>
        public override string GetRoutineSource(string schema, string specificName, string name)
        {
            // Loaded deep so that the document has a text element to write out.
            XmlDocument doc = Load(schema, SupportsSpecificName() ? specificName : name, true);
            if (doc == null)
                return null;
            // The file is named schema.specificName.sql in the temp folder; schema "ADMIN" with
            // specific name "SQL1" gives ADMIN.SQL1.sql, and fetching the same routine again
            // overwrites it.
            string file = Path.Combine(Path.GetTempPath(), schema + "." + doc.SelectSingleNode("/coll/specificName").InnerText + ".sql");
            File.WriteAllText(file, doc.SelectSingleNode("/coll/text").InnerText);
            // The routine's XML root is passed to the project model together with the file path.
            db2vmdlx.ProjectModel.Add(file, doc.DocumentElement);
            return file;
        }

        private string Describe(string schema, string name, bool deep)
        {
            XmlDocument doc = Load(schema, name, deep);
            return doc == null ? null : doc.OuterXml;
        }

        private static DbParameter Parameter(VSCommand command, object value)
        {
            DbParameter p = command.DbCommandInst.CreateParameter();
            p.Value = value;
            return p;
        }

        // <coll><schema/><name/><specificName/><prop language= parmCount= resultSets=/><parm name= ordinal= mode= type=/>...<text/></coll>
        private XmlDocument Load(string schema, string name, bool deep)
        {
            // Makes the same choice as SupportsSpecificName: on Informix the match is against
            // ROUTINENAME.
            string column = SupportsSpecificName() ? "SPECIFICNAME" : "ROUTINENAME";
            VSCommand command = VsConnectionInst.CreateCommand(
                "SELECT ROUTINESCHEMA, ROUTINENAME, SPECIFICNAME, LANGUAGE, PARM_COUNT, RESULT_SETS, TEXT FROM SYSCAT.ROUTINES " +
                "WHERE ROUTINESCHEMA = ? AND " + column + " = ?");
            // Both keys are upper-cased with the invariant culture before binding, so "myproc" is
            // searched for as "MYPROC".
            command.DbCommandInst.Parameters.Add(Parameter(command, schema.ToUpperInvariant()));
            command.DbCommandInst.Parameters.Add(Parameter(command, name.ToUpperInvariant()));
            XmlDocument doc = new XmlDocument();
            XmlElement coll = doc.CreateElement("coll");
            string specificName;
            using (DbDataReader r = command.DbCommandInst.ExecuteReader())
            {
                // No row means no routine, so the method returns null and the parameter query
                // never runs; if several rows match, only the first is read.
                if (!r.Read())
                    return null;
                coll.AppendChild(doc.CreateElement("schema")).InnerText = r.GetString(0);
                coll.AppendChild(doc.CreateElement("name")).InnerText = r.GetString(1);
                // Kept past the reader so the second query looks up parameters by the catalog's
                // own specific name rather than by the caller's input.
                specificName = r.GetString(2);
                coll.AppendChild(doc.CreateElement("specificName")).InnerText = specificName;
                XmlElement prop = (XmlElement)coll.AppendChild(doc.CreateElement("prop"));
                prop.SetAttribute("language", r.GetString(3));
                // Numeric columns go through Convert.ToString, so their exact type does not
                // matter, and a database null gives an empty string.
                prop.SetAttribute("parmCount", Convert.ToString(r.GetValue(4)));
                prop.SetAttribute("resultSets", Convert.ToString(r.GetValue(5)));
                // Without deep the document has no text element, which is why GetRoutineSource
                // always loads deep.
                if (deep)
                    coll.AppendChild(doc.CreateElement("text")).InnerText = r.GetString(6);
            }
            command = VsConnectionInst.CreateCommand(
                "SELECT PARMNAME, ORDINAL, ROWTYPE, TYPENAME FROM SYSCAT.ROUTINEPARMS " +
                "WHERE ROUTINESCHEMA = ? AND SPECIFICNAME = ? ORDER BY ORDINAL");
            command.DbCommandInst.Parameters.Add(Parameter(command, schema.ToUpperInvariant()));
            command.DbCommandInst.Parameters.Add(Parameter(command, specificName));
            using (DbDataReader r = command.DbCommandInst.ExecuteReader())
            {
                // ORDER BY ORDINAL makes the parm elements appear in ordinal order; a routine with
                // no parameters gets none.
                while (r.Read())
                {
                    XmlElement parm = (XmlElement)coll.AppendChild(doc.CreateElement("parm"));
                    parm.SetAttribute("name", r.GetString(0));
                    parm.SetAttribute("ordinal", Convert.ToString(r.GetValue(1)));
                    parm.SetAttribute("mode", Convert.ToString(r.GetValue(2)));
                    parm.SetAttribute("type", r.GetString(3));
                }
            }
            // The root is attached last, after both readers have closed.
            doc.AppendChild(coll);
            return doc;
        }
    }
}
