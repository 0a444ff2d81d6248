/*
 * Plays the debugged variable's value as audio or video inside an embedded web browser, after the
 * user picks a file extension. The constructor keeps both format groups disabled until setVideo or
 * a format selection turns them on. Picking a format runs the matching CheckedChanged handler,
 * which calls initFileFormat. That unchecks every other format in both groups, copies the value's
 * source file to a destination whose name carries the chosen extension, writes (or reuses) an HTML
 * page that embeds a media plugin pointing at that copy, and then points a fresh WebBrowser at the
 * page. Both file paths come from the static DB2DebugCustomViewer getters, so those must be ready
 * before any format is chosen.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Debugger.Visualizers
{
    public partial class frmVideoAudioVisualizer : Form
    {
        /// <summary>
        /// Tooltip for the close button; it is attached in InitializeNLS and lives as long as the
        /// form.
        /// </summary>
        ToolTip closeButtonTextTip = new ToolTip();
        /// <summary>
        /// Builds the form: designer layout first, then localized texts, then locks both format
        /// groups so no format can be picked until setVideo or initFileFormat enables them.
        /// </summary>
        public frmVideoAudioVisualizer()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it writes into controls that
            // InitializeComponent creates; until then the labels show the designer's placeholder
            // texts.
            InitializeNLS();//NLS
            this.audioBox.Enabled = false;
            this.videoBox.Enabled = false;
            // Centers the window on the screen rather than placing it where Windows chooses.
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Replaces every designer placeholder text with a localized string from CNLS and attaches
        /// the close-button tooltip; the expression and progress labels get a trailing colon added
        /// here, not in the resource.
        /// </summary>
        private void InitializeNLS()
        {
            this.Text = CNLS.loadString("Picture_Video_Audio_Title");
            this.lblExpression.Text = CNLS.loadString("Picture_Video_Audio_Expression_Label") + ":";
            // The same resource key is loaded again in initFileFormat with the chosen format as an
            // argument; here it is loaded with no argument, for the state before any format is
            // picked.
            this.lblFileFormat.Text = CNLS.loadString("Picture_Video_Audio_No_File_Label");
            this.audioBox.Text = CNLS.loadString("Picture_Video_Audio_Audio_Format_Label");
            this.videoBox.Text = CNLS.loadString("Picture_Video_Audio_Video_Format_Label");
            this.btnClose.Text = CNLS.loadString("Picture_Video_Audio_Close_Button");
            // UpdateProgressBar later appends dots to this text, so it must start from the same
            // "Progress" plus colon that UpdateProgressBar resets to.
            this.lblProgress.Text = CNLS.loadString("Progress")+":";

            this.closeButtonTextTip.SetToolTip(this.btnClose, CNLS.loadString("Tip_Close_Window")); 
        }

        /// <summary>
        /// Animates progress by appending one dot per call to the progress label. Once the text
        /// grows past 180 characters it restarts from the localized "Progress" plus colon before
        /// the dot is added. So "Progress:" becomes "Progress:." then "Progress:.." and so on, and
        /// after the wrap it is back to "Progress:.".
        /// </summary>
        public void UpdateProgressBar()
        {
            string progressText;
            progressText = lblProgress.Text;

            // The limit keeps the label from growing without end during a long operation; a text
            // of exactly 180 characters still gets one more dot.
            if (progressText.Length > 180)
            {
                progressText = CNLS.loadString("Progress") + ":";//NLS
            }

            lblProgress.Text = progressText + ".";
            // Update and Refresh force an immediate repaint, so each new dot shows even while the
            // UI thread is busy and the normal paint messages are not being handled.
            lblProgress.Update();
            lblProgress.Refresh();
        }

        /// <summary>
        /// Exposes the expression text box so the caller can fill in or read the expression being
        /// shown.
        /// </summary>
        public TextBox getTxtExpression()
        {
            return txtExpression;
        }

        /// <summary>
        /// Unlocks both format groups so the user can choose a format; it checks only the audio
        /// group and sets both together, since the two are always enabled as a pair in this class.
        /// </summary>
        public void setVideo()
        {
            try
            {
                // The two groups are only switched on here and in initFileFormat, and never off
                // again after the constructor, so this check just skips a redundant assignment.
                if (audioBox.Enabled == false)
                {
                    this.audioBox.Enabled = true;
                    this.videoBox.Enabled = true;
                }
            }
            catch {}                        
        }

        /// <summary>
        /// Copies the variable's source file to a destination named after the chosen extension,
        /// which is the file the generated HTML page plays.
        /// </summary>
        private void createMediaFormat(string ext)
        {
            //get the current variable value
            string sourceFile;
            string destFile;
            // Source path of the current variable value, supplied by DB2DebugCustomViewer.
            sourceFile = DB2DebugCustomViewer.getVarValueSource();

            // The extension is appended twice: if the image location is "X" and ext is "mp3", the
            // copy is "X.mp3.mp3". CreateHtml builds the same name, so the two must stay in step.
            destFile = DB2DebugCustomViewer.getImageSourceLocation() + "." + ext + "." + ext;

            // An existing copy is overwritten, so picking a format again refreshes the file from
            // the current source; the else branch copies without overwrite because no file is
            // there.
            if (System.IO.File.Exists(destFile))
            {
                System.IO.File.Copy(sourceFile, destFile, true);
            }
            else
            {
                System.IO.File.Copy(sourceFile, destFile);
            }           
        }

        /// <summary>
        /// Returns the path of the HTML page for the given extension, for example "X.mp3.html" for
        /// image location "X". The page is written only when no file exists at that path; an
        /// existing page is reused as it is.
        /// </summary>
        private string getHtmlFormat(string ext)
        {
            System.IO.StreamWriter outputFile = null; 
            System.IO.FileStream outputStream = null;

            string destFileName;
            // One page per extension, in the same folder as the media copy from createMediaFormat,
            // which matters because the page refers to that copy by bare file name.
            destFileName = DB2DebugCustomViewer.getImageSourceLocation() + "." + ext + ".html";

            
            // Since an existing page is returned unchanged, its contents only need to depend on
            // ext and the image location, which is all CreateHtml uses.
            if (!System.IO.File.Exists(destFileName))//the destination file doesn't exist: create a new one
            {
                outputStream = System.IO.File.Create(destFileName);
                if (outputStream == null)
                {
                    return null;
                }
                // The writer and stream are closed before returning, so the browser can open the
                // file that has just been written.
                outputFile = new System.IO.StreamWriter(outputStream);
                outputFile.Write(CreateHtml(ext));
                outputFile.Close();
                outputStream.Close();
                outputFile = null;
                outputStream = null;
            }

            return destFileName;
        }

        /// <summary>
        /// Builds the HTML page text: a full-size object and embed pair for a media plugin with
        /// autoplay on, whose source is the media copy from createMediaFormat.
        /// </summary>
        private string CreateHtml(string ext)
        {            
            StringBuilder htmlCode = new StringBuilder();
            htmlCode.Append("<html>");
            htmlCode.Append("<head><title> </title><style type=\"text/css\"></style></head>");
            htmlCode.Append("<body>");
            htmlCode.Append("<object id=\"vlc\" width=\"100%\" height=\"100%\" classid=\"clsid:9BE31822-FDAD-461B-AD51-BE1D1C159921\"");
            htmlCode.Append(" codebase=\"http://download.videolan.org/pub/videolan/vlc/0.9.4/win32/axvlc-0.9.4.cab\"> <param name=\"RunCode_Flag\" value=\"0\"/>");
            // Only the file name is used, so the browser resolves it against the folder of the
            // HTML page. For image location "X" and ext "wav" the source becomes the file name of
            // "X.wav.wav".
            htmlCode.Append(" <embed type=\"application/x-vlc-plugin\" version=\"VideoLAN.VLCPlugin.1\" autoplay=\"yes\" src=\"" + System.IO.Path.GetFileName(DB2DebugCustomViewer.getImageSourceLocation() + "." + ext + "." + ext) + "\"");
            htmlCode.Append(" id=\"vlc\" width=\"100%\" height=\"100%\">");
            htmlCode.Append(" </embed>");
            htmlCode.Append(" </object>");
            htmlCode.Append("</body>");
            htmlCode.Append("</html>");
            
            return htmlCode.ToString();
        }

        /// <summary>
        /// Puts the progress label back to the bare localized "Progress" with no colon, and
        /// repaints at once. A following UpdateProgressBar call then yields "Progress.", since the
        /// wrap to "Progress" plus colon happens only past 180 characters.
        /// </summary>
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
            // Releases the browser before closing, then closes and disposes the form. Any
            // exception from these steps is dropped, so the click never raises an error dialog.
            try
            {
                webBrowser.Dispose();
                Close();
                Dispose();
            }
            catch { }
        }
        /// <summary>
        /// Releases the browser on every way the form can close, not only through the close button.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            webBrowser.Dispose();
            base.OnClosed(e);
        }

        /// <summary>
        /// Turns a byte array into lowercase hex, two characters per byte: bytes 0x0A and 0xFF give
        /// "0aff". The builder is sized to twice the length up front; an empty array gives an empty
        /// string.
        /// </summary>
        private static string ByteArrayToLowerHex(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }//END ByteArrayToLowerHex
        /// <summary>
        /// Same conversion as ByteArrayToLowerHex but with uppercase digits: bytes 0x0A and 0xFF
        /// give "0AFF".
        /// </summary>
        public static string ByteArrayToUpperHex(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            for (int i = 0; i < ba.Length; i++)
            {
                hex.Append(ba[i].ToString("X2"));
            }
            return hex.ToString();
        }//END ByteArrayToUpperHex

        /// <summary>
        /// Carries out the choice of one format. It clears every other radio button, copies the
        /// media file, gets the HTML page, loads it in a new browser, enables both groups and shows
        /// the chosen format in the label. sFormat is the bare extension without a dot, as the
        /// handlers pass it.
        /// </summary>
        private void initFileFormat(RadioButton radioButton, string sFormat)
        {
            string sSource = null;
            // The buttons sit in two different group boxes, and automatic radio exclusion only
            // works within one container, so each branch clears the other nineteen by hand across
            // both groups. Clearing a button raises its CheckedChanged, but the handlers ignore
            // events where Checked is false, so there is no recursion.
            if (radioButton == rdbAsf)
            {
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbAsx)
            {
                rdbAsf.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbAvi)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbFlv)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbMp4)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbMpg)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbRm)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbSwf)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbVob)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbWmv)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbAac)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbAif)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbIff)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbM3u)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbMid)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbMp3)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbMpa)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbRa)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbWav.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbWav)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWma.Checked = false;
            }
            else if (radioButton == rdbWma)
            {
                rdbAsf.Checked = false;
                rdbAsx.Checked = false;
                rdbAvi.Checked = false;
                rdbFlv.Checked = false;
                rdbMp4.Checked = false;
                rdbMpg.Checked = false;
                rdbRm.Checked = false;
                rdbSwf.Checked = false;
                rdbVob.Checked = false;
                rdbWmv.Checked = false;
                rdbAac.Checked = false;
                rdbAif.Checked = false;
                rdbIff.Checked = false;
                rdbM3u.Checked = false;
                rdbMid.Checked = false;
                rdbMp3.Checked = false;
                rdbMpa.Checked = false;
                rdbRa.Checked = false;
                rdbWav.Checked = false;
            }

            // Order matters: the media copy must exist before the page is loaded, because the page
            // autoplays it by file name as soon as the browser opens it.
            this.createMediaFormat(sFormat);
            sSource = this.getHtmlFormat(sFormat);
            // A null result means no page path is available, and the browser is left as it was.
            if (sSource != null)
            { 
                try
                {
                    this.initWebBrowser(sSource);
                }
                catch (UriFormatException ex)
                {
                    MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Choosing a format also unlocks both groups, in case setVideo has not been called.
            if (!this.audioBox.Enabled)
            {
                this.audioBox.Enabled = true;
                this.videoBox.Enabled = true;
            }

            // The format is passed in quotes as the argument for the localized label, so "mp3" is
            // shown as "\"mp3\"" inside the loaded text.
            lblFileFormat.Text = CNLS.loadString("Picture_Video_Audio_No_File_Label", new string[] { "\"" + sFormat + "\"" });

        }//END_SUB

        /// <summary>
        /// Swaps in a brand-new WebBrowser with the designer's geometry, instead of reusing the old
        /// one, and navigates it to the given local file path. Any exception in here, including
        /// from building the Uri, is dropped, so the panel may be left without a browser.
        /// </summary>
        private void initWebBrowser(string url)
        {
            try
            {
                // The old browser is taken out of the panel before it is disposed, so the panel
                // never holds a disposed control.
                mediaPanel.Controls.Remove(webBrowser);
                webBrowser.Dispose();

                webBrowser = new WebBrowser();
                // Anchor, location, minimum size, name, size and tab index copy the designer
                // settings, so the new browser sits and resizes exactly like the original one.
                webBrowser.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                                                        | AnchorStyles.Left)
                                                        | AnchorStyles.Right)));
                webBrowser.Location = new Point(3, 4);
                webBrowser.MinimumSize = new Size(20, 20);
                webBrowser.Name = "webBrowser";
                webBrowser.Size = new Size(867, 337);
                webBrowser.TabIndex = 1;
                mediaPanel.Controls.Add(webBrowser);

                // A rooted local path such as the one from getHtmlFormat becomes a file URI here;
                // a relative path makes the Uri constructor throw.
                webBrowser.Navigate(new Uri(url));

            }
            catch { }
        }//initWebBrowser

        /// <summary>
        /// Shows the URL the browser ended up on in the file-format label. It uses the webBrowser
        /// field, which initWebBrowser replaces with a new instance on every load.
        /// </summary>
        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            lblFileFormat.Text = webBrowser.Url.ToString();
        }

        /// <summary>
        /// Each format handler follows the same pattern: act only when its own button has become
        /// checked, then hand that button and its extension without a dot to initFileFormat.
        /// </summary>
        private void rdbAsf_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            // Events where the button was unchecked, including those raised when initFileFormat
            // clears the others, are ignored here.
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbAsf, "asf");
            }
        }//END_SUB

        /// <summary>
        /// Video format asx; the pattern is the same as for rdbAsf.
        /// </summary>
        private void rdbAsx_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbAsx, "asx");
            }
        }//END_SUB

        private void rdbAvi_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbAvi, "avi");
            }
        }//END_SUB

        private void rdbFlv_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbFlv, "flv");
            }
        }//END_SUB

        private void rdbMp4_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbMp4, "mp4");
            }
        }//END_SUB

        private void rdbMpg_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbMpg, "mpg");
            }
        }//END_SUB

        private void rdbRm_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbRm, "rm");
            }
        }//END_SUB

        private void rdbSwf_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbSwf, "swf");
            }
        }//END_SUB

        private void rdbVob_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbVob, "vob");
            }
        }//END_SUB

        private void rdbWmv_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbWmv, "wmv");
            }
        }//END_SUB

        /// <summary>
        /// First of the audio handlers; it works exactly like the video ones, since initFileFormat
        /// clears buttons in both groups.
        /// </summary>
        private void rdbAac_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbAac, "aac");
            }
        }//END_SUB

        private void rdbAif_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbAif, "aif");
            }
        }//END_SUB

        private void rdbIff_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbIff, "iff");
            }
        }//END_SUB

        private void rdbM3u_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbM3u, "m3u");
            }
        }//END_SUB

        private void rdbMid_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbMid, "mid");
            }
        }//END_SUB

        private void rdbMp3_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbMp3, "mp3");
            }
        }//END_SUB

        private void rdbMpa_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbMpa, "mpa");
            }
        }//END_SUB

        private void rdbRa_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbRa, "ra");
            }
        }//END_SUB

        private void rdbWav_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbWav, "wav");
            }
        }//END_SUB

        /// <summary>
        /// Last audio handler; its extension "wma" gives the media copy "X.wma.wma" and the page
        /// "X.wma.html" for image location "X".
        /// </summary>
        private void rdbWma_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                this.initFileFormat(rdbWma, "wma");
            }
        }//END_SUB
        #endregion
    }
}
