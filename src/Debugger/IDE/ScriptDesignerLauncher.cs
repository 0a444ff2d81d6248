/*
 * Opens a script view designer for a Visual Studio connection on the thread that owns this
 * control's window handle. The constructor creates the handle and binds a delegate.
 * LaunchScriptDesigner passes the connection and script through Control.Invoke, which blocks the
 * caller until _LaunchScriptDesigner has run on that thread. That method bumps a per-connection
 * counter, builds a script object parented to the connection and launches the designer. It then
 * attaches the data view hierarchy when one is found and puts a script view designer into
 * statement mode.
 */
using IBM.Data.Tools.GUI.Designers;
using IBM.Data.Tools.GUI.Designers.ScriptView;
using IBM.Data.Tools.IBMObjects;
using IBM.Data.Tools.Native.DB2;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.db2vcnui;
using Microsoft.VisualStudio.Data;
using System;
using System.Windows.Forms;
using IBMMExtensionFactory = IBM.Data.Tools.ModelExtension.Common.MExtensionFactory;

namespace IBM.Data.Tools.Debugger.IDE
{
    /// <summary>
    ///     This class is used to launch the script designer.  The
    ///     call is marshalled to the thread that created this
    ///     control before the designer is created.
    /// </summary>
    internal class ScriptDesignerLauncher : Control, IScriptDesignerLauncher
    {
        private LaunchDesignerOperation m_launcher = null;

        private delegate void LaunchDesignerOperation(
                VSConnection c,
                string s);

        public ScriptDesignerLauncher()
            : base()
        {
            // The handle must exist before Invoke is called, and Invoke marshals to the thread
            // that created it, so it is created here, on the constructing thread.
            this.CreateControl();
            m_launcher = new LaunchDesignerOperation(_LaunchScriptDesigner);
        }

        public void LaunchScriptDesigner(
                VSConnection connection,
                string script)
        {
            // Invoke is synchronous, so an exception thrown while launching the designer comes
            // back to this caller.
            this.Invoke(m_launcher, new object[] { connection, script });
        }

        #region IScriptDesignerLauncher Members

        public void _LaunchScriptDesigner(
                VSConnection connection,
                string script)
        {
            ScriptViewDesigner scriptView = null;

            string designerID = ScriptViewDesignerFactory.ScriptViewDesignerFactoryID;
            // The counter key joins the designer ID with the connection's GUID, so each connection
            // keeps its own count; GetDesignerCounter below reads the same key.
            string designerDocument = designerID + connection.GetConnGuid();
            IBMMExtensionFactory.AddCounter(designerDocument);

            ScriptObj scriptObj = new ScriptObj();
            scriptObj.ScriptText = script;
            scriptObj.Parent = connection.DataConn;
            object[] aParams = {   
                                   CNLS.loadString(928) + 0 
                               };
            string xml = connection.GetXml();

            // A new GUID goes into the second argument, so it differs on every call, even for the
            // same connection.
            IBMVSDesigner designer = IBMVSDesignerManager.LaunchDesigner(
                designerID,
                DB2Constants.COLON + 0 + 
                        System.Guid.NewGuid().ToString(CNLS.loadString(928)),
                scriptObj, xml, aParams,
                CNLS.loadString(928) +
                IBMMExtensionFactory.GetDesignerCounter(designerDocument));

            DataViewHierarchyAccessor dataViewHierarchy = null;

            DataProviderManager dataProviderManager = DebuggerPackage.s_Instance.GetService<DataProviderManager>();
            DataExplorerConnectionManager dataExplorerConnectionManager = DebuggerPackage.s_Instance.GetService<DataExplorerConnectionManager>();
            DataConnectionFactory dataConnFactory = DebuggerPackage.s_Instance.GetService<DataConnectionFactory>();
            // When no hierarchy is found, the designer is simply left without one.
            if (MVSDataHelpers.GetViewHierarchy(dataProviderManager, dataExplorerConnectionManager,
                    dataConnFactory, connection, out dataViewHierarchy))
            {
                designer.DataViewHierarchy = dataViewHierarchy;
            }
            // The cast gives null for any other designer type, which skips statement mode.
            scriptView = designer as ScriptViewDesigner;

            if (scriptView != null)
            {
                scriptView.SetAlwaysStatementMode(true);
            }
        }

        #endregion

    }
}
