namespace IBM.Data.Tools.Debugger
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Xml;

    using Microsoft.VisualStudio.Shell.Interop;
    using EnvDTE;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;

    using Microsoft.VisualStudio.Data;

    using IBM.Data.Tools;
    using IBM.Data.Tools.db2vcnui;
    using IBM.Data.Tools.Provider.Common;

    using Microsoft.VisualStudio.Debugger.Interop;

    using IBM.Data.Tools.Debugger.Unified;

    /// <summary>
    /// This class represents the ProjectFlavor for the current configuration. This is where
    /// the debug launch customizations and their persisted settings live.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DebuggerLauncherCfg : IVsProjectFlavorCfg, IVsDebuggableProjectCfg, IPersistXMLFragment
    {
        private static Dictionary<IVsCfg, DebuggerLauncherCfg> mapIVsCfgToFlavoredCfg
            = new Dictionary<IVsCfg, DebuggerLauncherCfg>();

        // This member variable holds onto the inner configuration implementing IVsCfg
        private IVsProjectFlavorCfg innerCfg = null;
        private IVsCfg baseCfg = null;
        private string sessionManagerConnectionName = null;
        private UInt16 sessionManagerPort;
        private string sessionManagerHost = null;
        private bool isDirty = false;
        private bool db2debuggingEnabled = true;
        private ConnectionMap connectionMap;

        // XML data section of the .proj/.csproj/.vbproj files
        private static string s_settingsElementName = "db2Settings";
        private static string s_enableDebuggerVariableName = "enableDB2Debugger";
        private static string s_sessionManagerConnectionNameVariableName = "sessionManagerConnectionName";
        private static string s_sessionManagerHostNameVariableName = "sessionManagerHostName";
        private static string s_sessionManagerPortVariableName = "sessionManagerPort";
        private static Guid s_projectFlavorGuid = new Guid(DebuggerGuids.ProjectFactory);
        private static string fileName = "DebuggerLauncherCfg.cs";      // Used in trace output

        // Trace component used for all trace output of this class
        private const IBM.Data.Tools.db2vutlx.MethodTrace.Area TraceComponent = (IBM.Data.Tools.db2vutlx.MethodTrace.Area)9;
        
        /// <summary>
        /// This static function can be used to get the flavored project cfg from an IVsCgf object.
        /// </summary>
        internal static DebuggerLauncherCfg GetFlavoredCfgFromIVsCfg(IVsCfg configuration)
        {
            return mapIVsCfgToFlavoredCfg[configuration];
        }

        /// <summary>
        /// This constructor take two parameters, the configuration object that describes the IVsCfg
        /// object in the base project system, and the inner flavor configuration.
        /// </summary>
        public DebuggerLauncherCfg(IVsCfg baseConfiguration, IVsProjectFlavorCfg innerConfiguration)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 16), TraceComponent, 4, fileName);
            innerCfg = innerConfiguration;
            // save my base config
            this.baseCfg = baseConfiguration;
            // Save interface to MySelf so Close() can delete it.
            mapIVsCfgToFlavoredCfg.Add(baseConfiguration, this);

            this.connectionMap = new ConnectionMap();

            trace.Record(0, 0);
        }

        #region IVsProjectFlavorCfg Members
        /// <summary>
        /// Called by the project to give the IVsProjectFlavorCfg object a chance to cleanup.
        /// </summary>
        public int Close()
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 14), TraceComponent, 2, fileName);
            int hr = VSConstants.S_OK;

            mapIVsCfgToFlavoredCfg.Remove(this.baseCfg);

            if (this.innerCfg != null)
            {
                this.innerCfg.Close();
            }

            // Always release the inner and base configurations
            if (this.baseCfg != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(this.baseCfg))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.baseCfg);
                }
                this.baseCfg = null;
            }

            if (this.innerCfg != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(this.innerCfg))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.innerCfg);
                }
                this.innerCfg = null;
            }

            trace.Record(0, hr);
            return hr;
        }

        /// <summary>
        /// The debugger calls this method with the guid of the project's CFG (i.e. IVsDebuggableProjectCfg) as riid,
        /// to give the flavored project a chance to supply a customized implementation of the IVsDebuggableProjectCfg object.
        /// </summary>
        /// <param name="iidCfg">Interface id of the requested configuration object.</param>
        /// <param name="ppCfg">The requested configuration object.</param>
        public int get_CfgType(ref Guid iidCfg, out IntPtr ppCfg)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 6), TraceComponent, 5, fileName);
            int hr = VSConstants.S_OK;

            ppCfg = IntPtr.Zero;

            // Only deliver the IVsDebuggableProjectCfg object if the debugger ask for it.
            if (iidCfg == typeof(IVsDebuggableProjectCfg).GUID)
            {
                ppCfg = System.Runtime.InteropServices.Marshal.GetComInterfaceForObject(this, typeof(IVsDebuggableProjectCfg));
            }

            if (ppCfg == IntPtr.Zero)
            {
                // Ask the inner configuration; without one, return E_NOINTERFACE.
                if (this.innerCfg != null)
                {
                    hr = this.innerCfg.get_CfgType(ref iidCfg, out ppCfg);
                }
                else
                {
                    hr = VSConstants.E_NOINTERFACE;
                }
            }

            trace.Record(0, hr);
            return hr;
        }
        #endregion IVsProjectFlavorCfg Members

        #region IVsDebuggableProjectCfg Members
        /// <summary>
        /// This is the implementation that would launch and start the debugger based
        /// on the current configuration/platform selection.
        /// </summary>
        public int DebugLaunch(UInt32 grfLaunch)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 16), TraceComponent, 1, fileName, 0);

            int hr = VSConstants.S_OK;
            VSProc procProvider = null;

            if (FlavorEnabled())
            {
                try
                {
                    if (DB2SQLDebuggingEnabled == false)
                    {
                        // Debugging is switched off, so the base project system launches.
                        IVsDebuggableProjectCfg baseDebuggableCfg = baseCfg as IVsDebuggableProjectCfg;
                        if (baseDebuggableCfg == null)
                        {
                            trace.Record(0, VSConstants.E_NOTIMPL);
                            return VSConstants.E_NOTIMPL;
                        }

                        trace.Text(0, WaitForEventTask.b("", 16));
                        hr = baseDebuggableCfg.DebugLaunch(grfLaunch);
                        trace.Record(0, hr);
                        return hr;
                    }

                    EnvDTE.Project p = null;
                    string sessManConnName = null;

                    p = this.GetProject();
                    if (p == null)
                    {
                        trace.Record(0, WaitForEventTask.b("", 16), VSConstants.E_FAIL);
                        throw Marshal.GetExceptionForHR(VSConstants.E_FAIL);
                    }

                    // Gather the information about the session manager connection, server name and
                    // connection string, then create a provider for it.
                    sessManConnName = this.SessionManagerConnectionName;

                    if (sessManConnName == null || sessManConnName.Length == 0)
                        throw new SessionManagerConnectionNotSpecifiedInProject();

                    Microsoft.VisualStudio.Data.DataExplorerConnectionManager dxConnMgr = DebuggerPackage.s_Instance.GetService<Microsoft.VisualStudio.Data.DataExplorerConnectionManager>();
                    DataConnectionFactory connFactory = DebuggerPackage.s_Instance.GetService<DataConnectionFactory>();
                    DataProviderManager providerMgr = DebuggerPackage.s_Instance.GetService<DataProviderManager>();

                    string serverName = null;
                    string connectionString = null;

                    if (!MVSDataHelpers.getServerNameAndConnString(connFactory, dxConnMgr, providerMgr, sessManConnName, out connectionString, out serverName))
                    {
                        throw new SessionManagerConnectionNotValidInProject();
                    }

                    if (!MVSDataHelpers.selectExistingSolnConnection(dxConnMgr, providerMgr, connFactory, connectionString, ref serverName))
                    {
                        throw new SessionManagerConnectionNotValidInProject();
                    }

                    // The session manager connection may belong to any supported database provider.
                    VSProviderFactory providerFactory = new VSProviderFactory();

                    VSConnection vsConnection = null;
                    vsConnection = providerFactory.CreateConnection(connectionString, serverName);

                    if (vsConnection != null)
                    {
                        procProvider = vsConnection.ProceduresFolderProvider;
                    }

                    //Create a unified debug launch object
                    ApplicationDebugLaunch appDbgLaunch = new ApplicationDebugLaunch();
                    UnifiedDebugLaunch.ProcedureSchema = "";
                    UnifiedDebugLaunch.ProcedureName = "";
                    UnifiedDebugLaunch.monikConstr = "";
                    UnifiedDebugLaunch.ProcedureName = WaitForEventTask.b("", 16);
                    appDbgLaunch.LaunchDebugger(procProvider, this.connectionMap, grfLaunch,
                                                this.SessionManagerConnectionName, this.SessionManagerPort,  p, this.SessionManagerHost);
                }
                catch (Exception e)
                {
                    hr = Marshal.GetHRForException(e);
                    trace.Record(0, e.ToString(), hr);
                }
            }
            else
            {
                // We return E_NOTIMPL if there is no debuggable base cfg
                IVsDebuggableProjectCfg debuggableCfg = baseCfg as IVsDebuggableProjectCfg;
                if (debuggableCfg == null)
                {
                    hr = VSConstants.E_NOTIMPL;
                }
                else
                {
                    hr = debuggableCfg.DebugLaunch(grfLaunch);
                }
            }

            trace.Record(0, hr);
            return hr;
        }

        /// <summary>
        /// Gets the automation project object of the base configuration.
        /// </summary>
        private EnvDTE.Project GetProject()
        {
            EnvDTE.Project envProject = null;

            // Get an IVsCfgBrowseObject handle
            IVsCfgBrowseObject cfgBrowseObject = this.baseCfg as IVsCfgBrowseObject;

            if (cfgBrowseObject != null)
            {
                // Get the hier and itemid for the project.
                IVsHierarchy hier = null;
                uint item = 0;
                cfgBrowseObject.GetProjectItem(out hier, out item);

                if (hier != null)
                {
                    object obj = null;

                    // Get the project extensibility object.
                    hier.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out obj);

                    if (obj != null)
                    {
                        envProject = obj as EnvDTE.Project;
                    }
                }

            }
            return envProject;
        }

        /// <summary>
        /// The enum outputs.
        /// </summary>
        /// <param name="ppIVsEnumOutputs">The p i vs enum outputs.</param>
        public int EnumOutputs(out IVsEnumOutputs ppIVsEnumOutputs)
        {
            int hr = VSConstants.S_OK;
            ppIVsEnumOutputs = null;
            if (FlavorEnabled())
            {
                ppIVsEnumOutputs = null;
                hr = VSConstants.E_NOTIMPL;
            }
            else
            {
                IVsDebuggableProjectCfg debuggableCfg = baseCfg as IVsDebuggableProjectCfg;
                if (debuggableCfg == null)
                {
                    hr = VSConstants.E_NOTIMPL;
                }
                else
                {
                    hr = debuggableCfg.EnumOutputs(out ppIVsEnumOutputs);
                }
            }
            return hr;
        }

        /// <summary>
        /// Opens the output.
        /// </summary>
        /// <param name="szOutputCanonicalName">The sz output canonical name.</param>
        /// <param name="ppIVsOutput">The p I output.</param>
        public int OpenOutput(string szOutputCanonicalName, out IVsOutput ppIVsOutput)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 10), TraceComponent, 10, fileName, 0);

            int hr = VSConstants.S_OK;
            ppIVsOutput = null;
            if (FlavorEnabled())
            {
                ppIVsOutput = null;
                hr = VSConstants.E_NOTIMPL;
            }
            else
            {
                IVsDebuggableProjectCfg debuggableCfg = baseCfg as IVsDebuggableProjectCfg;
                if (debuggableCfg == null)
                {
                    hr = VSConstants.E_NOTIMPL;
                }
                else
                {
                    hr = debuggableCfg.OpenOutput(szOutputCanonicalName, out ppIVsOutput);
                }
            }

            trace.Record(0, hr);
            return hr;
        }

        /// <summary>
        /// A debug launch is always possible when the flavor is enabled; otherwise the
        /// base project system is asked.
        /// </summary>
        public int QueryDebugLaunch(UInt32 grfLaunch, out int pfCanLaunch)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 19), TraceComponent, 8, fileName);

            int hr = VSConstants.S_OK;
            pfCanLaunch = 0;
            if (FlavorEnabled())
            {
                pfCanLaunch = 1;// yes
                hr = VSConstants.S_OK;
            }
            else
            {
                IVsDebuggableProjectCfg debuggableCfg = baseCfg as IVsDebuggableProjectCfg;
                if (debuggableCfg == null)
                {
                    hr = VSConstants.E_NOTIMPL;
                }
                else
                {
                    hr = debuggableCfg.QueryDebugLaunch(grfLaunch, out pfCanLaunch);
                }
            }

            trace.Record(0, hr);
            return hr;
        }

        public int get_BuildableProjectCfg(out IVsBuildableProjectCfg ppIVsBuildableProjectCfg)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 15), TraceComponent, 10, fileName, 0);

            int hr = VSConstants.S_OK;
            ppIVsBuildableProjectCfg = null;
            if (FlavorEnabled())
            {
                ppIVsBuildableProjectCfg = null;
                hr = VSConstants.E_NOTIMPL;
            }
            else
            {
                IVsDebuggableProjectCfg debuggableCfg = baseCfg as IVsDebuggableProjectCfg;
                if (debuggableCfg == null)
                {
                    hr = VSConstants.E_NOTIMPL;
                }
                else
                {
                    hr = debuggableCfg.get_BuildableProjectCfg(out ppIVsBuildableProjectCfg);
                }
            }

            trace.Record(0, hr);
            return hr;
        }

        /// <summary>
        /// Forward this call to the base project system unless the flavor is enabled.
        /// </summary>
        public int get_CanonicalName(out string pbstrCanonicalName)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 8), TraceComponent, 10, fileName, 0);

            int hr = VSConstants.S_OK;
            pbstrCanonicalName = null;
            if (FlavorEnabled())
            {
                pbstrCanonicalName = null;
                hr = VSConstants.E_NOTIMPL;
            }
            else
            {
                IVsDebuggableProjectCfg debuggableCfg = baseCfg as IVsDebuggableProjectCfg;
                if (debuggableCfg == null)
                {
                    hr = VSConstants.E_NOTIMPL;
                }
                else
                {
                    hr = debuggableCfg.get_CanonicalName(out pbstrCanonicalName);
                }
            }

            trace.Record(0, hr);
            return hr;
        }

        /// <summary>
        /// Simply forward this call to the base project system.
        /// 
        /// Amongst other properties on the IVsCfg object, the debugger would use
        /// this to determine the DisplayName of the current configuration.
        /// </summary>
        public int get_DisplayName(out string pbstrDisplayName)
        {
            return baseCfg.get_DisplayName(out pbstrDisplayName);
        }

        /// <summary>
        /// Simply forward this call to the base project system.
        /// </summary>
        public int get_IsDebugOnly(out int pfIsDebugOnly)
        {
            return baseCfg.get_IsDebugOnly(out pfIsDebugOnly);
        }

        /// <summary>
        /// Forward this call to the base project system unless the flavor is enabled.
        /// </summary>
        public int get_IsPackaged(out int pfIsPackaged)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 0), TraceComponent, 10, fileName, 0);

            int hr = VSConstants.S_OK;
            pfIsPackaged = 0;
            if (FlavorEnabled())
            {
                pfIsPackaged = 0;
                hr = VSConstants.S_OK;
            }
            else
            {
                IVsDebuggableProjectCfg debuggableCfg = baseCfg as IVsDebuggableProjectCfg;
                if (debuggableCfg == null)
                {
                    hr = VSConstants.E_NOTIMPL;
                }
                else
                {
                    hr = debuggableCfg.get_IsPackaged(out pfIsPackaged);
                }
            }

            trace.Record(0, hr);
            return hr;
        }

        public int get_IsReleaseOnly(out int pfIsReleaseOnly)
        {
            return baseCfg.get_IsReleaseOnly(out pfIsReleaseOnly);

        }

        /// <summary>
        /// Specifying an output is not supported.
        /// </summary>
        public int get_IsSpecifyingOutputSupported(out int pfIsSpecifyingOutputSupported)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 19), TraceComponent, 2, fileName, 0);

            pfIsSpecifyingOutputSupported = 0;

            trace.Record(0, VSConstants.S_OK);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Not supported by this configuration.
        /// </summary>
        public int get_Platform(out Guid pguidPlatform)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 14), TraceComponent, 10, fileName, 0);

            pguidPlatform = Guid.Empty;

            trace.Record(0, VSConstants.E_NOTIMPL);
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Not supported by this configuration.
        /// </summary>
        public int get_ProjectCfgProvider(out IVsProjectCfgProvider ppIVsProjectCfgProvider)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 9), TraceComponent, 10, fileName, 0);

            ppIVsProjectCfgProvider = null;

            trace.Record(0, VSConstants.E_NOTIMPL);
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Not supported by this configuration.
        /// </summary>
        public int get_RootURL(out string pbstrRootURL)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 5), TraceComponent, 10, fileName, 0);

            pbstrRootURL = null;

            trace.Record(0, VSConstants.E_NOTIMPL);
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Not supported by this configuration.
        /// </summary>
        public int get_TargetCodePage(out uint puiTargetCodePage)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 14), TraceComponent, 10, fileName, 0);

            puiTargetCodePage = 0;

            trace.Record(0, VSConstants.E_NOTIMPL);
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Not supported by this configuration.
        /// </summary>
        public int get_UpdateSequenceNumber(ULARGE_INTEGER[] puliUSN)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool(WaitForEventTask.b("", 14), TraceComponent, 10, fileName, 0);

            trace.Record(0, VSConstants.E_NOTIMPL);
            return VSConstants.E_NOTIMPL;
        }
        #endregion IVsDebuggableProjectCfg Members

        #region IPersistXMLFragment
        /// <summary>
        /// Check to see if the GUID matches our GUID
        /// </summary>
        private bool IsMyFlavorGuid(ref Guid guid)
        {
            return (guid == s_projectFlavorGuid);
        }

        /// <summary>
        /// The InitNew method is called when the project is created new (i.e. not during project openning).
        /// Nothing needs to be initialized for this flavor; other flavors are forwarded to the deeper layers.
        /// </summary>
        public int InitNew(ref Guid guidFlavor, uint storage)
        {
            if (IsMyFlavorGuid(ref guidFlavor))
                return VSConstants.S_OK;
            else if (this.innerCfg == null)
                return VSConstants.S_OK;
            else if (this.innerCfg is IPersistXMLFragment)
                return ((IPersistXMLFragment)this.innerCfg).InitNew(ref guidFlavor, storage);
            else
                return VSConstants.S_OK;
        }

        /// <summary>
        /// This method checks whether the Xml information of the flavor has changed since
        /// last save. It also forwards the query to the deeper layers if needed.
        /// storage is:_PersistStorageType
        /// pfDirty is:int
        /// </summary>
        public int IsFragmentDirty(uint storage, out int pfDirty)
        {
            // By default, set the pfDirty to 0
            pfDirty = 0;

            switch (storage)
            {
                case ((uint)_PersistStorageType.PST_PROJECT_FILE):
                    if (this.isDirty)
                        pfDirty |= 1;
                    break;

                case ((uint)_PersistStorageType.PST_USER_FILE):
                    if (this.connectionMap != null && this.connectionMap.IsDirty())
                        pfDirty |= 1;
                    break;

                default:
                    break;
            }

            if (pfDirty != 0)
                return VSConstants.S_OK;

            // Otherwise the inner layers report their state.
            if (this.innerCfg != null && this.innerCfg is IPersistXMLFragment)
                return ((IPersistXMLFragment)this.innerCfg).IsFragmentDirty(storage, out pfDirty);
            else
                return VSConstants.S_OK;
        }

        /// <summary>
        /// Once the project is deemed to be flavored, the project system will call
        /// this method to give the flavor a chance to peristed more information in the
        /// project file or the user file.
        /// </summary>
        public int Save(ref Guid guidFlavor, uint storage, out string pbstrXMLFragment, int fClearDirty)
        {
            XmlDocument doc;
            XmlNode node;

            // The base implementation returns pbstrXMLFragment as null so we
            // should do the same.
            pbstrXMLFragment = null;

            if (IsMyFlavorGuid(ref guidFlavor))
            {
                switch (storage)
                {
                    case ((uint)_PersistStorageType.PST_PROJECT_FILE):
                        {
                            doc = new XmlDocument();

                            // write <db2Settings enableDB2Debugger="{true,false}" /> to store the state of the db2 debugger-enabled property
                            XmlNode rootNode = doc.CreateElement(s_settingsElementName);
                            XmlElement childNode = doc.CreateElement(s_enableDebuggerVariableName);
                            XmlAttribute valueAttr = doc.CreateAttribute("Value");
                            valueAttr.Value = this.DB2SQLDebuggingEnabled.ToString();
                            childNode.Attributes.Append(valueAttr);
                            rootNode.AppendChild(childNode);

                            childNode = doc.CreateElement(s_sessionManagerConnectionNameVariableName);
                            valueAttr = doc.CreateAttribute("Value");
                            valueAttr.Value = this.SessionManagerConnectionName;
                            childNode.Attributes.Append(valueAttr);
                            rootNode.AppendChild(childNode);

                            //inculding sessman portNumber
                            childNode = doc.CreateElement(s_sessionManagerPortVariableName);
                            valueAttr = doc.CreateAttribute("Value");
                            valueAttr.Value = this.SessionManagerPort.ToString();
                            childNode.Attributes.Append(valueAttr);
                            rootNode.AppendChild(childNode);

                            // including sessman host name
                            try
                            {
                                childNode = doc.CreateElement(s_sessionManagerHostNameVariableName);
                                valueAttr = doc.CreateAttribute("Value");
                                valueAttr.Value = this.sessionManagerHost;
                                childNode.Attributes.Append(valueAttr);
                                rootNode.AppendChild(childNode);
                            }
                            catch
                            {
                            }

                            doc.AppendChild(rootNode);
                            pbstrXMLFragment = doc.InnerXml;

                            if (fClearDirty != 0)
                                this.isDirty = false;
                        }
                        break;

                    case ((uint)_PersistStorageType.PST_USER_FILE):
                        {
                            // store the state of the ConnectionMap
                            doc = new XmlDocument();
                            node = doc.CreateElement(s_settingsElementName);
                            this.connectionMap.SaveToXML(node);
                            pbstrXMLFragment = node.InnerXml;
                        }
                        break;

                    default:
                        break;
                }
            }
            // Another flavor's node is asked of the inner layers.
            else if (this.innerCfg != null && this.innerCfg is IPersistXMLFragment)
                return ((IPersistXMLFragment)this.innerCfg).Save(ref guidFlavor, storage, out pbstrXMLFragment, fClearDirty);

            return VSConstants.S_OK;
        }

        /// <summary>
        /// This method is called for every flavor so that the flavor has a chance to
        /// get its part of the project file.
        /// <param name="guidFlavor">Guid passed is configuration flavor GUID.</param>
        /// 
        /// <param name="storage"> Storage passed if project XML file.</param>
        /// <param name="pszXMLFragment"> Xml Fragment Passed.</param>
        /// </summary>
        public int Load(ref Guid guidFlavor, uint storage, string pszXMLFragment)
        {
            if (IsMyFlavorGuid(ref guidFlavor))
            {
                switch (storage)
                {
                    case ((uint)_PersistStorageType.PST_PROJECT_FILE):
                        {
                            XmlDocument doc = new XmlDocument();
                            XmlNode rootNode = doc.CreateElement(this.GetType().Name);
                            rootNode.InnerXml = pszXMLFragment;

                            if (rootNode != null && rootNode.FirstChild != null)
                            {
                                XmlNode node = null;
                                node = rootNode.SelectSingleNode(s_settingsElementName + "/" + s_enableDebuggerVariableName + "/@Value");
                                if (node != null)
                                {
                                    System.Boolean.TryParse(node.Value, out this.db2debuggingEnabled);
                                }

                                node = rootNode.SelectSingleNode(s_settingsElementName + "/" + s_sessionManagerConnectionNameVariableName + "/@Value");
                                if (node != null)
                                {
                                    this.sessionManagerConnectionName = node.Value;
                                }

                                node = rootNode.SelectSingleNode(s_settingsElementName + "/" + s_sessionManagerHostNameVariableName + "/@Value");
                                if (node != null)
                                {
                                    this.sessionManagerHost = node.Value;
                                }

                                node = rootNode.SelectSingleNode(s_settingsElementName + "/" + s_sessionManagerPortVariableName + "/@Value");
                                if (node != null)
                                {
                                    System.UInt16.TryParse(node.Value, out this.sessionManagerPort);
                                }
                            }
                        }
                        break;

                    case ((uint)_PersistStorageType.PST_USER_FILE):
                        {
                            XmlDocument doc = new XmlDocument();
                            XmlNode userData = doc.CreateElement(this.GetType().Name);
                            userData.InnerXml = pszXMLFragment;

                            if (userData != null && userData.FirstChild != null)
                            {
                                this.connectionMap.LoadFromXML(userData);
                            }
                        }
                        break;

                    default:
                        break;
                }
            }

            if (this.innerCfg != null && this.innerCfg is IPersistXMLFragment)
            {
                return ((IPersistXMLFragment)this.innerCfg).Load(ref guidFlavor, storage, pszXMLFragment);
            }

            return VSConstants.S_OK;
        }
        #endregion IPersistXMLFragment

        // The project global variable decides whether this flavor takes over the configuration.
        private bool FlavorEnabled()
        {
            bool boolFlavorEnabled = false;
            EnvDTE.Project prj = this.GetProject();
            if (prj.Globals.get_VariableExists(WaitForEventTask.b("", 1)))
            {
                string reasonToGetOut = null;
                reasonToGetOut = (string)prj.Globals[WaitForEventTask.b("", 1)];

                if (reasonToGetOut.CompareTo(WaitForEventTask.b("", 1)) == 0)
                    boolFlavorEnabled = false;
                else
                    boolFlavorEnabled = true;
            }

            return boolFlavorEnabled;
        }

        #region public properties
        /// <summary>
        /// The connection name for Session Manager
        /// This is the connection which the user has used to perform the "Create SQL Stored Procedure" or
        /// "Build Solution" operations.
        /// </summary>
        public string SessionManagerConnectionName
        {
            get
            {
                return (this.sessionManagerConnectionName == null) ? "" : this.sessionManagerConnectionName;
            }
            set
            {
                if (this.sessionManagerConnectionName != value)
                {
                    this.sessionManagerConnectionName = value;
                    this.isDirty = true;
                }
            }
        }

        /// <summary>
        /// This is the host name for client Session Manager message exchange.
        /// </summary>
        public string SessionManagerHost
        {
            get
            {
                return this.sessionManagerHost;
            }
            set
            {
                if (this.sessionManagerHost != value)
                {
                    this.sessionManagerHost = value;
                    this.isDirty = true;
                }
            }
        }

        /// <summary>
        /// This is the port number for client Session Manager message exchange.
        /// </summary>
        public UInt16 SessionManagerPort
        {
            get
            {
                return this.sessionManagerPort;
            }
            set
            {
                if (this.sessionManagerPort != value)
                {
                    this.sessionManagerPort = value;
                    this.isDirty = true;
                }
            }
        }

        /// <summary>
        /// Debug SQLscript for DB2 on|off.
        /// </summary>
        public bool DB2SQLDebuggingEnabled
        {
            get
            {
                return this.db2debuggingEnabled;
            }
            set
            {
                if (this.db2debuggingEnabled != value)
                {
                    this.db2debuggingEnabled = value;
                    this.isDirty = true;
                }
            }
        }

        /// <summary>
        /// The Debugger connection map.
        /// This should be reset when a different SQL script file is opened or saved as a different file.
        /// </summary>
        internal void ResetConnectionMap()
        {
            this.connectionMap.Clear();
        }

        /// <summary>
        /// Does this debugger configuration have a connection map?
        /// </summary>
        public bool HasConnectionMap()
        {
            return !this.connectionMap.IsEmpty();
        }
        #endregion public properties
    }
}
