/*
 * Shows an image value in a window. The constructor lays out the controls, replaces their
 * placeholder texts with localized strings and centres the form. Callers get the expression and
 * picture boxes through getters, and setImage and setInfo switch between the picture and a message
 * label. UpdateProgressBar adds dots to the progress label.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Debugger.Visualizers
{
    public partial class frmImageVisualizer : Form
    {
        ToolTip closeButtonTextTip = new ToolTip();
        public frmImageVisualizer()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it overwrites the placeholder texts on
            // controls that method creates.
            InitializeNLS();//NLS
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        }

        private void InitializeNLS()
        {
            this.Text = CNLS.loadString("Picture_Video_Audio_Title");
            this.lblExpression.Text = CNLS.loadString("Picture_Video_Audio_Expression_Label") + ":";
            this.btnClose.Text = CNLS.loadString("Picture_Video_Audio_Close_Button");
            this.lblProgress.Text = CNLS.loadString("Progress")+":";

            this.closeButtonTextTip.SetToolTip(this.btnClose, CNLS.loadString("Tip_Close_Window")); 
        }

        public void UpdateProgressBar()
        {
            string progressText;
            progressText = lblProgress.Text;

            // Each call adds one dot to the label. A text longer than 180 characters starts again
            // at the localized "Progress:" prefix, so 181 characters become the prefix plus one
            // dot.
            if (progressText.Length > 180)
            {
                progressText = CNLS.loadString("Progress") + ":";//NLS
            }

            lblProgress.Text = progressText + ".";
            // Update and Refresh repaint the label at once, so the dots appear even while the UI
            // thread is busy and not processing paint messages.
            lblProgress.Update();
            lblProgress.Refresh();
        }

        public TextBox getTxtExpression()
        {
            return txtExpression;
        }

        public PictureBox getPictureBox()
        {
            return pictureBox;
        }

        public void setImage(Image image)
        {
            lblInfo.Visible = false;
            pictureBox.Image = image;
        }

        public void setInfo(string info)
        {
            // Clearing the image uncovers the message label, which sits under the picture box near
            // the same corner.
            pictureBox.Image = null;
            lblInfo.Text = info;
            lblInfo.Visible = true;
        }

        internal void ResetProgressBar()
        {
            // Removes all dots and repaints at once, as UpdateProgressBar does.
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

        //the shown image is released with the window
        protected override void OnClosed(EventArgs e)
        {
            if (pictureBox.Image != null)
                pictureBox.Image.Dispose();
            base.OnClosed(e);
        }
        #endregion
    }
}
