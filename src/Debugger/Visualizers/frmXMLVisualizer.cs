using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Drawing;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Debugger.Visualizers
{
    public partial class frmXMLVisualizer : Form
    {
        ToolTip closeButtonTextTip = new ToolTip();
        private bool isXML;
        public frmXMLVisualizer(bool isXML, bool isHTML)
        {
            this.isXML = isXML;
            InitializeComponent();
            InitializeNLS();//NLS
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        }

        private void InitializeNLS()
        {
            this.Text = CNLS.loadString(isXML ? "XML_Visualizer_Title" : "HTML_Visualizer_Title");
            this.lblExpression.Text = CNLS.loadString("Picture_Video_Audio_Expression_Label") + ":";
            this.btnClose.Text = CNLS.loadString("Picture_Video_Audio_Close_Button");
            this.lblProgress.Text = CNLS.loadString("Progress")+":";

            this.closeButtonTextTip.SetToolTip(this.btnClose, CNLS.loadString("Tip_Close_Window")); 
        }

        public void UpdateProgressBar()
        {
            string progressText;
            progressText = lblProgress.Text;

            if (progressText.Length > 180)
            {
                progressText = CNLS.loadString("Progress") + ":";//NLS
            }

            lblProgress.Text = progressText + ".";
            lblProgress.Update();
            lblProgress.Refresh();
        }

        public TextBox getTxtExpression()
        {
            return txtExpression;
        }

        //an XML value is shown indented; an HTML value (or XML that does not parse) as it came
        public void setXml(byte[] raw)
        {
            string text = new StreamReader(new MemoryStream(raw), Encoding.UTF8, true).ReadToEnd();
            if (isXML)
            {
                try
                {
                    text = XDocument.Parse(text).ToString();
                }
                catch (XmlException) { }
            }
            txtValue.Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        internal void ResetProgressBar()
        {
            lblProgress.Text = CNLS.loadString("Progress");
            lblProgress.Update();
            lblProgress.Refresh();
        }

        #region events

        //button close
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion
    }
}
