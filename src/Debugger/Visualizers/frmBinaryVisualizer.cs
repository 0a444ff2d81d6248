using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Debugger.Visualizers
{
    public partial class frmBinaryVisualizer : Form
    {
        ToolTip closeButtonTextTip = new ToolTip();
        ToolTip valueTextTip = new ToolTip();
        public frmBinaryVisualizer()
        {
            InitializeComponent();
            InitializeNLS();//NLS
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        }

        private void InitializeNLS()
        {
            this.Text = CNLS.loadString("Binary_Visualizer_Title");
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

        public void setBinary(byte[] data, string filePath)
        {
            StringBuilder dump = new StringBuilder(data.Length * 4 + 32);
            for (int i = 0; i < data.Length; i += 16)
            {
                dump.Append(i.ToString("X8")).Append("  ");
                for (int j = i; j < i + 16; j++)
                    dump.Append(j < data.Length ? data[j].ToString("X2") + " " : "   ");
                dump.Append(' ');
                for (int j = i; j < i + 16 && j < data.Length; j++)
                    dump.Append(data[j] >= 0x20 && data[j] < 0x7F ? (char)data[j] : '.');
                dump.Append("\r\n");
            }
            txtValue.Text = dump.ToString();
            this.valueTextTip.SetToolTip(this.txtValue, filePath);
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
