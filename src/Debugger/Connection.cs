/*
 * Holds one debugger connection ID and its thread ID alongside an Identifier record. The name,
 * connection string, provider and state properties read and write that record's members rather
 * than keeping their own copies. VSConnection builds a provider connection only for a Mapped
 * connection and returns null otherwise.
 */
using System;
using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;

namespace IBM.Data.Tools.Debugger
{
    [ComVisible(false)]
    public class Connection
    {
        /// <summary>
        /// Its members back the properties below, so it must be assigned before any of them is read
        /// or set.
        /// </summary>
        public ConnectionInformation Identifier;
        public string ConnectionID;
        public UInt32 ThreadID;
        public string ConnectionName
        {
            get
            {
                return Identifier.ConnectionName;
            }
            set
            {
                Identifier.ConnectionName = value;
            }
        }
        public string ConnectionString
        {
            get
            {
                return Identifier.ConnectionString;
            }
            set
            {
                Identifier.ConnectionString = value;
            }
        }
        public string ProviderName
        {
            get
            {
                return Identifier.ProviderName;
            }
            set
            {
                Identifier.ProviderName = value;
            }
        }
        public DebuggerConnectionState State
        {
            get
            {
                return Identifier.State;
            }
            set
            {
                Identifier.State = value;
            }
        }
        public IBM.Data.Tools.Provider.Common.VSConnection VSConnection
        {
            get
            {
                // The factory is called again on every read, using the connection string and
                // provider currently in Identifier.
                if (State == DebuggerConnectionState.Mapped)
                {
                    IBM.Data.Tools.Provider.Common.VSProviderFactory fact = new IBM.Data.Tools.Provider.Common.VSProviderFactory();
                    return fact.CreateConnection(ConnectionString, ProviderName);
                }
                return null;
            }
        }
    }

}
