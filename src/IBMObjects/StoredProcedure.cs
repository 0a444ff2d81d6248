using System;
using System.Collections;
using System.Xml;
using IBM.Data.Tools.Provider.Common;

namespace IBM.Data.Tools.IBMObjects
{
    /// <summary>
    /// A routine of a connection, as its description XML gives it (Provider.Common.VSProc:
    /// &lt;coll&gt;&lt;schema/&gt;&lt;name/&gt;&lt;specificName/&gt;&lt;prop/&gt;&lt;parm name= ordinal= mode= type=/&gt;...&lt;text/&gt;&lt;/coll&gt;).
    /// </summary>
    public class StoredProcedure
    {
        private readonly Core m_connection;
        private XmlDocument m_xml;

        public StoredProcedure(Core connection)
        {
            m_connection = connection;
        }

        public void SetXML(string xml)
        {
            m_xml = new XmlDocument();
            m_xml.XmlResolver = null;
            m_xml.LoadXml(xml);
        }

        public string Name { get { return Value("/coll/name"); } }

        /// <summary>The routine's source, as the designer shows it.</summary>
        public string Text { get { return Value("/coll/text"); } }

        public string SignatureId { get; private set; }

        public void SetSignatureId(string signatureId) { SignatureId = signatureId; }

        /// <summary>The parameters keyed by their ordinal, from 1.</summary>
        public SortedList GetParameters()
        {
            SortedList parameters = new SortedList();
            foreach (XmlElement parm in m_xml.SelectNodes("/coll/parm"))
            {
                parameters.Add(int.Parse(parm.GetAttribute("ordinal")), new Param(m_connection, parm.GetAttribute("type")));
            }
            return parameters;
        }

        private string Value(string xpath)
        {
            XmlNode node = m_xml == null ? null : m_xml.SelectSingleNode(xpath);
            return node == null ? null : node.InnerText;
        }
    }

    /// <summary>A routine parameter: its SQL type on its connection.</summary>
    public class Param
    {
        private readonly Core m_connection;
        private readonly string m_typeName;

        internal Param(Core connection, string typeName)
        {
            m_connection = connection;
            m_typeName = typeName;
        }

        public VSConnection GetConnection()
        {
            return new VSProviderFactory().CreateConnection(m_connection.ConnString, m_connection.InvariantName);
        }

        public string DataType { get { return m_typeName; } }

        public string GetTypeName() { return m_typeName; }
    }

    /// <summary>A script on a connection, as the script view is handed it.</summary>
    public class ScriptObj
    {
        public string ScriptText { get; set; }

        public Core Parent { get; set; }
    }
}
