/*
 * Holds session settings in one XmlDocument whose root gets one child element per setting, with
 * the value as its text. The private item/has/get/set/remove helpers do all the access. set
 * creates a child on first write and overwrites its text afterwards, and get returns null for an
 * absent one, so the has methods let a caller check before a typed getter parses. The connection
 * is kept as an imported element under Connection and read back for the connection string,
 * provider and platform, using the names in ConnectionXml.
 */
using System;
using System.Xml;

namespace IBM.Data.Tools.db2vcxml
{
    /// <summary>The platform of the database server a connection points at.</summary>
    public enum DbPlatformName { LUW, ZOS, Informix }

    /// <summary>The server version, where the debugger depends on it.</summary>
    public enum DbPlatformVersion { Unknown, ZOS81, ZOS91 }

    /// <summary>
    /// The parameters of one debug session. Each is a child element of the root, named after the item;
    /// asXML() hands the whole on to the debug engine and DebuggingSettings(xml) reads it back.
    /// </summary>
    public class DebuggingSettings
    {
        /// <summary>
        /// These static, writable defaults are shared by all instances; in this class only
        /// DefaultTraceLevel is read.
        /// </summary>
        public static long DefaultSessionTimeout = 60;
        public static long DefaultMaxVariableLength = 160;
        public static bool DefaultLogXML = false;
        public static ushort DefaultTraceLevel = 0;
        public static string DefaultDaemonHost = "";
        public static ushort DefaultDaemonPort = 4553;

        private const string Root = "DebuggingSettings";
        /// <summary>
        /// The parameterless constructor gives the document an empty root; the string constructor
        /// gives it whatever root the XML has.
        /// </summary>
        private XmlDocument m_doc = new XmlDocument();

        public DebuggingSettings()
        {
            m_doc.AppendChild(m_doc.CreateElement(Root));
        }

        /// <summary>
        /// The root name isn't checked, and items are found by child name under whatever root is
        /// present. Invalid XML throws an XmlException.
        /// </summary>
        public DebuggingSettings(string xml)
        {
            m_doc.XmlResolver = null;
            m_doc.LoadXml(xml);
        }

        /// <summary>
        /// Returns only the root element's markup, with no XML declaration.
        /// </summary>
        public string asXML() { return m_doc.DocumentElement.OuterXml; }

        public override string ToString() { return asXML(); }

        /// <summary>
        /// The indexer returns the first child with exactly that name, or null. If a name is
        /// repeated, reads and writes touch the first.
        /// </summary>
        private XmlElement item(string name) { return m_doc.DocumentElement[name]; }

        private bool has(string name) { return item(name) != null; }

        private string get(string name)
        {
            XmlElement e = item(name);
            return e == null ? null : e.InnerText;
        }

        /// <summary>
        /// Convert.ToString gives a bool as True or False and a number as its digits; for example,
        /// setDebuggerDaemonPort(4553) stores 4553, which getDebuggerDaemonPort parses back. A null
        /// value stores empty text, so a later get returns an empty string and not null.
        /// </summary>
        private void set(string name, object value)
        {
            XmlElement e = item(name);
            if (e == null)
                e = (XmlElement)m_doc.DocumentElement.AppendChild(m_doc.CreateElement(name));
            e.InnerText = Convert.ToString(value);
        }

        private void remove(string name)
        {
            XmlElement e = item(name);
            if (e != null)
                m_doc.DocumentElement.RemoveChild(e);
        }

        // The connection XML of VSConnection.GetXml(), kept whole under <Connection>.
        public void setConnectionXml(string connectionXml)
        {
            // The new XML is parsed first, so invalid input throws before the old Connection child
            // is removed.
            XmlDocument conn = new XmlDocument();
            conn.XmlResolver = null;
            conn.LoadXml(connectionXml);
            // Removing first keeps a single Connection child, so repeated calls replace the
            // connection instead of stacking copies.
            remove("Connection");
            XmlElement e = (XmlElement)m_doc.DocumentElement.AppendChild(m_doc.CreateElement("Connection"));
            // ImportNode with deep set to true copies the whole tree into this document, because a
            // node owned by another document can't be appended directly.
            e.AppendChild(m_doc.ImportNode(conn.DocumentElement, true));
        }

        private XmlElement connection()
        {
            XmlElement e = item("Connection");
            // FirstChild as XmlElement gives null when the first child is text or a comment, and
            // the readers below then act as if no connection were set.
            return e == null ? null : e.FirstChild as XmlElement;
        }

        public string getConnectionString()
        {
            XmlElement c = connection();
            // Returns null when there is no connection or it has no ConnectionString child; an
            // empty element gives an empty string.
            return c == null || c[ConnectionXml.ConnectionString] == null ? null : c[ConnectionXml.ConnectionString].InnerText;
        }

        public string getProviderName()
        {
            XmlElement c = connection();
            // The HasAttribute check makes a missing attribute return null, where GetAttribute
            // alone would give an empty string.
            return c == null || !c.HasAttribute(ConnectionXml.InvariantName) ? null : c.GetAttribute(ConnectionXml.InvariantName);
        }

