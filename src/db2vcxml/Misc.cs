/*
 * Keeps the debugger's shared names and its per-user settings store. The names are XPaths into
 * command replies, request names and procedure-parameter names. SessionManagerSettings holds each
 * setting as an attribute of the root element of SessionManager.xml in the user's Debugger
 * application-data folder. Every read loads the file again, and every write loads, changes and
 * saves the whole document, so nothing is cached between calls.
 */
using System;
using System.IO;
using System.Xml;

namespace IBM.Data.Tools.db2vcxml
{
    /// <summary>
    /// Element names and XPaths of the unified debugger's session requests and of the replies of its procedures
    /// (&lt;dbgr_CommandReply rc="N"&gt;&lt;Error&gt;...&lt;/Error&gt;&lt;/dbgr_CommandReply&gt;).
    /// </summary>
    public static class Tag
    {
        public const string SESSION_INITIALIZE = "dbgr_SessionInitialize";
        /// <summary>
        /// Absolute paths: they match only when dbgr_CommandReply is the document's root element.
        /// </summary>
        public const string RETURN_CODE = "/dbgr_CommandReply/@rc";
        public const string RETURN_INFO = "/dbgr_CommandReply/@rcInfo";
        public const string ERROR = "/dbgr_CommandReply/Error";
    }

    /// <summary>Attribute names of the unified debugger's session requests.</summary>
    public static class Attr
    {
        public const string CLIENTID = "clientID";
    }

    public static class FileUtil
    {
        /// <summary>The user's application-data folder of the debugger.</summary>
        public static string getAppDataLocation()
        {
            // Only builds the path; SessionManagerSettings.set creates the folder before its first
            // save.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Debugger");
        }
    }

    /// <summary>The session-manager configuration of the user, kept in an XML file in the application-data folder.</summary>
    public static class SessionManagerSettings
    {
        private static string file { get { return Path.Combine(FileUtil.getAppDataLocation(), "SessionManager.xml"); } }

        /// <summary>
        /// Answers "" both when the file is missing and when the attribute is absent, since
        /// XmlElement.GetAttribute gives "" for a missing attribute; a file that isn't well-formed
        /// XML makes Load throw.
        /// </summary>
        private static string get(string name)
        {
            if (!File.Exists(file))
                return "";
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement.GetAttribute(name);
        }

        private static void set(string name, string value)
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(file))
                doc.Load(file);
            else
            {
                // First write: create the folder and a bare SessionManager root element, which
                // Save then writes along with the new attribute.
                Directory.CreateDirectory(FileUtil.getAppDataLocation());
                doc.AppendChild(doc.CreateElement("SessionManager"));
            }
            // Null is stored as "", so it reads back the same as an unset value.
            doc.DocumentElement.SetAttribute(name, value ?? "");
            doc.Save(file);
        }

        private static ushort port()
        {
            ushort result;
            // Falls back to DebuggingSettings.DefaultDaemonPort when Port is missing, empty or not
            // a whole number from 0 to 65535; for example "70000" fails TryParse.
            return ushort.TryParse(get("Port"), out result) ? result : DebuggingSettings.DefaultDaemonPort;
        }

        public static void getConnectionName(out string name) { name = get("ConnectionName"); }
        public static void setConnectionName(string name) { set("ConnectionName", name); }
        public static void getPort(out ushort value) { value = port(); }
        public static void setPort(ushort value) { set("Port", value.ToString()); }
        public static void getDebugDaemonHost(out string host) { host = get("DebugDaemonHost"); }
        public static void setDebugDaemonHost(string host) { set("DebugDaemonHost", host); }
        /// <summary>
        /// Reads the same Port attribute as getPort, so setPort sets the value both of them answer.
        /// </summary>
        public static void getDebugDaemonPort(out ushort value) { value = port(); }
    }
}

namespace IBM.Data.Tools.db2vcxml
{
    /// <summary>The parameter names of the routine debugger's session procedures (db2vdbtk.CommandBuilder).</summary>
    public static class CPs
    {
        public const string InPIPShmKey = "InPIPShmKey";
        public const string InPIPTimeOut = "InPIPTimeOut";
        public const string InPIXmlData = "InPIXmlData";
        public const string InPIBinData = "InPIBinData";
        public const string OUTPXmlData = "OUTPXmlData";
        public const string OUTPBinData = "OUTPBinData";
        public const string OUTPIRcMessages = "OUTPIRcMessages";
        public const string OUTPIRC = "OUTPIRC";
        /// <summary>
        /// Name of the integer ReturnValue parameter that CommandBuilder.Call appends last to every
        /// command.
        /// </summary>
        public const string RETURN = "RETURN";
    }
}
