using System.Xml;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Provider.Common;

namespace IBM.Data.Tools.db2vcmui.nongui.utilities
{
    public static class XmlObjectUtil
    {
        /// <summary>The connection a designer works on, in the connection XML's form (without the connection string).</summary>
        public static XmlDocument CreateXmlDocument(Core connection)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(ConnectionXml.Root);
            root.SetAttribute(ConnectionXml.Name, connection.Name);
            root.SetAttribute(ConnectionXml.InvariantName, connection.InvariantName);
            root.SetAttribute(ConnectionXml.Platform, connection.DbPlatformName);
            doc.AppendChild(root);
            return doc;
        }
    }
}
