// Stands in for Server Explorer's data-connection services (Visual Studio's Microsoft.VisualStudio.Data assembly:
// DataExplorerConnectionManager, DataProviderManager, DataConnectionFactory and their objects), members the package
// calls only. Server Explorer's connections are read from a small file: the path in the VSHOST_CONNECTIONS environment
// variable, else connections.txt beside the exe; one connection a line, "name, provider invariant name, connection
// string" (blank lines and lines starting with # are skipped). A provider is registered for each invariant name the
// file names. The classes carry the real services' GUIDs, under which the host offers them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.VisualStudio.Data
{
    /// <summary>A registered data provider: its GUID and its ADO.NET invariant name.</summary>
    public class DataProvider
    {
        internal DataProvider(string invariantName)
        {
            Name = invariantName;
            // A provider's GUID follows from its name (MD5, RFC 4122 version 3), so it is the same in every run.
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(invariantName));
            hash[7] = (byte)((hash[7] & 0x0F) | 0x30);
            hash[8] = (byte)((hash[8] & 0x3F) | 0x80);
            Guid = new Guid(hash);
        }

        public Guid Guid { get; private set; }

        public string Name { get; private set; }
    }

    /// <summary>A connection to a data source through a provider.</summary>
    public class DataConnection
    {
        private readonly string m_connectionString;

        internal DataConnection(Guid provider, string connectionString)
        {
            Provider = provider;
            m_connectionString = connectionString;
        }

        public Guid Provider { get; private set; }

        /// <summary>The connection string as shown to the user: without its password.</summary>
        public string DisplayConnectionString
        {
            get
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = m_connectionString;
                builder.Remove("Password");
                builder.Remove("PWD");
                return builder.ConnectionString;
            }
        }

        /// <summary>The connection string with the password Server Explorer keeps.</summary>
        public string ConnectionString { get { return m_connectionString; } }
    }

    /// <summary>A named connection in Server Explorer.</summary>
    public class DataExplorerConnection
    {
        internal DataExplorerConnection(string displayName, DataConnection connection)
        {
            DisplayName = displayName;
            Connection = connection;
        }

        public string DisplayName { get; private set; }

        public Guid Provider { get { return Connection.Provider; } }

        public DataConnection Connection { get; private set; }
    }

    /// <summary>The data view of a Server Explorer connection, as designers are given it.</summary>
    public class DataViewHierarchyAccessor
    {
        public DataViewHierarchyAccessor(DataExplorerConnection connection)
        {
            ExplorerConnection = connection;
        }

        public DataExplorerConnection ExplorerConnection { get; private set; }

        public DataConnection Connection { get { return ExplorerConnection.Connection; } }
    }

    /// <summary>Server Explorer's connections, read from the connections file.</summary>
    [Guid("D8D207DA-64EB-4b46-9740-282F5F458B22")]
    public class DataExplorerConnectionManager : ICollection
    {
        private readonly List<DataExplorerConnection> m_connections = new List<DataExplorerConnection>();

        public DataExplorerConnectionManager() : this(ConnectionsFile.Path) { }

        public DataExplorerConnectionManager(string path)
        {
            foreach (string[] entry in ConnectionsFile.Read(path))
            {
                Guid provider = new DataProvider(entry[1]).Guid;
                m_connections.Add(new DataExplorerConnection(entry[0], new DataConnection(provider, entry[2])));
            }
        }

        public int Count { get { return m_connections.Count; } }

        public DataExplorerConnection this[int index] { get { return m_connections[index]; } }

        /// <summary>The connection of the provider whose connection string means the same as the one given.</summary>
        public DataExplorerConnection FindConnection(Guid provider, string connectionString, bool encrypted)
        {
            DbConnectionStringBuilder wanted = new DbConnectionStringBuilder();
            wanted.ConnectionString = connectionString;
            foreach (DataExplorerConnection connection in m_connections)
            {
                DbConnectionStringBuilder have = new DbConnectionStringBuilder();
                have.ConnectionString = connection.Connection.ConnectionString;
                if (connection.Provider == provider && have.EquivalentTo(wanted))
                    return connection;
            }
            return null;
        }

        public IEnumerator GetEnumerator() { return m_connections.GetEnumerator(); }

        public void CopyTo(Array array, int index) { ((ICollection)m_connections).CopyTo(array, index); }

        public bool IsSynchronized { get { return false; } }

        public object SyncRoot { get { return m_connections; } }
    }

    /// <summary>The providers registered with Server Explorer: one for each invariant name the connections file names.</summary>
    [Guid("BCD55999-B818-4240-9528-3D96274477C9")]
    public class DataProviderManager
    {
        private readonly Dictionary<Guid, DataProvider> m_providers = new Dictionary<Guid, DataProvider>();

        public DataProviderManager() : this(ConnectionsFile.Path) { }

        public DataProviderManager(string path)
        {
            foreach (string[] entry in ConnectionsFile.Read(path))
            {
                DataProvider provider = new DataProvider(entry[1]);
                m_providers[provider.Guid] = provider;
            }
        }

        public DataProvider GetDataProvider(Guid provider)
        {
            DataProvider found;
            return m_providers.TryGetValue(provider, out found) ? found : null;
        }

        public DataProvider[] GetDataProviders() { return new List<DataProvider>(m_providers.Values).ToArray(); }
    }

    /// <summary>Creates stand-alone connections.</summary>
    [Guid("654C847E-E6ED-4217-9ABF-A6208631F73F")]
    public class DataConnectionFactory
    {
        public DataConnection CreateDataConnection(Guid provider, string connectionString, bool encryptedString)
        {
            return new DataConnection(provider, connectionString);
        }
    }

    static class ConnectionsFile
    {
        internal static string Path
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("VSHOST_CONNECTIONS");
                return string.IsNullOrEmpty(path)
                    ? System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "connections.txt") : path;
            }
        }

        /// <summary>The file's entries: name, provider invariant name, connection string.</summary>
        internal static IEnumerable<string[]> Read(string path)
        {
            if (!File.Exists(path))
                yield break;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                string[] entry = line.Split(new char[] { ',' }, 3);
                if (entry.Length < 3)
                    throw new FormatException(path + ": expected \"name, provider, connection string\": " + line);
                for (int i = 0; i < entry.Length; i++)
                    entry[i] = entry[i].Trim();
                yield return entry;
            }
        }
    }
}
