/*
 * Edits the debugger launcher settings of a project configuration (the enable flag, session
 * manager connection name, host and port) through the COM IPropertyPage contract. The host calls
 * SetPageSite, then SetObjects, which wraps each IVsCfg as a DebuggerLauncherCfg and fills the
 * controls in InitializePage while initializationInProgress suppresses dirty tracking. Activate
 * then reparents the control and applies the dialog font and texts. Each change handler compares a
 * control with the value stored in launcherCfg and sets IsDirty, which reports a status bitmask to
 * the site. Apply writes the controls back, using getSessionManagerPortValue to parse the port.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Drawing;

namespace IBM.Data.Tools.Debugger
{
    [Guid("e520da37-0d06-46cc-b687-7abcb83af7ca")]
    [ComVisible(false)]
    internal partial class DB2SQLDebuggerPropertyPage : UserControl, IPropertyPage
    {
        /// <summary>
        /// The setter acts only when the value actually changes outside initialization. Dirty
        /// reports PROPPAGESTATUS_DIRTY, plus PROPPAGESTATUS_VALIDATE when the port text parses;
        /// clean reports PROPPAGESTATUS_CLEAN alone. For example, typing "80x" into the port box
        /// reports DIRTY without VALIDATE.
        /// </summary>
        protected bool IsDirty
        {
            get { return isDirty; }
            set
            {
                IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 4, fileName);

                // InitializePage assigns control values, which fires the change handlers. Without
                // the initializationInProgress check, loading a configuration would mark the page
                // dirty. Repeating the same value also skips a second notification to the site.
                if (value != isDirty && !initializationInProgress)
                {
                    isDirty = value;

                    uint updateBitmask = 0;
                    if (isDirty)
                    {
                        updateBitmask |= (uint)PROPPAGESTATUS.PROPPAGESTATUS_DIRTY;
                        // The validate bit is added only when the port text is empty, equals the
                        // default port text, or parses as 0 to 65535.
                        if (IsPageValid())
                            updateBitmask |= (uint)PROPPAGESTATUS.PROPPAGESTATUS_VALIDATE;
                    }
                    else
                    {
                        updateBitmask = (uint)PROPPAGESTATUS.PROPPAGESTATUS_CLEAN;
                    }

                    // Before SetPageSite has run, m_site is null, so the status is not reported,
                    // but isDirty is still updated.
                    if (m_site != null)
                        m_site.OnStatusChange(updateBitmask);
                }

                trace.Record(0, 0);
            }
        }

        /// <summary>
        /// The page's validity depends only on the port text. The parsed value is discarded.
        /// </summary>
        private bool IsPageValid()
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 7, fileName);
            ushort dummy;
            bool isValid = getSessionManagerPortValue(sessionManagerPortText.Text, out dummy);
            trace.Record(0, isValid ? 1 : 0);
            return isValid;
        }

        private const int WM_KEYFIRST = 0x0100;
        private const int WM_KEYLAST = 0x0108;
        private const int WM_MOUSEFIRST = 0x0200;
        private const int WM_MOUSELAST = 0x020A;
        private const int SW_HIDE = 0;

        private const IBM.Data.Tools.db2vutlx.MethodTrace.Area TraceCategory = (IBM.Data.Tools.db2vutlx.MethodTrace.Area)9;

        // while set, changes made by filling the page are not reported as dirty
        private bool initializationInProgress = true;
        /// <summary>
        /// Written only through the IsDirty setter, so every change goes through its guards.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// The configuration being edited. SetObjects sets it, or sets it to null when given no
        /// objects. The change handlers read it as the baseline that decides dirtiness, and Apply
        /// writes to it.
        /// </summary>
        private DebuggerLauncherCfg launcherCfg;

        /// <summary>
        /// Set by SetPageSite. It receives status changes and is also queried as a service provider
        /// for the help services.
        /// </summary>
        protected IPropertyPageSite m_site;

        /// <summary>
        /// File name passed to every TraceTool created in this class.
        /// </summary>
        private static readonly string fileName = @"DB2SQLPropertyPage.cs";

        /// <summary>
        /// InitializeComponent must run before the label texts are assigned because it creates the
        /// controls. initializationInProgress starts true and is cleared only at the end of
        /// InitializePage, so no change counts as dirty until a configuration has been loaded.
        /// </summary>
        public DB2SQLDebuggerPropertyPage()
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 4, fileName);
            InitializeComponent();
            trace.Record(0, 0);
            sessionManagerConnectionLabel.Text = IBM.Data.Tools.Utilities.Common.CNLS.loadString("ACC_DPCONNECTION");
            label1.Text = IBM.Data.Tools.Utilities.Common.CNLS.loadString("ACC_DPCONNECTION");
            sessionManagerPortLabel.Text = IBM.Data.Tools.Utilities.Common.CNLS.loadString("ACC_DPPORT");
        }

        #region IPropertyPage Members

        public void Activate(IntPtr hWndParent,
            RECT[] pRect,
            int bModal)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 2, fileName);

            // the actual instance might not use the passing in parent hWnd but some other control as
            // its elaborate parent window. So let us start by calling SetParent.
            Microsoft.VisualStudio.Win32Methods.SetParent(this.Handle, hWndParent);

            // If reading the dialog font fails, the exception is swallowed and the designer font
            // stays, so activation continues.
            try
            {
                string fontname;
                IBM.Data.Tools.db2vcxml.DialogFont.GetName(out fontname);
                float fontsize;
                IBM.Data.Tools.db2vcxml.DialogFont.GetSize(out fontsize);
                // Keeps the label's existing font style and changes only the face and size.
                resetConnectionsLabel.Font = new Font(fontname, fontsize, resetConnectionsLabel.Font.Style);

            }
            catch
            { }
            // Replaces the texts the constructor set for the port and connection labels. label1
            // keeps its constructor text.
            sessionManagerPortLabel.Text = ResourceIDs.SessionManagerPortLabel;
            enableDB2SQLDebugging.Text = ResourceIDs.EnableIBMDebuggingLabel;
            sessionManagerConnectionLabel.Text = ResourceIDs.SessionManagerConnectionLabel;
            this.Name = ResourceIDs.UnifiedDebuggerProjectPropertyPageTitle;
            resetConnectionsLabel.Text = ResourceIDs.ConnectionAssociationResetDescription;
            resetAssociationsButton.Text = ResourceIDs.ConnectionAssociationResetLabel;

            // point the help manager to our help page
            var sp = m_site as System.IServiceProvider;
            if (sp != null) 
            {
                var helpService = sp.GetService(typeof(IHelpService)) as IHelpService;
                if (helpService != null)
                {
                    helpService.AddContextAttribute("keyword", "value", HelpKeywordType.F1Keyword);
                }
            }

            trace.Record(0, 0);
        }

        /// <summary>
        /// Stores the checkbox, connection name and host before the port is validated. An invalid
        /// port therefore throws after those three are already written, and IsDirty stays true. The
        /// port text is trimmed first, so " 8001 " stores 8001, while empty text or the default
        /// port text stores 0.
        /// </summary>
        public int Apply()
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 2, fileName);

            int retVal = VSConstants.S_OK;
            launcherCfg.DB2SQLDebuggingEnabled = enableDB2SQLDebugging.Checked;
            launcherCfg.SessionManagerConnectionName = sessionManagerConnectionNameCombo.Text;
            launcherCfg.SessionManagerHost = txtHostName.Text;

            ushort sessionManagerPortValue;

            string portText = sessionManagerPortText.Text.Trim();
            if (!getSessionManagerPortValue(portText, out sessionManagerPortValue))
            {
                throw new InvalidSessionPortValueException();
            }

            launcherCfg.SessionManagerPort = sessionManagerPortValue;

            // Reports PROPPAGESTATUS_CLEAN to the site.
            IsDirty = false;
            trace.Record(0, retVal);
            return retVal;
        }

        /// <summary>
        /// Copies launcherCfg into the controls. The finally block clears initializationInProgress
        /// even if loading throws, so later edits are tracked again.
        /// </summary>
        private void InitializePage()
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 3, fileName);
            initializationInProgress = true;
            try
            {
                if (launcherCfg != null)
                {
                    // Fills the combo items before setting its text. The dirty value that
                    // RefreshConnectionList computes is ignored here because initialization is in
                    // progress.
                    RefreshConnectionList();
                    sessionManagerConnectionNameCombo.Text = launcherCfg.SessionManagerConnectionName;

                    string hostName = launcherCfg.SessionManagerHost;
                    // A null or whitespace-only host leaves the textbox contents as they were.
                    if (hostName != null && hostName.Trim().Length > 0)
                    {
                        txtHostName.Text = hostName;
                    }

                    // SessionManagerPort is numeric, so its string is digits. A stored 0 gives
                    // "0", isDefaultPort becomes true, and the box shows the default port text. A
                    // stored 8001 shows "8001".
                    string portText = launcherCfg.SessionManagerPort.ToString();
                    int portNumber = 0;
                    bool isDefaultPort = portText != null && int.TryParse(portText, out portNumber) && portNumber == 0;

                    if (portText == null
                        || portText.Length == 0
                        || String.Compare(portText, ResourceIDs.DefaultSessionManagerPortMagicValue.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0
                        || isDefaultPort)
                    {
                        sessionManagerPortText.Text = ResourceIDs.DefaultSessionManagerPortMagicValue;
                    }
                    else
                    {
                        sessionManagerPortText.Text = portText;
                    }

                    // Setting Checked fires CheckedChanged, which is harmless while
                    // initializationInProgress is true.
                    enableDB2SQLDebugging.Checked = launcherCfg.DB2SQLDebuggingEnabled;
                    // The reset button is enabled only when the configuration currently has a
                    // connection map.
                    resetAssociationsButton.Enabled = launcherCfg.HasConnectionMap();
                    // Each time the list is opened, sessionManagerConnectionNameCombo_DropDown
                    // calls RefreshConnectionList to reload the names.
                    sessionManagerConnectionNameCombo.DropDown += new EventHandler(sessionManagerConnectionNameCombo_DropDown);
                    txtHostName.BackColor = SystemColors.Window;
                }
            }
            finally
            {
                initializationInProgress = false;
                trace.Record(0, 0);
            }
        }

        /// <summary>
        /// Nothing is released or hidden on deactivation.
        /// </summary>
        void IPropertyPage.Deactivate()
        {
        }

        /// <summary>
        /// cb carries the struct size for marshaling, and the page size comes from the control's
        /// current size. A null or empty array causes the info to be dropped without error.
        /// </summary>
        public void GetPageInfo(PROPPAGEINFO[] pPageInfo)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 3, fileName);

            PROPPAGEINFO pageInfo = new PROPPAGEINFO();
            pageInfo.cb = (uint) Marshal.SizeOf(typeof (PROPPAGEINFO));
            pageInfo.dwHelpContext = 0;
            pageInfo.pszDocString = null;
            pageInfo.pszHelpFile = null;
            pageInfo.pszTitle = ResourceIDs.UnifiedDebuggerProjectPropertyPageTitle;
            pageInfo.SIZE.cx = this.Size.Width;
            pageInfo.SIZE.cy = this.Size.Height;

            if ((pPageInfo != null) && (pPageInfo.Length > 0))
            {
                pPageInfo[0] = pageInfo;
            }

            trace.Record(0, 0);
        }

        /// <summary>
        /// Shows the topic only when the site provides the Visual Studio Help service. Otherwise
        /// the call does nothing.
        /// </summary>
        public void Help(string pszHelpDir)
        {
            var sp = m_site as System.IServiceProvider;
            var help = sp == null ? null : sp.GetService(typeof(Microsoft.VisualStudio.VSHelp.Help)) as Microsoft.VisualStudio.VSHelp.Help;
            if (help != null)
                help.DisplayTopicFromF1Keyword("an_keyword");
        }

        /// <summary>
        /// Follows the COM convention: S_OK means dirty and S_FALSE means clean.
        /// </summary>
        public int IsPageDirty()
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 5, fileName);
            int retVal;
            if (IsDirty)
                retVal = VSConstants.S_OK;
            else
                retVal = VSConstants.S_FALSE;
            trace.Record(0, retVal);
            return retVal;
        }

        /// <summary>
        /// Only the rectangle's top-left corner is used, so the page moves but is not resized. A
        /// null or empty array throws.
        /// </summary>
        void IPropertyPage.Move(RECT[] pRect)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 4, fileName);

            if (pRect == null)
            {
                throw new ArgumentNullException("pRect");
            }

            if (pRect.Length > 0)
            {
                RECT rect = pRect[0];

                this.Location = new System.Drawing.Point (rect.left, rect.top);
            }
            else
            {
                throw new ArgumentNullException("pRect");
            }

            trace.Record(0, 0);
        }

        /// <summary>
        /// Each IVsCfg among the first cObjects entries replaces launcherCfg and refills the page,
        /// so the last one wins. For example, [other, cfgA, cfgB] leaves the page on cfgB. With
        /// zero objects, launcherCfg becomes null but the controls keep their contents.
        /// </summary>
        public void SetObjects(uint cObjects, object[] ppunk)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 2, fileName);

            int i = 0;

            if (cObjects != 0)
            {
                // An array shorter than the declared count is rejected before any element is read.
                if (ppunk.Length < cObjects)
                {
                    throw new ArgumentOutOfRangeException("cObjects");
                }

                IVsCfg cfg = null;
                for (; i < cObjects; i++)
                {
                    cfg = ppunk[i] as IVsCfg;

                    if (cfg != null)
                    {
                        launcherCfg = GetFlavoredCfgFromIVsCfg(cfg);

                        InitializePage();
                    }
                }
            }
            else
            {
                // nothing to set.
                launcherCfg = null;
            }

            trace.Record(0, 0);
        }

        private DebuggerLauncherCfg GetFlavoredCfgFromIVsCfg(IVsCfg cfg)
        {
            return DebuggerLauncherCfg.GetFlavoredCfgFromIVsCfg(cfg);
        }

        public void SetPageSite(IPropertyPageSite pPageSite)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 2, fileName);
            m_site = pPageSite;
            trace.Record(0, 0);
        }

        /// <summary>
        /// SW_HIDE (0) hides the page, and any other show command shows it.
        /// </summary>
        public void Show(uint nCmdShow)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 2, fileName);
            if (nCmdShow == SW_HIDE)
            {
                this.Hide();
            }
            else
            {
                this.Show();
            }
            trace.Record(0, 0);
        }

        /// <summary>
        /// Only pMsg[0] is read. It is wrapped as a WinForms Message and given to the control that
        /// owns its window, and S_OK means that control consumed it. wParam and lParam are copied
        /// back because PreProcessMessage may change them.
        /// </summary>
        public int TranslateAccelerator(MSG[] pMsg)
        {
            Message msg = Message.Create(pMsg[0].hwnd, (int)pMsg[0].message, pMsg[0].wParam, pMsg[0].lParam);
            int retValue;

            Control ctrl = Control.FromHandle(msg.HWnd);
            bool processed = ctrl != null && ctrl.PreProcessMessage(ref msg);

            if (processed)
            {
                retValue = VSConstants.S_OK;
            }
            else
            {
                retValue = VSConstants.S_FALSE;
            }
            pMsg[0].lParam = msg.LParam;
            pMsg[0].wParam = msg.WParam;
            return retValue;
        }
        #endregion

        /// <summary>
        /// Invalid text always marks the page dirty. Valid text marks it dirty only when the value
        /// differs from the stored port. With 8001 stored, "8001" changes nothing, while "" parses
        /// to 0 and marks it dirty. Typing the original value back never clears the dirty state.
        /// </summary>
        private void sessionManagerPortText_TextChanged(object sender, EventArgs e)
        {
            uint oldPortNumber = 0;
            ushort newPortNumber = 0;

            oldPortNumber = launcherCfg.SessionManagerPort;
            if (!getSessionManagerPortValue(sessionManagerPortText.Text.Trim(), out newPortNumber))
            {
                IsDirty = true;
                return;
            }
            // The ushort is widened to uint for the comparison.
            if (oldPortNumber == newPortNumber)
            {
                return;
            }

            IsDirty = true;
        }

        
        /// <summary>
        /// Marks the page dirty when the checkbox differs from the stored flag.
        /// </summary>
        private void enableDB2SQLDebugging_CheckedChanged(object sender, EventArgs e)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 3, fileName);
            bool oldState = false;

            oldState = launcherCfg.DB2SQLDebuggingEnabled;
            if (enableDB2SQLDebugging.Checked != oldState)
            {
                IsDirty = true;
            }
            trace.Record(0, 0);
        }

        /// <summary>
        /// Compares the combo text, not its selected item, with the stored connection name.
        /// </summary>
        private void sessionManagerConnectionNameCombo_SelectedValueChanged(object sender, EventArgs e)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 3, fileName);
            string oldSelection = "";

            oldSelection = launcherCfg.SessionManagerConnectionName;
            if (sessionManagerConnectionNameCombo.Text != oldSelection)
            {
                IsDirty = true;
            }
            trace.Record(0, 0);
        }


        /// <summary>
        /// Remembers the current text, then reloads the items from the data explorer connections
        /// for both DB2 provider invariant names. The text is kept only if that name is still
        /// listed and is blanked otherwise. For example, "DSN1" missing from the new list becomes
        /// "" and marks the page dirty.
        /// </summary>
        private void RefreshConnectionList()
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 3, fileName);

            List<string> connectionNames = null;
            DataExplorerConnectionManager connMgr = DebuggerPackage.s_Instance.GetService<DataExplorerConnectionManager>();
            DataProviderManager dataProviderManager = DebuggerPackage.s_Instance.GetService<DataProviderManager>();
            string[] providerInvariantNames = new string[] { DB2VSPackage.DB2ProviderInvariantName, DB2VSPackage.DB2ProviderCfgParserInvariantName };

            string previousConnectionString = sessionManagerConnectionNameCombo.Text;
            sessionManagerConnectionNameCombo.Items.Clear();
            if (IBM.Data.Tools.db2vcnui.MVSDataHelpers.GetAllConnectionNames(connMgr, dataProviderManager, providerInvariantNames, out connectionNames))
            {
                foreach (string x in connectionNames)
                {
                    sessionManagerConnectionNameCombo.Items.Add(x);
                }
            }

            if (connectionNames.Contains(previousConnectionString))
            {
                sessionManagerConnectionNameCombo.Text = previousConnectionString;
            }
            else
            {
                sessionManagerConnectionNameCombo.Text = "";
            }

            // This can only raise the dirty state. An existing dirty state is never cleared here.
            if (!IsDirty)
            {
                IsDirty = (sessionManagerConnectionNameCombo.Text != previousConnectionString);
            }

            trace.Record(0, 0);
        }

        // helper that determines the value of sessionManagerPort w.r.t. the magic session manager port value.
        // returns false if something is wrong with value.
        // can return 0 on success, in which case the magic value must be substituted to obtain the right value.
        private bool getSessionManagerPortValue(string sessionManagerPort, out ushort sessionManagerPortValue) 
        {
            bool valueIsOk = false;
            // Null or empty text is accepted as a valid port and yields 0.
            if (sessionManagerPort == null || sessionManagerPort.Length == 0)
            {
                sessionManagerPortValue = 0;
                valueIsOk = true;
            }
            else
            {
                // The default port text matches regardless of case under the current culture.
                if (String.Compare(sessionManagerPort, ResourceIDs.DefaultSessionManagerPortMagicValue.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    sessionManagerPortValue = 0; 
                    valueIsOk = true;
                }
                else
                {
                    // ushort.TryParse rejects negatives, values above 65535 and non-digits, so
                    // "70000" and "-1" fail. "0" succeeds, giving the same result as the default
                    // text.
                    valueIsOk = ushort.TryParse(sessionManagerPort, out sessionManagerPortValue);
                }
                
            }
            return valueIsOk;
        }

        /// <summary>
        /// Clears the map in the configuration at once, without waiting for Apply and without
        /// marking the page dirty. The button stays disabled until a later InitializePage finds a
        /// map.
        /// </summary>
        private void resetAssociationsButton_Click(object sender, EventArgs e)
        {
            launcherCfg.ResetConnectionMap();
            resetAssociationsButton.Enabled = false;
        }

        /// <summary>
        /// Marks the page dirty when the host text differs from the stored host.
        /// </summary>
        private void txtHostName_TextChanged(object sender, EventArgs e)
        {
            IBM.Data.Tools.db2vutlx.TraceTool trace = new IBM.Data.Tools.db2vutlx.TraceTool("", TraceCategory, 3, fileName);
            string oldHostName = launcherCfg.SessionManagerHost;
            if (txtHostName.Text != oldHostName)
            {
                IsDirty = true;
            }
            trace.Record(0, 0);
        }

        /// <summary>
        /// Wired to the label's Click event in InitializeComponent and does nothing.
        /// </summary>
        private void sessionManagerConnectionLabel_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Wired to label1's Click event and does nothing.
        /// </summary>
        private void label1_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Wired to SelectedIndexChanged and does nothing. Dirty tracking for the combo happens in
        /// SelectedValueChanged.
        /// </summary>
        private void sessionManagerConnectionNameCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }

}
