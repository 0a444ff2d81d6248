/*
 * A collapsible WinForms control: clicking its header label animates the control's height between
 * the header's height and a stored expanded height, and the body holds a web browser plus two
 * group boxes of format radio buttons. Checking a format button clears every other button, copies
 * the file from DB2DebugCustomViewer.getVarValueSource() into the image source location under a
 * name built from the extension, writes an HTML page embedding that copy if the page does not yet
 * exist, and points the browser at the page. FixedHeight, ScrollIntervalValue and
 * HeaderHeightValue are the state shared by the scrolling code, the Load handler and the public
 * setters.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace IBM.Data.Tools.Debugger.Visualizers
{
    public class ScrollableAudioVideoPanel : UserControl
    {
        /// <summary>
        /// Owns imglstScroll, which is created with this container, so disposing it in Dispose
        /// releases the image list.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblTop;
        private System.Windows.Forms.ImageList imglstScroll;
        private System.Windows.Forms.Panel centralPanel;
        private System.Windows.Forms.GroupBox audioBox;
        private System.Windows.Forms.RadioButton rdbWma;
        private System.Windows.Forms.RadioButton rdbWav;
        private System.Windows.Forms.RadioButton rdbRa;
        private System.Windows.Forms.RadioButton rdbMpa;
        private System.Windows.Forms.RadioButton rdbMp3;
        private System.Windows.Forms.RadioButton rdbMid;
        private System.Windows.Forms.RadioButton rdbM3u;
        private System.Windows.Forms.RadioButton rdbIff;
        private System.Windows.Forms.RadioButton rdbAif;
        private System.Windows.Forms.RadioButton rdbAac;
        private System.Windows.Forms.GroupBox videoBox;
        private System.Windows.Forms.RadioButton rdbWmv;
        private System.Windows.Forms.RadioButton rdbVob;
        private System.Windows.Forms.RadioButton rdbSwf;
        private System.Windows.Forms.RadioButton rdbRm;
        private System.Windows.Forms.RadioButton rdbMpg;
        private System.Windows.Forms.RadioButton rdbMp4;
        private System.Windows.Forms.RadioButton rdbFlv;
        private System.Windows.Forms.RadioButton rdbAvi;
        private System.Windows.Forms.RadioButton rdbAsx;
        private System.Windows.Forms.RadioButton rdbAsf;
        private System.Windows.Forms.Panel mediaPanel;
        private System.Windows.Forms.Panel browserPanel;
        private System.Windows.Forms.WebBrowser webBrowser;
        private System.Windows.Forms.Label lblFileFormat;

        public ScrollableAudioVideoPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets both the stored expanded height and the current height to fh; because Height now
        /// equals fh, the Load handler later copies the same value back into FixedHeight unless the
        /// height changed before Load.
        /// </summary>
        public ScrollableAudioVideoPanel(int fh): this()
        {
            FixedHeight = fh;
            this.Height = fh;
        }

        public Label getLabelTop()
        {

            return lblTop;

        }

        /// <summary>
        /// Expanded height that DoScroll restores; the Load handler replaces it with the control's
        /// Height at load time.
        /// </summary>
        private int FixedHeight = 490;
        /// <summary>
        /// Pixels added or removed per animation step in DoScroll; it must be positive, or neither
        /// loop there ever ends.
        /// </summary>
        private int ScrollIntervalValue = 100;
        /// <summary>
        /// Header height applied to lblTop at load time, so the designer's 30 is replaced by this
        /// value unless HeaderHeight is set to something else.
        /// </summary>
        private int HeaderHeightValue = 33;

        public int ScrollInterval
        {
            get
            {
                return ScrollIntervalValue;
            }
            set
            {
                ScrollIntervalValue = value;
            }
        }
        public int HeaderHeight
        {
            get
            {
                return HeaderHeightValue;
            }
            set
            {
                HeaderHeightValue = value;
                // The setter resizes the header at once, so the change shows even after Load has
                // run.
                lblTop.Height = HeaderHeightValue;
            }
        }

        /// <summary>
        /// Toggles between collapsed and expanded states by comparing the control's height with the
        /// header's height; a height below the header's matches neither branch, and nothing
        /// happens.
        /// </summary>
        private void DoScroll()
        {
            int savedHeight = 0;

            if (this.Height > lblTop.Height)
            {
                // Application.DoEvents lets the control repaint between steps, which makes the
                // shrinking visible as an animation instead of a single jump.
                while (this.Height > lblTop.Height)
                {
                    Application.DoEvents();
                    this.Height -= ScrollIntervalValue;
                }
                // Image index 1 is the key "Collapse.ico" in imglstScroll, index 0 is
                // "Expand.ico"; the last step usually overshoots past the header height, which the
                // assignment below corrects.
                lblTop.ImageIndex = 1;
                this.Height = lblTop.Height;
            }
            else if (this.Height == lblTop.Height)
            {
                // Example with FixedHeight 490, header 33 and interval 100: heights go 133, 233,
                // 333, 433, then 533 because 433 is still within 490, and the assignment after the
                // loop snaps the height back to 490.
                savedHeight = FixedHeight;
                while (this.Height <= savedHeight)
                {
                    Application.DoEvents();
                    this.Height += ScrollIntervalValue;
                }
                lblTop.ImageIndex = 0;
                this.Height = savedHeight;
            }
        }

        private void ScrollablePanel_Load(object sender, System.EventArgs e)
        {
            // Captures the laid-out height as the expanded height, so DoScroll reopens the control
            // to the size it had when first shown.
            FixedHeight = this.Height;
            lblTop.Height = HeaderHeightValue;

        }

        public void lblTop_Click(object sender, EventArgs e)
        {
            DoScroll();
        }

        private void ScrollablePanel_Resize(object sender, System.EventArgs e)
        {
            // Keeps the header as wide as the control, since only its width follows resizing here.
            lblTop.Width =  this.Width;
        }

        public void setFixedHeight(int h)
        {
            FixedHeight = h;
        }

        /// <summary>
        /// These accessors return the child controls themselves, so callers can change their text,
        /// state or navigation directly.
        /// </summary>
        public Label getFileFormat()
        {


            return lblFileFormat;
        }


        public GroupBox getAudioBox()
        {

            return audioBox;
        }


        public GroupBox getVideoBox()
        {

            return videoBox;
        }

        public WebBrowser getWebBrowser()
        {

            return webBrowser;
        }

        /// <summary>
        /// Enables both format boxes when the audio box is disabled; only audioBox is checked, so
        /// the two boxes are assumed to share the same Enabled state, and any exception is
        /// swallowed.
        /// </summary>
        public void setVideo()
        {

                try
                {
                    if (audioBox.Enabled == false)
                    {

                        audioBox.Enabled = true;
                        videoBox.Enabled = true;

                    }
                }
                catch
                {
                    return;

                }

        }

        /// <summary>
        /// Copies the source file to "&lt;location&gt;\imager.&lt;ext&gt;.&lt;ext&gt;", for example
        /// "imager.mp4.mp4" for "mp4"; the first branch overwrites an existing copy, so each
        /// selection refreshes the media file, and any IOException propagates to the radio-button
        /// handler.
        /// </summary>
        private void createMediaFormat(string ext)
        {

            string varValueSource = DB2DebugCustomViewer.getVarValueSource();

            string destPath = DB2DebugCustomViewer.getImageSourceLocation() + "\\imager" + "."
                + ext + "." + ext;

            if (System.IO.File.Exists(destPath))
            {
                System.IO.File.Copy(varValueSource, destPath, true);
            }
            else
            {
                System.IO.File.Copy(varValueSource, destPath);
            }

        }

        /// <summary>
        /// Returns the path "&lt;location&gt;\imager.&lt;ext&gt;.html", writing the page only when
        /// no file exists there; an existing page is reused unchanged, which works because its
        /// content depends only on the extension.
        /// </summary>
        private String getHtmlFormat(string ext)
        {
            System.IO.FileStream fileStream = null;
            string sourcePath = String.Empty;

            sourcePath = DB2DebugCustomViewer.getImageSourceLocation() + "\\imager" + "." + ext + ".html";

            if (System.IO.File.Exists(sourcePath) == false)
            {

                // File.Create overwrites nothing here, since this branch runs only when the file
                // is missing.
                fileStream = System.IO.File.Create(sourcePath);

                if (fileStream != null)
                {

                    System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(fileStream);

                    streamWriter.Write(CreateHtml(ext));

                    streamWriter.Close();
                    fileStream.Close();
                    streamWriter = null; fileStream = null;
                }
                else
                {
                    return null;
                }
            }

            return sourcePath;
        }

        /// <summary>
        /// Builds one page for every format, audio included, using an HTML video element; its
        /// poster and source are relative names, resolved against the page's own directory, and the
        /// source matches the copy written by createMediaFormat.
        /// </summary>
        private string CreateHtml(string ext)
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append( "<html> " );
            s.Append(  "<head> ");
            s.Append(  "    <title>VS.Net DB2 Debugger Visualizer" );
            s.Append(  "    </title>" );
            s.Append(  "    <meta http-equiv=\"content-type\" content=\"text/html; charset=ISO-8859-1\" /> " );
            s.Append(  "</head> " );
            s.Append(   "<body> " );
            s.Append(  "    <video poster=\"imager." + ext + ".png\" controls=\"1\"> " );
            s.Append(  "         <source src=\"imager." + ext + "." + ext + "\" />" );
            s.Append(  "    </video> " );
            s.Append(  "</body> " );
            s.Append( "</html> ");
            return s.ToString();
        }

        #region InitFileFormat

        /// <summary>
        /// The buttons sit in two separate group boxes, and WinForms makes radio buttons exclusive
        /// only within one container, so every button except the chosen one is cleared by hand.
        /// Clearing a button raises its CheckedChanged, but each handler acts only when Checked is
        /// true, so this does not recurse.
        /// </summary>
        private void initFileFormat(RadioButton radioButton, String sFormat )
        {
            String url = null;

            if(radioButton != rdbAsf) {
                rdbAsf.Checked = false;
            }
            if(radioButton != rdbAsx) {
                rdbAsx.Checked = false;
            }
            if(radioButton != rdbAvi) {
                rdbAvi.Checked = false;
            }
            if(radioButton != rdbFlv) {
                rdbFlv.Checked = false;
            }
            if(radioButton != rdbMp4) {
                rdbMp4.Checked = false;
            }
            if(radioButton != rdbMpg) {
                rdbMpg.Checked = false;
            }
            if(radioButton != rdbRm) {
                rdbRm.Checked = false;
            }
            if(radioButton != rdbSwf) {
                rdbSwf.Checked = false;
            }
            if(radioButton != rdbVob) {
                rdbVob.Checked = false;
            }
            if(radioButton != rdbWmv) {
                rdbWmv.Checked = false;
            }
            if(radioButton != rdbAac) {
                rdbAac.Checked = false;
            }
            if(radioButton != rdbAif) {
                rdbAif.Checked = false;
            }
            if(radioButton != rdbIff) {
                rdbIff.Checked = false;
            }
            if(radioButton != rdbM3u) {
                rdbM3u.Checked = false;
            }
            if(radioButton != rdbMid) {
                rdbMid.Checked = false;
            }
            if(radioButton != rdbMp3) {
                rdbMp3.Checked = false;
            }
            if(radioButton != rdbMpa) {
                rdbMpa.Checked = false;
            }
            if(radioButton != rdbRa) {
                rdbRa.Checked = false;
            }
            if(radioButton != rdbWav) {
                rdbWav.Checked = false;
            }
            if(radioButton != rdbWma) {
                rdbWma.Checked = false;
            }

            /* create the requested format */
            createMediaFormat( sFormat );

            /* init target url from created format */
            url = getHtmlFormat( sFormat );

            if(url != null) {

                /* view url in browser */
                try {

                    initWebBrowser( url );
                }
                catch( UriFormatException e ) {
                    MessageBox.Show(e.Message, "DB2 Visualizer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Selecting a format also enables both boxes, as setVideo does.
            if(!audioBox.Enabled) {
                audioBox.Enabled = true;
                videoBox.Enabled = true;
            }

            // The status text is looked up under the key VISUALIZER_FILE_FORMAT, with a message
            // naming the chosen format passed as the argument array.
            lblFileFormat.Text = IBM.Data.Tools.Utilities.Common.CNLS.loadString("VISUALIZER_FILE_FORMAT", new string[] { "Displaying \"" + sFormat + "\" file format" });
        }

        #endregion

        #region Support Routines

        /// <summary>
        /// An absolute local path such as "C:\dir\imager.mp4.html" becomes a file URI; any
        /// exception from building the Uri or from Navigate is caught here and nothing is shown to
        /// the user.
        /// </summary>
        private void initWebBrowser( String url ) {

            try {
                getWebBrowser().Navigate( new Uri( url ) );
            }
            catch( Exception exc ) {
                String msg = exc.Message;
            }
        }

        /// <summary>
        /// Replaces the format text with the browser's current URL.
        /// </summary>
        private void webBrowser_Navigated(Object sender, WebBrowserNavigatedEventArgs e)  {
            lblFileFormat.Text = getWebBrowser().Url.ToString();
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Each handler runs on both checking and unchecking and acts only on the check, passing
        /// its own button and the lowercase extension used in the file names; the remaining
        /// handlers differ only in button and extension.
        /// </summary>
        private void rdbAsf_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbAsf, "asf" );
            }
        }

        private void rdbAsx_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbAsx, "asx" );
            }
        }

        private void rdbAvi_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbAvi, "avi" );
            }
        }

        private void rdbFlv_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbFlv, "flv" );
            }
        }

        private void rdbMp4_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbMp4, "mp4" );
            }
        }

        private void rdbMpg_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbMpg, "mpg" );
            }
        }

        private void rdbRm_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbRm, "rm" );
            }
        }

        private void rdbSwf_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbSwf, "swf" );
            }
        }

        private void rdbVob_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbVob, "vob" );
            }
        }

        private void rdbWmv_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbWmv, "wmv" );
            }
        }

        /// <summary>
        /// Audio handlers follow the same pattern and feed the same browser page as the video ones.
        /// </summary>
        private void rdbAac_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbAac, "aac" );
            }
        }

        private void rdbAif_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbAif, "aif" );
            }
        }

        private void rdbIff_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbIff, "iff" );
            }
        }

        private void rdbM3u_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbM3u, "m3u" );
            }
        }

        private void rdbMid_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbMid, "mid" );
            }
        }

        private void rdbMp3_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbMp3, "mp3" );
            }
        }

        private void rdbMpa_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbMpa, "mpa" );
            }
        }

        private void rdbRa_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbRa, "ra" );
            }
        }

        private void rdbWav_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbWav, "wav" );
            }
        }

        private void rdbWma_CheckedChanged(Object sender, System.EventArgs e ) {
            RadioButton button = sender as RadioButton;

            if(button.Checked) {
                initFileFormat( rdbWma, "wma" );
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released when disposing is true; child controls are
            // disposed by the base class.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the header at the top, 30 pixels high, and the scrollable central panel
        /// directly below it at y 30, holding the browser area and the two format boxes anchored to
        /// its bottom-left. The image list loads its icons from resources with keys Expand at 0 and
        /// Collapse at 1, which DoScroll relies on, and the Load and Resize events are wired to the
        /// handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScrollableAudioVideoPanel));
            this.lblTop = new System.Windows.Forms.Label();
            this.imglstScroll = new System.Windows.Forms.ImageList(this.components);
            this.centralPanel = new System.Windows.Forms.Panel();
            this.audioBox = new System.Windows.Forms.GroupBox();
            this.rdbWma = new System.Windows.Forms.RadioButton();
            this.rdbWav = new System.Windows.Forms.RadioButton();
            this.rdbRa = new System.Windows.Forms.RadioButton();
            this.rdbMpa = new System.Windows.Forms.RadioButton();
            this.rdbMp3 = new System.Windows.Forms.RadioButton();
            this.rdbMid = new System.Windows.Forms.RadioButton();
            this.rdbM3u = new System.Windows.Forms.RadioButton();
            this.rdbIff = new System.Windows.Forms.RadioButton();
            this.rdbAif = new System.Windows.Forms.RadioButton();
            this.rdbAac = new System.Windows.Forms.RadioButton();
            this.videoBox = new System.Windows.Forms.GroupBox();
            this.rdbWmv = new System.Windows.Forms.RadioButton();
            this.rdbVob = new System.Windows.Forms.RadioButton();
            this.rdbSwf = new System.Windows.Forms.RadioButton();
            this.rdbRm = new System.Windows.Forms.RadioButton();
            this.rdbMpg = new System.Windows.Forms.RadioButton();
            this.rdbMp4 = new System.Windows.Forms.RadioButton();
            this.rdbFlv = new System.Windows.Forms.RadioButton();
            this.rdbAvi = new System.Windows.Forms.RadioButton();
            this.rdbAsx = new System.Windows.Forms.RadioButton();
            this.rdbAsf = new System.Windows.Forms.RadioButton();
            this.mediaPanel = new System.Windows.Forms.Panel();
            this.browserPanel = new System.Windows.Forms.Panel();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.lblFileFormat = new System.Windows.Forms.Label();
            this.centralPanel.SuspendLayout();
            this.audioBox.SuspendLayout();
            this.videoBox.SuspendLayout();
            this.mediaPanel.SuspendLayout();
            this.browserPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTop
            // 
            this.lblTop.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right))));
            this.lblTop.BackColor = System.Drawing.Color.AliceBlue;
            this.lblTop.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblTop.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTop.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblTop.ImageIndex = 0;
            this.lblTop.ImageList = this.imglstScroll;
            this.lblTop.Location = new System.Drawing.Point(0, 0);
            this.lblTop.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTop.Name = "lblTop";
            this.lblTop.Size = new System.Drawing.Size(847, 30);
            this.lblTop.TabIndex = 0;
            this.lblTop.Text = "Display Audio/Video";
            this.lblTop.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblTop.Click += new System.EventHandler(this.lblTop_Click);
            // 
            // imglstScroll
            // 
            this.imglstScroll.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imglstScroll.ImageStream")));
            this.imglstScroll.TransparentColor = System.Drawing.Color.Transparent;
            this.imglstScroll.Images.SetKeyName(0, "Expand.ico");
            this.imglstScroll.Images.SetKeyName(1, "Collapse.ico");
            // 
            // centralPanel
            // 
            this.centralPanel.Anchor = ((AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right))));
            this.centralPanel.AutoScroll = true;
            this.centralPanel.Controls.Add(this.audioBox);
            this.centralPanel.Controls.Add(this.videoBox);
            this.centralPanel.Controls.Add(this.mediaPanel);
            this.centralPanel.Location = new System.Drawing.Point(1, 30);
            this.centralPanel.Name = "centralPanel";
            this.centralPanel.Size = new System.Drawing.Size(846, 597);
            this.centralPanel.TabIndex = 4;
            // 
            // audioBox
            // 
            this.audioBox.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left))));
            this.audioBox.Controls.Add(this.rdbWma);
            this.audioBox.Controls.Add(this.rdbWav);
            this.audioBox.Controls.Add(this.rdbRa);
            this.audioBox.Controls.Add(this.rdbMpa);
            this.audioBox.Controls.Add(this.rdbMp3);
            this.audioBox.Controls.Add(this.rdbMid);
            this.audioBox.Controls.Add(this.rdbM3u);
            this.audioBox.Controls.Add(this.rdbIff);
            this.audioBox.Controls.Add(this.rdbAif);
            this.audioBox.Controls.Add(this.rdbAac);
            this.audioBox.Location = new System.Drawing.Point(270, 426);
            this.audioBox.Name = "audioBox";
            this.audioBox.Size = new System.Drawing.Size(250, 160);
            this.audioBox.TabIndex = 2;
            this.audioBox.TabStop = false;
            this.audioBox.Text = "Audio Formats";
            // 
            // rdbWma
            // 
            this.rdbWma.AutoSize = true;
            this.rdbWma.Location = new System.Drawing.Point(120, 125);
            this.rdbWma.Name = "rdbWma";
            this.rdbWma.Size = new System.Drawing.Size(58, 21);
            this.rdbWma.TabIndex = 9;
            this.rdbWma.TabStop = true;
            this.rdbWma.Text = "WMA";
            this.rdbWma.UseVisualStyleBackColor = true;
            this.rdbWma.CheckedChanged += new System.EventHandler(this.rdbWma_CheckedChanged);
            // 
            // rdbWav
            // 
            this.rdbWav.AutoSize = true;
            this.rdbWav.Location = new System.Drawing.Point(120, 100);
            this.rdbWav.Name = "rdbWav";
            this.rdbWav.Size = new System.Drawing.Size(54, 21);
            this.rdbWav.TabIndex = 8;
            this.rdbWav.TabStop = true;
            this.rdbWav.Text = "WAV";
            this.rdbWav.UseVisualStyleBackColor = true;
            this.rdbWav.CheckedChanged += new System.EventHandler(this.rdbWav_CheckedChanged);
            // 
            // rdbRa
            // 
            this.rdbRa.AutoSize = true;
            this.rdbRa.Location = new System.Drawing.Point(120, 75);
            this.rdbRa.Name = "rdbRa";
            this.rdbRa.Size = new System.Drawing.Size(43, 21);
            this.rdbRa.TabIndex = 7;
            this.rdbRa.TabStop = true;
            this.rdbRa.Text = "RA";
            this.rdbRa.UseVisualStyleBackColor = true;
            this.rdbRa.CheckedChanged += new System.EventHandler(this.rdbRa_CheckedChanged);
            // 
            // rdbMpa
            // 
            this.rdbMpa.AutoSize = true;
            this.rdbMpa.Location = new System.Drawing.Point(120, 50);
            this.rdbMpa.Name = "rdbMpa";
            this.rdbMpa.Size = new System.Drawing.Size(57, 21);
            this.rdbMpa.TabIndex = 6;
            this.rdbMpa.TabStop = true;
            this.rdbMpa.Text = "MPA";
            this.rdbMpa.UseVisualStyleBackColor = true;
            this.rdbMpa.CheckedChanged += new System.EventHandler(this.rdbMpa_CheckedChanged);
            // 
            // rdbMp3
            // 
            this.rdbMp3.AutoSize = true;
            this.rdbMp3.Location = new System.Drawing.Point(120, 25);
            this.rdbMp3.Name = "rdbMp3";
            this.rdbMp3.Size = new System.Drawing.Size(57, 21);
            this.rdbMp3.TabIndex = 5;
            this.rdbMp3.TabStop = true;
            this.rdbMp3.Text = "MP3";
            this.rdbMp3.UseVisualStyleBackColor = true;
            this.rdbMp3.CheckedChanged += new System.EventHandler(this.rdbMp3_CheckedChanged);
            // 
            // rdbMid
            // 
            this.rdbMid.AutoSize = true;
            this.rdbMid.Location = new System.Drawing.Point(15, 125);
            this.rdbMid.Name = "rdbMid";
            this.rdbMid.Size = new System.Drawing.Size(52, 21);
            this.rdbMid.TabIndex = 4;
            this.rdbMid.TabStop = true;
            this.rdbMid.Text = "MID";
            this.rdbMid.UseVisualStyleBackColor = true;
            this.rdbMid.CheckedChanged += new System.EventHandler(this.rdbMid_CheckedChanged);
            // 
            // rdbM3u
            // 
            this.rdbM3u.AutoSize = true;
            this.rdbM3u.Location = new System.Drawing.Point(15, 100);
            this.rdbM3u.Name = "rdbM3u";
            this.rdbM3u.Size = new System.Drawing.Size(57, 21);
            this.rdbM3u.TabIndex = 3;
            this.rdbM3u.TabStop = true;
            this.rdbM3u.Text = "M3U";
            this.rdbM3u.UseVisualStyleBackColor = true;
            this.rdbM3u.CheckedChanged += new System.EventHandler(this.rdbM3u_CheckedChanged);
            // 
            // rdbIff
            // 
            this.rdbIff.AutoSize = true;
            this.rdbIff.Location = new System.Drawing.Point(15, 75);
            this.rdbIff.Name = "rdbIff";
            this.rdbIff.Size = new System.Drawing.Size(41, 21);
            this.rdbIff.TabIndex = 2;
            this.rdbIff.TabStop = true;
            this.rdbIff.Text = "IFF";
            this.rdbIff.UseVisualStyleBackColor = true;
            this.rdbIff.CheckedChanged += new System.EventHandler(this.rdbIff_CheckedChanged);
            // 
            // rdbAif
            // 
            this.rdbAif.AutoSize = true;
            this.rdbAif.Location = new System.Drawing.Point(15, 50);
            this.rdbAif.Name = "rdbAif";
            this.rdbAif.Size = new System.Drawing.Size(45, 21);
            this.rdbAif.TabIndex = 1;
            this.rdbAif.TabStop = true;
            this.rdbAif.Text = "AIF";
            this.rdbAif.UseVisualStyleBackColor = true;
            this.rdbAif.CheckedChanged += new System.EventHandler(this.rdbAif_CheckedChanged);
            // 
            // rdbAac
            // 
            this.rdbAac.AutoSize = true;
            this.rdbAac.Location = new System.Drawing.Point(15, 25);
            this.rdbAac.Name = "rdbAac";
            this.rdbAac.Size = new System.Drawing.Size(53, 21);
            this.rdbAac.TabIndex = 0;
            this.rdbAac.TabStop = true;
            this.rdbAac.Text = "AAC";
            this.rdbAac.UseVisualStyleBackColor = true;
            this.rdbAac.CheckedChanged += new System.EventHandler(this.rdbAac_CheckedChanged);
            // 
            // videoBox
            // 
            this.videoBox.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left))));
            this.videoBox.Controls.Add(this.rdbWmv);
            this.videoBox.Controls.Add(this.rdbVob);
            this.videoBox.Controls.Add(this.rdbSwf);
            this.videoBox.Controls.Add(this.rdbRm);
            this.videoBox.Controls.Add(this.rdbMpg);
            this.videoBox.Controls.Add(this.rdbMp4);
            this.videoBox.Controls.Add(this.rdbFlv);
            this.videoBox.Controls.Add(this.rdbAvi);
            this.videoBox.Controls.Add(this.rdbAsx);
            this.videoBox.Controls.Add(this.rdbAsf);
            this.videoBox.Location = new System.Drawing.Point(10, 426);
            this.videoBox.Name = "videoBox";
            this.videoBox.Size = new System.Drawing.Size(250, 160);
            this.videoBox.TabIndex = 1;
            this.videoBox.TabStop = false;
            this.videoBox.Text = "Video Formats";
            // 
            // rdbWmv
            // 
            this.rdbWmv.AutoSize = true;
            this.rdbWmv.Location = new System.Drawing.Point(120, 125);
            this.rdbWmv.Name = "rdbWmv";
            this.rdbWmv.Size = new System.Drawing.Size(57, 21);
            this.rdbWmv.TabIndex = 9;
            this.rdbWmv.TabStop = true;
            this.rdbWmv.Text = "WMV";
            this.rdbWmv.UseVisualStyleBackColor = true;
            this.rdbWmv.CheckedChanged += new System.EventHandler(this.rdbWmv_CheckedChanged);
            // 
            // rdbVob
            // 
            this.rdbVob.AutoSize = true;
            this.rdbVob.Location = new System.Drawing.Point(120, 100);
            this.rdbVob.Name = "rdbVob";
            this.rdbVob.Size = new System.Drawing.Size(53, 21);
            this.rdbVob.TabIndex = 8;
            this.rdbVob.TabStop = true;
            this.rdbVob.Text = "VOB";
            this.rdbVob.UseVisualStyleBackColor = true;
            this.rdbVob.CheckedChanged += new System.EventHandler(this.rdbVob_CheckedChanged);
            // 
            // rdbSwf
            // 
            this.rdbSwf.AutoSize = true;
            this.rdbSwf.Location = new System.Drawing.Point(120, 75);
            this.rdbSwf.Name = "rdbSwf";
            this.rdbSwf.Size = new System.Drawing.Size(50, 21);
            this.rdbSwf.TabIndex = 7;
            this.rdbSwf.TabStop = true;
            this.rdbSwf.Text = "SWF";
            this.rdbSwf.UseVisualStyleBackColor = true;
            this.rdbSwf.CheckedChanged += new System.EventHandler(this.rdbSwf_CheckedChanged);
            // 
            // rdbRm
            // 
            this.rdbRm.AutoSize = true;
            this.rdbRm.Location = new System.Drawing.Point(120, 50);
            this.rdbRm.Name = "rdbRm";
            this.rdbRm.Size = new System.Drawing.Size(46, 21);
            this.rdbRm.TabIndex = 6;
            this.rdbRm.TabStop = true;
            this.rdbRm.Text = "RM";
            this.rdbRm.UseVisualStyleBackColor = true;
            this.rdbRm.CheckedChanged += new System.EventHandler(this.rdbRm_CheckedChanged);
            // 
            // rdbMpg
            // 
            this.rdbMpg.AutoSize = true;
            this.rdbMpg.Location = new System.Drawing.Point(120, 25);
            this.rdbMpg.Name = "rdbMpg";
            this.rdbMpg.Size = new System.Drawing.Size(57, 21);
            this.rdbMpg.TabIndex = 5;
            this.rdbMpg.TabStop = true;
            this.rdbMpg.Text = "MPG";
            this.rdbMpg.UseVisualStyleBackColor = true;
            this.rdbMpg.CheckedChanged += new System.EventHandler(this.rdbMpg_CheckedChanged);
            // 
            // rdbMp4
            // 
            this.rdbMp4.AutoSize = true;
            this.rdbMp4.Location = new System.Drawing.Point(15, 125);
            this.rdbMp4.Name = "rdbMp4";
            this.rdbMp4.Size = new System.Drawing.Size(57, 21);
            this.rdbMp4.TabIndex = 4;
            this.rdbMp4.TabStop = true;
            this.rdbMp4.Text = "MP4";
            this.rdbMp4.UseVisualStyleBackColor = true;
            this.rdbMp4.CheckedChanged += new System.EventHandler(this.rdbMp4_CheckedChanged);
            // 
            // rdbFlv
            // 
            this.rdbFlv.AutoSize = true;
            this.rdbFlv.Location = new System.Drawing.Point(15, 100);
            this.rdbFlv.Name = "rdbFlv";
            this.rdbFlv.Size = new System.Drawing.Size(44, 21);
            this.rdbFlv.TabIndex = 3;
            this.rdbFlv.TabStop = true;
            this.rdbFlv.Text = "FLV";
            this.rdbFlv.UseVisualStyleBackColor = true;
            this.rdbFlv.CheckedChanged += new System.EventHandler(this.rdbFlv_CheckedChanged);
            // 
            // rdbAvi
            // 
            this.rdbAvi.AutoSize = true;
            this.rdbAvi.Location = new System.Drawing.Point(15, 75);
            this.rdbAvi.Name = "rdbAvi";
            this.rdbAvi.Size = new System.Drawing.Size(48, 21);
            this.rdbAvi.TabIndex = 2;
            this.rdbAvi.TabStop = true;
            this.rdbAvi.Text = "AVI";
            this.rdbAvi.UseVisualStyleBackColor = true;
            this.rdbAvi.CheckedChanged += new System.EventHandler(this.rdbAvi_CheckedChanged);
            // 
            // rdbAsx
            // 
            this.rdbAsx.AutoSize = true;
            this.rdbAsx.Location = new System.Drawing.Point(15, 50);
            this.rdbAsx.Name = "rdbAsx";
            this.rdbAsx.Size = new System.Drawing.Size(51, 21);
            this.rdbAsx.TabIndex = 1;
            this.rdbAsx.TabStop = true;
            this.rdbAsx.Text = "ASX";
            this.rdbAsx.UseVisualStyleBackColor = true;
            this.rdbAsx.CheckedChanged += new System.EventHandler(this.rdbAsx_CheckedChanged);
            // 
            // rdbAsf
            // 
            this.rdbAsf.AutoSize = true;
            this.rdbAsf.Location = new System.Drawing.Point(15, 25);
            this.rdbAsf.Name = "rdbAsf";
            this.rdbAsf.Size = new System.Drawing.Size(49, 21);
            this.rdbAsf.TabIndex = 0;
            this.rdbAsf.TabStop = true;
            this.rdbAsf.Text = "ASF";
            this.rdbAsf.UseVisualStyleBackColor = true;
            this.rdbAsf.CheckedChanged += new System.EventHandler(this.rdbAsf_CheckedChanged);
            // 
            // mediaPanel
            // 
            this.mediaPanel.Anchor = ((AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right))));
            this.mediaPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.mediaPanel.Controls.Add(this.browserPanel);
            this.mediaPanel.Controls.Add(this.lblFileFormat);
            this.mediaPanel.Location = new System.Drawing.Point(2, 2);
            this.mediaPanel.Name = "mediaPanel";
            this.mediaPanel.Size = new System.Drawing.Size(841, 408);
            this.mediaPanel.TabIndex = 0;
            // 
            // browserPanel
            // 
            this.browserPanel.Anchor = ((AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right))));
            this.browserPanel.Controls.Add(this.webBrowser);
            this.browserPanel.Location = new System.Drawing.Point(1, 1);
            this.browserPanel.Name = "browserPanel";
            this.browserPanel.Size = new System.Drawing.Size(833, 371);
            this.browserPanel.TabIndex = 1;
            // 
            // webBrowser
            // 
            this.webBrowser.Anchor = ((AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right))));
            this.webBrowser.Location = new System.Drawing.Point(1, 1);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(829, 364);
            this.webBrowser.TabIndex = 0;
            // 
            // lblFileFormat
            // 
            this.lblFileFormat.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.lblFileFormat.AutoSize = true;
            this.lblFileFormat.Location = new System.Drawing.Point(3, 378);
            this.lblFileFormat.Name = "lblFileFormat";
            this.lblFileFormat.Size = new System.Drawing.Size(113, 17);
            this.lblFileFormat.TabIndex = 0;
            this.lblFileFormat.Text = "<File Format>";
            // 
            // ScrollableAudioVideoPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightGray;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.centralPanel);
            this.Controls.Add(this.lblTop);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ScrollableAudioVideoPanel";
            this.Size = new System.Drawing.Size(850, 630);
            this.Load += new System.EventHandler(this.ScrollablePanel_Load);
            this.Resize += new System.EventHandler(this.ScrollablePanel_Resize);
            this.centralPanel.ResumeLayout(false);
            this.audioBox.ResumeLayout(false);
            this.audioBox.PerformLayout();
            this.videoBox.ResumeLayout(false);
            this.videoBox.PerformLayout();
            this.mediaPanel.ResumeLayout(false);
            this.mediaPanel.PerformLayout();
            this.browserPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }

}