        public void getPlatformNameAndVersion(out DbPlatformName name, out DbPlatformVersion version)
        {
            // These defaults apply when no connection is stored. On failure, TryParse sets its out
            // value to the enum's zero member (LUW, Unknown). For example, platform="ZOS" gives
            // ZOS, but "zos" or a missing attribute gives LUW, since the parse is case-sensitive.
            name = DbPlatformName.LUW;
            version = DbPlatformVersion.Unknown;
            XmlElement c = connection();
            if (c == null)
                return;
            Enum.TryParse(c.GetAttribute(ConnectionXml.Platform), out name);
            Enum.TryParse(c.GetAttribute(ConnectionXml.Version), out version);
        }

        public bool hasSessionID() { return has("SessionID"); }
        /// <summary>
        /// int.Parse throws when the item is absent (null) or not a number, so check hasSessionID
        /// first.
        /// </summary>
        public int getSessionID() { return int.Parse(get("SessionID")); }
        public void setSessionID(int value) { set("SessionID", value); }

        public bool hasStartEventName() { return has("StartEventName"); }
        public string getStartEventName() { return get("StartEventName"); }
        public void setStartEventName(string value) { set("StartEventName", value); }

        public bool hasStopEventName() { return has("StopEventName"); }
        public string getStopEventName() { return get("StopEventName"); }
        public void setStopEventName(string value) { set("StopEventName", value); }

        public bool hasThreadEndEventName() { return has("ThreadEndEventName"); }
        public string getThreadEndEventName() { return get("ThreadEndEventName"); }

        public bool hasDebuggerDaemonHost() { return has("DebuggerDaemonHost"); }
        public string getDebuggerDaemonHost() { return get("DebuggerDaemonHost"); }
        public void setDebuggerDaemonHost(string value) { set("DebuggerDaemonHost", value); }
        public void removeDebuggerDaemonHost() { remove("DebuggerDaemonHost"); }

        public bool hasDebuggerDaemonPort() { return has("DebuggerDaemonPort"); }
        /// <summary>
        /// ushort.Parse throws an OverflowException for values outside 0 to 65535.
        /// </summary>
        public ushort getDebuggerDaemonPort() { return ushort.Parse(get("DebuggerDaemonPort")); }
        public void setDebuggerDaemonPort(ushort value) { set("DebuggerDaemonPort", value); }
        public void removeDebuggerDaemonPort() { remove("DebuggerDaemonPort"); }

        public string AlternateHost
        {
            get { return get("AlternateHost"); }
            set { set("AlternateHost", value); }
        }

        public void setSessionTimeout(long value) { set("SessionTimeout", value); }
        public void setMaxVariableLength(long value) { set("MaxVariableLength", value); }
        public void setLogXML(bool value) { set("LogXML", value); }

        /// <summary>
        /// DefaultTraceLevel (0) is used only when the item is absent; an item that is present but
        /// has empty text still throws.
        /// </summary>
        public ushort getTraceLevel() { return has("TraceLevel") ? ushort.Parse(get("TraceLevel")) : DefaultTraceLevel; }
        public void setTraceLevel(ushort value) { set("TraceLevel", value); }

        public string getSessionManagerConnectionString() { return get("SessionManagerConnectionString"); }
        public void setSessionManagerConnectionString(string value) { set("SessionManagerConnectionString", value); }

        public void setImplementationName(string value) { set("ImplementationName", value); }
        public void setMode(string value) { set("Mode", value); }
        public void setDebugInfoString(string value) { set("DebugInfo", value); }
        public void setDebuggerName(string value) { set("DebuggerName", value); }
        public void setProcessID(string value) { set("ProcessID", value); }
        public void setThreadID(string value) { set("ThreadID", value); }

        public void setRoutineName(string value) { set("RoutineName", value); }
        public void setRoutineSchema(string value) { set("RoutineSchema", value); }
        /// <summary>
        /// Missing items join as empty strings: with only RoutineName=P set, the result is ".P".
        /// </summary>
        public string getRoutineNameAndSchema() { return get("RoutineSchema") + "." + get("RoutineName"); }

        public bool hasVersion() { return has("Version"); }
        public string getVersion() { return get("Version"); }
        public void setVersion(string value) { set("Version", value); }

        public bool hasClientID() { return has("ClientID"); }
        public string getClientID() { return get("ClientID"); }
        public void setClientID(string value) { set("ClientID", value); }

        public bool hasConnectionID() { return has("ConnectionID"); }
        public string getConnectionID() { return get("ConnectionID"); }
        public void setConnectionID(string value) { set("ConnectionID", value); }

        public bool hasConnectionPoolName() { return has("ConnectionPoolName"); }
        public string getConnectionPoolName() { return get("ConnectionPoolName"); }
        public void setConnectionPoolName(string value) { set("ConnectionPoolName", value); }

        public bool hasTransactionName() { return has("TransactionName"); }
        public string getTransactionName() { return get("TransactionName"); }
        public void setTransactionName(string value) { set("TransactionName", value); }
    }

    /// <summary>The names in the connection XML that VSConnection.GetXml() writes and the settings read.</summary>
    internal static class ConnectionXml
    {
        public const string Root = "Connection";
        public const string Name = "name";
        public const string InvariantName = "invariantName";
        public const string Platform = "platform";
        public const string Version = "version";
        public const string ConnectionString = "ConnectionString";
    }
}
