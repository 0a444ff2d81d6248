/*
 * Keeps two maps: session connections keyed by debugger connection ID, and persisted mappings
 * keyed by a connection string after RemovePassword, which are loaded from and saved to XML.
 * AddConnection resolves a new ID in three ways. It first reuses a persisted mapping, then derives
 * a connection name from the string, and finally asks the user through a selection dialog. Only
 * the dialog path adds a new persisted mapping. StartSession drops only the session entries, and
 * the dirty flag tracks changes that are not yet saved.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.VisualStudio.Shell;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using IBM.Data.Tools.db2vutlx;
using System.Runtime.InteropServices;

namespace IBM.Data.Tools.Debugger
{
    [ComVisible(false)]
    public class ConnectionMap
    {

        /// <summary>
        /// Session entries, emptied by StartSession and Clear, while connectionInformationMap
        /// outlives a session.
        /// </summary>
        private Dictionary<string, Connection> connectionMap = new Dictionary<string, Connection>();

        /// <summary>
        /// The key is the password-stripped string that AddConnection looks up and that SaveToXML
        /// and LoadFromXML store as the mapping key.
        /// </summary>
        private Dictionary<string, ConnectionInformation> connectionInformationMap = new Dictionary<string, ConnectionInformation>();

        /// <summary>
        /// AddConnection and Clear set it, LoadFromXML and SaveToXML reset it, and IsDirty reports
        /// it.
        /// </summary>
        private bool dirty = false;

        /// <summary>
        /// Component name passed to every Tracer, assigned once by the static constructor.
        /// </summary>
        private static string fileName;

        static ConnectionMap()
        {
            fileName = "ConnectionMap";
        }

        /// <summary>
        /// A repeated connection ID returns early, leaving the stored thread ID and the dirty flag
        /// unchanged.
        /// </summary>
        public void AddConnection(string connectionID, string connectionString, string providerName, UInt32 threadID)
        {
            Tracer tracer = new Tracer("", TraceComponent.Debugger, 2, fileName);

            // A separate copy is stripped for the trace so the password is not logged. The null
            // check guards only this logging path.
            string loggedConnectionString = connectionString;
            if (loggedConnectionString != null)
            {
                DebuggerPackage.RemovePassword(ref loggedConnectionString);
            }
            tracer.WriteLine(0, "" + connectionID + "" + loggedConnectionString + "" + threadID);

            Connection conn = null;
            tracer.WriteLine(0, "");

            if (connectionMap.TryGetValue(connectionID, out conn))
            {
                tracer.WriteLine(0, "");
                tracer.Exit(0, 0);
                return;
            }

            tracer.WriteLine(0, "");
            // This password-free form is both the lookup key and the string stored in a new
            // record. A later step puts the password back into the record's own string.
            string normalizedConnectionString = connectionString;
            DebuggerPackage.RemovePassword(ref normalizedConnectionString);

            // A known mapping skips name derivation and the dialog entirely. Otherwise conn stays
            // null, which selects the resolution branch below.
            if (connectionInformationMap.ContainsKey(normalizedConnectionString))
            {
                conn = new Connection();
                conn.ConnectionID = connectionID;
                conn.Identifier = connectionInformationMap[normalizedConnectionString];
                conn.ThreadID = threadID;
            }

            if (conn == null)
            {
                tracer.WriteLine(0, "");
                conn = new Connection();
                conn.Identifier = new ConnectionInformation();
                conn.ConnectionID = connectionID;
                conn.ConnectionString = normalizedConnectionString;
                conn.ProviderName = providerName;
                conn.ThreadID = threadID;
                conn.State = DebuggerConnectionState.Unknown;
                tracer.WriteLine(0, "");

                // If a name can be derived, restoring the password decides Mapped versus Unmapped.
                // This branch does not add to connectionInformationMap, so a later ID with the
                // same string is resolved again.
                if (DebuggerPackage.ConnectionNameFromConnectionString(normalizedConnectionString, conn.ProviderName, out conn.Identifier.ConnectionName))
                {
                    tracer.WriteLine(0, "");
                    if (DebuggerPackage.ConnectionStringWithPasswordFromConnectionStringWithoutPassword(conn.ProviderName, ref conn.Identifier.ConnectionString))
                    {
                        tracer.WriteLine(0, "");
                        conn.State = DebuggerConnectionState.Mapped;
                    }
                    else
                    {
                        tracer.WriteLine(0, "");
                        conn.State = DebuggerConnectionState.Unmapped;
                    }
                }
                else
                {
                    tracer.WriteLine(0, "");
                    // No name could be derived, so the user picks a connection from a dialog that
                    // shows the password-free string.
                    System.Windows.Forms.IWin32Window owner = DebuggerPackage.s_Instance.GetDialogOwnerHwnd();
                    IBM.Data.Tools.db2vcmui.gui.DebuggerConnectionSelectionForm selectionForm = new IBM.Data.Tools.db2vcmui.gui.DebuggerConnectionSelectionForm();
                    selectionForm.MissingConnection = normalizedConnectionString;

                    if (selectionForm.ShowDialog(owner) == DialogResult.OK)
                    {
                        tracer.WriteLine(0, "");
                        conn.ConnectionName = selectionForm.ConnectionName;
                        // This is set before the lookup and then overwritten by its outcome. A
                        // thrown exception is reported and leaves the connection Unmapped.
                        conn.State = DebuggerConnectionState.Mapped;
                        tracer.WriteLine(0, "");
                        try
                        {
                            // This replaces the provider and connection string with those of the
                            // chosen connection. The && skips the password step when the name
                            // cannot be resolved.
                            if (DebuggerPackage.ConnectionStringFromConnectionName(conn.ConnectionName, out conn.Identifier.ProviderName, out conn.Identifier.ConnectionString)
                                && DebuggerPackage.ConnectionStringWithPasswordFromConnectionStringWithoutPassword(conn.ProviderName, ref conn.Identifier.ConnectionString))
                            {
                                tracer.WriteLine(0, "");
                                conn.State = DebuggerConnectionState.Mapped;
                            }
                            else
                            {
                                tracer.WriteLine(0, "");
                                conn.State = DebuggerConnectionState.Unmapped;
                            }
                        }
                        catch (Exception e)
                        {
                            tracer.WriteLine(0, e.ToString());
                            DebuggerPackage.s_Instance.ReportException(e, ResourceIDs.DebugProjectCaption);
                            conn.State = DebuggerConnectionState.Unmapped;
                        }
                    }
                    else
                    {
                        tracer.WriteLine(0, "");
                        conn.State = DebuggerConnectionState.Unmapped;
                    }

                    // The entry is recorded even when the user cancels, so later IDs with this
                    // string reuse the Unmapped record without prompting until the map is cleared
                    // or reloaded.
                    connectionInformationMap.Add(normalizedConnectionString, conn.Identifier);
                }
            }

            tracer.WriteLine(0, string.Format("", connectionID));
            // A duplicate ID already returned at the top, so this adds a new key.
            connectionMap.Add(connectionID, conn);
            dirty = true;
            tracer.Exit(0, 0);
        }

        public bool FindConnection(string connectionID, out Connection connection)
        {
            Tracer tracer = new Tracer("", TraceComponent.Debugger, 2, fileName);
            bool found = connectionMap.TryGetValue(connectionID, out connection);
            tracer.Exit(0, found ? 1 : 0);
            return found;
        }

        /// <summary>
        /// Polls every 100 ms and pumps Windows Forms messages between checks. With no timeout, it
        /// returns only once the ID appears, so the result is always true.
        /// </summary>
        public bool WaitForConnection(string connectionID, out Connection connection)
        {
            Tracer tracer = new Tracer("", TraceComponent.Debugger, 2, fileName);
            bool found = false;
            connection = null;
            while (!found)
            {
                found = connectionMap.TryGetValue(connectionID, out connection);
                if (!found)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                }
            }
            tracer.Exit(0, found ? 1 : 0);
            return found;
        }

        /// <summary>
        /// Only the session IDs are dropped; learned mappings and the dirty flag are kept.
        /// </summary>
        public void StartSession()
        {
            Tracer tracer = new Tracer("", TraceComponent.Debugger, 2, fileName);
            connectionMap.Clear();
            tracer.Exit(0, 0);
        }

        public bool IsDirty()
        {
            return dirty;
        }

        /// <summary>
        /// Rebuilds the persisted mappings. An entry is skipped if it has no name or key, if its
        /// state text maps to Unknown, or if the name no longer resolves to a connection. The
        /// connection string and provider come from the current connection definition, not from the
        /// XML. The method returns 0.
        /// </summary>
        public int LoadFromXML(XmlNode node)
        {
            connectionInformationMap.Clear();
            XmlNodeList connList = node.SelectNodes("");
            foreach (XmlNode mapNode in connList)
            {
                XmlNode nameNode = mapNode.SelectSingleNode("");
                string connectionName = nameNode != null ? nameNode.Value : null;

                XmlNode stateNode = mapNode.SelectSingleNode("");
                DebuggerConnectionState state = DebuggerConnectionState.Unknown;
                if (stateNode != null)
                {
                    string stateText = stateNode.Value;
                    state = DebuggerConnectionState.FromString(stateText);
                }

                XmlNode keyNode = mapNode.SelectSingleNode("");
                string mappingKey = keyNode != null ? keyNode.Value : null;

                if (connectionName == null || state == DebuggerConnectionState.Unknown || mappingKey == null)
                {
                    continue;
                }

                string providerName;
                string connectionString;
                if (!DebuggerPackage.ConnectionStringFromConnectionName(connectionName, out providerName, out connectionString))
                {
                    continue;
                }

                ConnectionInformation info = new ConnectionInformation();
                info.ConnectionName = connectionName;
                info.ConnectionString = connectionString;
                info.ProviderName = providerName;
                info.State = state;
                connectionInformationMap.Add(mappingKey, info);
            }
            dirty = false;
            return 0;
        }

        /// <summary>
        /// Writes one child per mapping with its name, state text and key. No connection string is
        /// written, and the map element is appended even when there are no entries. The method
        /// returns 0.
        /// </summary>
        public int SaveToXML(XmlNode node)
        {
            XmlDocument doc = node.OwnerDocument;
            XmlElement mapEl = doc.CreateElement("");
            foreach (KeyValuePair<string, ConnectionInformation> entry in connectionInformationMap)
            {
                string mappingKey = entry.Key;
                ConnectionInformation info = entry.Value;
                string connectionString = info.ConnectionString;
                // The stripped copy serves only as a filter. Entries for which RemovePassword
                // reports false are left out, and the stripped value itself is discarded.
                if (!DebuggerPackage.RemovePassword(ref connectionString))
                {
                    continue;
                }

                XmlElement connEl = doc.CreateElement("");
                mapEl.AppendChild(connEl);

                XmlAttribute nameAttr = doc.CreateAttribute("");
                connEl.Attributes.Append(nameAttr);
                nameAttr.Value = info.ConnectionName;

                XmlAttribute stateAttr = doc.CreateAttribute("");
                connEl.Attributes.Append(stateAttr);
                // LoadFromXML reads this text back through DebuggerConnectionState.FromString.
                stateAttr.Value = info.State.ToString();

                XmlAttribute keyAttr = doc.CreateAttribute("");
                connEl.Attributes.Append(keyAttr);
                keyAttr.Value = mappingKey;
            }
            node.AppendChild(mapEl);
            dirty = false;
            return 0;
        }

        /// <summary>
        /// Dirty is marked only when something was removed, so clearing empty maps leaves the flag
        /// as it was.
        /// </summary>
        internal void Clear()
        {
            if (connectionInformationMap.Count > 0 || connectionMap.Count > 0)
            {
                connectionInformationMap.Clear();
                connectionMap.Clear();
                dirty = true;
            }
        }

        /// <summary>
        /// Only persisted mappings count; session connections are ignored.
        /// </summary>
        internal bool IsEmpty()
        {
            return connectionInformationMap.Count == 0;
        }
    }
}
