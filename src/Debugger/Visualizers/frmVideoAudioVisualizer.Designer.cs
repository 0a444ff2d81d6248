using System;
using System.Windows.Forms;
using System.Drawing;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Debugger.Visualizers
{
    public partial class frmVideoAudioVisualizer
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.mainPanel = new System.Windows.Forms.Panel();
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
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.lblFileFormat = new System.Windows.Forms.Label();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.lblProgress = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.topPanel = new System.Windows.Forms.Panel();
            this.txtExpression = new System.Windows.Forms.TextBox();
            this.lblExpression = new System.Windows.Forms.Label();
            this.mainPanel.SuspendLayout();
            this.centralPanel.SuspendLayout();
            this.audioBox.SuspendLayout();
            this.videoBox.SuspendLayout();
            this.mediaPanel.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mainPanel.Controls.Add(this.centralPanel);
            this.mainPanel.Controls.Add(this.bottomPanel);
            this.mainPanel.Location = new System.Drawing.Point(2, 2);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(889, 658);
            this.mainPanel.TabIndex = 0;
            // 
            // centralPanel
            // 
            this.centralPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.centralPanel.AutoScroll = true;
            this.centralPanel.Controls.Add(this.audioBox);
            this.centralPanel.Controls.Add(this.videoBox);
            this.centralPanel.Controls.Add(this.mediaPanel);
            this.centralPanel.Location = new System.Drawing.Point(3, 55);
            this.centralPanel.Name = "centralPanel";
            this.centralPanel.Size = new System.Drawing.Size(882, 546);
            this.centralPanel.TabIndex = 1;
            // 
            // audioBox
            // 
            this.audioBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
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
            this.audioBox.Location = new System.Drawing.Point(270, 381);
            this.audioBox.Name = "audioBox";
            this.audioBox.Size = new System.Drawing.Size(250, 160);
            this.audioBox.TabIndex = 2;
            this.audioBox.TabStop = false;
            this.audioBox.Text = "Audio format:";
            // 
            // rdbWma
            // 
            this.rdbWma.AutoSize = true;
            this.rdbWma.Location = new System.Drawing.Point(120, 125);
            this.rdbWma.Name = "rdbWma";
            this.rdbWma.Size = new System.Drawing.Size(58, 21);
            this.rdbWma.TabIndex = 9;
            this.rdbWma.TabStop = true;
            this.rdbWma.Text = ".wma"; //NLS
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
            this.rdbWav.Text = ".wav"; //NLS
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
            this.rdbRa.Text = ".ra"; //NLS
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
            this.rdbMpa.Text = ".mpa"; //NLS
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
            this.rdbMp3.Text = ".mp3"; //NLS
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
            this.rdbMid.Text = ".mid"; //NLS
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
            this.rdbM3u.Text = ".m3u"; //NLS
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
            this.rdbIff.Text = ".iff"; //NLS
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
            this.rdbAif.Text = ".aif"; //NLS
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
            this.rdbAac.Text = ".aac"; //NLS
            this.rdbAac.UseVisualStyleBackColor = true;
            this.rdbAac.CheckedChanged += new System.EventHandler(this.rdbAac_CheckedChanged);
            // 
            // videoBox
            // 
            this.videoBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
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
            this.videoBox.Location = new System.Drawing.Point(10, 381);
            this.videoBox.Name = "videoBox";
            this.videoBox.Size = new System.Drawing.Size(250, 160);
            this.videoBox.TabIndex = 1;
            this.videoBox.TabStop = false;
            this.videoBox.Text = "Video format:";
            // 
            // rdbWmv
            // 
            this.rdbWmv.AutoSize = true;
            this.rdbWmv.Location = new System.Drawing.Point(120, 125);
            this.rdbWmv.Name = "rdbWmv";
            this.rdbWmv.Size = new System.Drawing.Size(57, 21);
            this.rdbWmv.TabIndex = 9;
            this.rdbWmv.TabStop = true;
            this.rdbWmv.Text = ".wmv"; //NLS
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
            this.rdbVob.Text = ".vob"; //NLS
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
            this.rdbSwf.Text = ".swf"; //NLS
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
            this.rdbRm.Text = ".rm"; //NLS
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
            this.rdbMpg.Text = ".mpg"; //NLS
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
            this.rdbMp4.Text = ".mp4"; //NLS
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
            this.rdbFlv.Text = ".flv"; //NLS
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
            this.rdbAvi.Text = ".avi"; //NLS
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
            this.rdbAsx.Text = ".asx"; //NLS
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
            this.rdbAsf.Text = ".asf"; //NLS
            this.rdbAsf.UseVisualStyleBackColor = true;
            this.rdbAsf.CheckedChanged += new System.EventHandler(this.rdbAsf_CheckedChanged);
            // 
            // mediaPanel
            // 
            this.mediaPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mediaPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.mediaPanel.Controls.Add(this.webBrowser);
            this.mediaPanel.Controls.Add(this.lblFileFormat);
            this.mediaPanel.Location = new System.Drawing.Point(2, 2);
            this.mediaPanel.Name = "mediaPanel";
            this.mediaPanel.Size = new System.Drawing.Size(877, 373);
            this.mediaPanel.TabIndex = 0;
            // 
            // webBrowser
            // 
            this.webBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.webBrowser.Location = new System.Drawing.Point(3, 4);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(867, 337);
            this.webBrowser.TabIndex = 1;
            // 
            // lblFileFormat
            // 
            this.lblFileFormat.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFileFormat.AutoSize = true;
            this.lblFileFormat.Location = new System.Drawing.Point(5, 345);
            this.lblFileFormat.Name = "lblFileFormat";
            this.lblFileFormat.Size = new System.Drawing.Size(113, 17);
            this.lblFileFormat.TabIndex = 0;
            this.lblFileFormat.Text = "label_file_format";
            // 
            // bottomPanel
            // 
            this.bottomPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.bottomPanel.Controls.Add(this.lblProgress);
            this.bottomPanel.Controls.Add(this.btnClose);
            this.bottomPanel.Location = new System.Drawing.Point(3, 605);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(882, 50);
            this.bottomPanel.TabIndex = 0;
            // 
            // lblProgress
            // 
            this.lblProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.lblProgress.AutoSize = true;
            this.lblProgress.Location = new System.Drawing.Point(6, 14);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(171, 17);
            this.lblProgress.TabIndex = 1;
            this.lblProgress.Text = "label_moving_image"; //NLS
            this.lblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(764, 14);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(110, 30);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "button_close"; //NLS
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // topPanel
            // 
            this.topPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.topPanel.Controls.Add(this.txtExpression);
            this.topPanel.Controls.Add(this.lblExpression);
            this.topPanel.Location = new System.Drawing.Point(5, 2);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(882, 50);
            this.topPanel.TabIndex = 0;
            // 
            // txtExpression
            // 
            this.txtExpression.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtExpression.Location = new System.Drawing.Point(115, 11);
            this.txtExpression.Name = "txtExpression";
            this.txtExpression.Size = new System.Drawing.Size(759, 22);
            this.txtExpression.TabIndex = 1;
            // 
            // lblExpression
            // 
            this.lblExpression.AutoSize = true;
            this.lblExpression.Location = new System.Drawing.Point(6, 14);
            this.lblExpression.Name = "lblExpression";
            this.lblExpression.Size = new System.Drawing.Size(81, 17);
            this.lblExpression.TabIndex = 0;
            this.lblExpression.Text = "label_expression"; //NLS
            // 
            // VideoAudioVisualizer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(892, 661);
            this.Controls.Add(this.topPanel);
            this.Controls.Add(this.mainPanel);
            this.Name = "FrmVideoAudioVisualizer";
            this.ShowIcon = false;
            this.Text = "Video-Audio"; //NLS
            this.mainPanel.ResumeLayout(false);
            this.centralPanel.ResumeLayout(false);
            this.audioBox.ResumeLayout(false);
            this.audioBox.PerformLayout();
            this.videoBox.ResumeLayout(false);
            this.videoBox.PerformLayout();
            this.mediaPanel.ResumeLayout(false);
            this.mediaPanel.PerformLayout();
            this.bottomPanel.ResumeLayout(false);
            this.bottomPanel.PerformLayout();
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region Controls
        private Panel mainPanel;
        private Panel bottomPanel;
        private Panel topPanel;
        private TextBox txtExpression;
        private Label lblExpression;
        private Label lblProgress;
        private Button btnClose;
        private Panel centralPanel;
        private GroupBox audioBox;
        private RadioButton rdbWma;
        private RadioButton rdbWav;
        private RadioButton rdbRa;
        private RadioButton rdbMpa;
        private RadioButton rdbMp3;
        private RadioButton rdbMid;
        private RadioButton rdbM3u;
        private RadioButton rdbIff;
        private RadioButton rdbAif;
        private RadioButton rdbAac;
        private GroupBox videoBox;
        private RadioButton rdbWmv;
        private RadioButton rdbVob;
        private RadioButton rdbSwf;
        private RadioButton rdbRm;
        private RadioButton rdbMpg;
        private RadioButton rdbMp4;
        private RadioButton rdbFlv;
        private RadioButton rdbAvi;
        private RadioButton rdbAsx;
        private RadioButton rdbAsf;
        private Panel mediaPanel;        
        private WebBrowser webBrowser;
        private Label lblFileFormat;
        #endregion
    }
}
