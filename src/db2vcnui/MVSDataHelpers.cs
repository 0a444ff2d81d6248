/*
 * Looks up Server Explorer connections through the DataExplorerConnectionManager and
 * DataProviderManager services. A provider name resolves to a provider Guid. Connections are
 * matched on that Guid and on a connection string compared key by key with Password and PWD
 * removed, so a string without its password still finds the stored connection, whose full string
 * can then be copied back. Name lookups walk the connections by display name. Each method reports
 * success as a bool, and out values stay null or empty on failure.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Xml;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Provider.Common;
using Microsoft.VisualStudio.Data;

namespace IBM.Data.Tools.db2vcnui
{
    /// <summary>
    /// Server Explorer's data connections as the package needs them: a connection by name, the name and stored
    /// password of a connection string, the providers by invariant name.
    /// </summary>
    public static class MVSDataHelpers
    {
        /// <summary>
        /// This is a linear search of the registered providers by Name, which this class treats as
        /// the invariant name, and the first match wins. A null manager or no match leaves
        /// Guid.Empty and returns false.
        /// </summary>
        public static bool ProviderGuidFromProviderName(DataProviderManager providerManager, string providerName, out Guid providerGuid)
        {
            providerGuid = Guid.Empty;
            if (providerManager == null)
                return false;
            foreach (DataProvider provider in providerManager.GetDataProviders())
            {
                if (provider.Name == providerName)
                {
                    providerGuid = provider.Guid;
                    return true;
                }
            }
            return false;
        }

        /// <summary>The Server Explorer connection of the provider whose connection string, password aside, is the one given.</summary>
        public static bool FindDataExplorerConnection(DataExplorerConnectionManager connectionManager, DataConnectionFactory connectionFactory,
                                                      Guid providerGuid, string connectionString, out DataExplorerConnection connection)
        {
            connection = null;
            // A missing manager or string counts as a plain miss instead of an exception.
            if (connectionManager == null || connectionString == null)
                return false;
            // The wanted string is parsed once outside the loop, and each candidate's string is
            // parsed and stripped the same way.
            DbConnectionStringBuilder wanted = WithoutPassword(connectionString);
            foreach (DataExplorerConnection candidate in connectionManager)
            {
                // EquivalentTo compares the key/value sets regardless of order and key case. For
                // example, "Database=SAMPLE;UID=u;PWD=x" matches "uid=u;Database=SAMPLE" once PWD
                // is dropped. The first matching connection wins.
                if (candidate.Provider == providerGuid && WithoutPassword(candidate.Connection.ConnectionString).EquivalentTo(wanted))
                {
                    connection = candidate;
                    return true;
                }
            }
            return false;
        }

        /// <summary>The Server Explorer connection of the provider named whose connection string, password aside, is the one given.</summary>
        public static bool FindDataExplorerConnection(DataProviderManager providerManager, DataExplorerConnectionManager connectionManager,
                                                      DataConnectionFactory connectionFactory, string providerName, string connectionString,
                                                      out DataExplorerConnection connection)
        {
            Guid providerGuid;
            connection = null;
            // This short-circuits: an unknown provider name skips the connection search, and
            // connection stays null.
            return ProviderGuidFromProviderName(providerManager, providerName, out providerGuid)
                && FindDataExplorerConnection(connectionManager, connectionFactory, providerGuid, connectionString, out connection);
        }

        /// <summary>The view hierarchy of the Server Explorer connection that a provider connection stands for.</summary>
        public static bool s_GetDataViewHierarchy(DataProviderManager providerManager, DataExplorerConnectionManager connectionManager,
                                                  DataConnectionFactory connectionFactory, VSConnection vsConnection, out DataViewHierarchyAccessor viewHierarchy)
        {
            DataExplorerConnection connection;
            viewHierarchy = null;
            // The provider connection's invariant name and connection string select the Server
            // Explorer entry. An accessor is built only for a found entry.
            if (!FindDataExplorerConnection(providerManager, connectionManager, connectionFactory, vsConnection.DataConn.InvariantName,
                                            vsConnection.DataConn.ConnString, out connection))
                return false;
            viewHierarchy = new DataViewHierarchyAccessor(connection);
            return true;
        }

        /// <summary>Gives a connection string the password Server Explorer keeps for its connection.</summary>
        public static bool ConnectionStringWithPasswordFromConnectionStringWithoutPassword(DataExplorerConnectionManager connectionManager,
                                                      DataProviderManager providerManager, DataConnectionFactory connectionFactory,
                                                      string providerName, ref string connectionString)
        {
            DataExplorerConnection connection;
            if (!FindDataExplorerConnection(providerManager, connectionManager, connectionFactory, providerName, connectionString, out connection))
                return false;
            // The string is replaced with the stored connection's ConnectionString, unlike the
            // DisplayConnectionString that the name lookup returns. On a miss the ref argument is
            // left unchanged.
            connectionString = connection.Connection.ConnectionString;
            return true;
        }

        /// <summary>The provider and the connection string (without password) of a Server Explorer connection.</summary>
        public static bool ConnectionStringFromConnectionName(DataConnectionFactory connectionFactory, DataExplorerConnectionManager connectionManager,
                                                      DataProviderManager providerManager, string connectionName,
                                                      out string invariantName, out string connectionString)
        {
            invariantName = null;
            connectionString = null;
            if (connectionManager == null || providerManager == null)
                return false;
            foreach (DataExplorerConnection connection in connectionManager)
            {
                // The display-name match is exact and case-sensitive, and the first match decides.
                // If that connection's provider isn't registered, the lookup fails instead of
                // searching on.
                if (connection.DisplayName == connectionName)
                {
                    DataProvider provider = providerManager.GetDataProvider(connection.Provider);
                    if (provider == null)
                        return false;
                    invariantName = provider.Name;
                    // The display form is returned, which is the form that the password-restoring
                    // lookup takes as input.
                    connectionString = connection.Connection.DisplayConnectionString;
                    return true;
                }
            }
            return false;
        }

        public static bool s_GetDataConnectionInformation(DataConnectionFactory connectionFactory, DataExplorerConnectionManager connectionManager,
                                                      DataProviderManager providerManager, string connectionName,
                                                      out string invariantName, out string connectionString)
        {
            return ConnectionStringFromConnectionName(connectionFactory, connectionManager, providerManager, connectionName, out invariantName, out connectionString);
        }

        /// <summary>The connection string (with its password) and the provider of a Server Explorer connection.</summary>
        public static bool getServerNameAndConnString(DataConnectionFactory connectionFactory, DataExplorerConnectionManager connectionManager,
                                                      DataProviderManager providerManager, string connectionName,
                                                      out string connectionString, out string serverName)
        {
            // There are two steps: the name gives the provider and display string, then that
            // string is matched back to fetch the full one. serverName receives the provider
            // invariant name and is passed on as the provider name. If the second step fails,
            // connectionString keeps the display string while the method returns false.
            return ConnectionStringFromConnectionName(connectionFactory, connectionManager, providerManager, connectionName, out serverName, out connectionString)
                && ConnectionStringWithPasswordFromConnectionStringWithoutPassword(connectionManager, providerManager, connectionFactory, serverName, ref connectionString);
        }

        /// <summary>Whether Server Explorer holds a connection of the provider with the connection string given.</summary>
        public static bool selectExistingSolnConnection(DataExplorerConnectionManager connectionManager, DataProviderManager providerManager,
                                                        DataConnectionFactory connectionFactory, string connectionString, ref string serverName)
        {
            DataExplorerConnection connection;
            // serverName is used as the provider name here; it is passed by ref but not changed.
            return FindDataExplorerConnection(providerManager, connectionManager, connectionFactory, serverName, connectionString, out connection);
        }

        /// <summary>Gives the connection string in a connection XML (db2vcxml.ConnectionXml) its stored password.</summary>
        public static bool CorrectConnectionStringInConnectionXml(DataExplorerConnectionManager connectionManager, DataProviderManager providerManager,
                                                                  DataConnectionFactory connectionFactory, ref string connectionXml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading fetches no external resources such as a DTD.
            doc.XmlResolver = null;
            // Malformed XML throws from LoadXml instead of returning false.
            doc.LoadXml(connectionXml);
            XmlElement root = doc.DocumentElement;
            // The indexer finds the first child element named ConnectionString. XML without one
            // fails and connectionXml is left unchanged.
            XmlElement connectionString = root[ConnectionXml.ConnectionString];
            if (connectionString == null)
                return false;
            string text = connectionString.InnerText;
            if (!ConnectionStringWithPasswordFromConnectionStringWithoutPassword(connectionManager, providerManager, connectionFactory,
                                                                                 root.GetAttribute(ConnectionXml.InvariantName), ref text))
                return false;
            connectionString.InnerText = text;
            // The whole document is serialized again, so the caller's string now carries the full
            // connection string.
            connectionXml = doc.OuterXml;
            return true;
        }

        public static bool GetViewHierarchy(DataProviderManager providerManager, DataExplorerConnectionManager connectionManager,
                                            DataConnectionFactory connectionFactory, VSConnection connection, out DataViewHierarchyAccessor hierarchy)
        {
            return s_GetDataViewHierarchy(providerManager, connectionManager, connectionFactory, connection, out hierarchy);
        }

        /// <summary>The names of the Server Explorer connections of the providers given.</summary>
        public static bool GetAllConnectionNames(DataExplorerConnectionManager connectionManager, DataProviderManager providerManager,
                                                 string[] invariantNames, out List<string> connectionNames)
        {
            connectionNames = new List<string>();
            if (connectionManager == null || providerManager == null)
                return false;
            foreach (DataExplorerConnection connection in connectionManager)
            {
                DataProvider provider = providerManager.GetDataProvider(connection.Provider);
                // Connections whose provider isn't registered are skipped. Provider names are
                // compared exactly against the wanted invariant names, and repeated display names
                // are kept.
                if (provider != null && Array.IndexOf(invariantNames, provider.Name) >= 0)
                    connectionNames.Add(connection.DisplayName);
            }
            // Returns true even when nothing matched; the list is then empty, never null.
            return true;
        }

        private static DbConnectionStringBuilder WithoutPassword(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            // Remove ignores key case and does nothing for an absent key, so both spellings are
            // dropped in any case.
            builder.Remove("Password");
            builder.Remove("PWD");
            return builder;
        }
    }
}
