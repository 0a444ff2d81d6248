using System;
namespace IBM.Data.Tools.Debugger
{
    partial class DB2SQLDebuggerPropertyPage
    {

        private void sessionManagerConnectionNameCombo_DropDown(object sender, EventArgs e)
        {
            RefreshConnectionList();
        }
        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.sessionManagerPortLabel = new System.Windows.Forms.Label();
            this.sessionManagerPortText = new System.Windows.Forms.TextBox();
            this.enableDB2SQLDebugging = new System.Windows.Forms.CheckBox();
            this.sessionManagerConnectionLabel = new System.Windows.Forms.Label();
            this.sessionManagerConnectionNameCombo = new System.Windows.Forms.ComboBox();
            this.resetConnectionsLabel = new System.Windows.Forms.Label();
            this.resetAssociationsButton = new System.Windows.Forms.Button();
            this.txtHostName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // sessionManagerPortLabel
            // 
            this.sessionManagerPortLabel.AutoSize = true;
            this.sessionManagerPortLabel.Location = new System.Drawing.Point(15, 105);
            this.sessionManagerPortLabel.Name = "sessionManagerPortLabel";
            this.sessionManagerPortLabel.Size = new System.Drawing.Size(131, 15);
            this.sessionManagerPortLabel.TabIndex = 5;
            this.sessionManagerPortLabel.Text = "MVS Debugging Port:";
            // 
            // sessionManagerPortText
            // 
            this.sessionManagerPortText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.sessionManagerPortText.Location = new System.Drawing.Point(195, 105);
            this.sessionManagerPortText.Name = "sessionManagerPortText";
            this.sessionManagerPortText.Size = new System.Drawing.Size(300, 20);
            this.sessionManagerPortText.TabIndex = 6;
            this.sessionManagerPortText.TextChanged += new System.EventHandler(this.sessionManagerPortText_TextChanged);
            // 
            // enableDB2SQLDebugging
            // 
            this.enableDB2SQLDebugging.AutoSize = true;
            this.enableDB2SQLDebugging.Checked = true;
            this.enableDB2SQLDebugging.CheckState = System.Windows.Forms.CheckState.Checked;
            this.enableDB2SQLDebugging.Location = new System.Drawing.Point(15, 17);
            this.enableDB2SQLDebugging.Name = "enableDB2SQLDebugging";
            this.enableDB2SQLDebugging.Size = new System.Drawing.Size(15, 14);
            this.enableDB2SQLDebugging.TabIndex = 1;
            this.enableDB2SQLDebugging.CheckedChanged += new System.EventHandler(this.enableDB2SQLDebugging_CheckedChanged);
            // 
            // sessionManagerConnectionLabel
            // 
            this.sessionManagerConnectionLabel.AutoSize = true;
            this.sessionManagerConnectionLabel.Location = new System.Drawing.Point(15, 45);
            this.sessionManagerConnectionLabel.Name = "sessionManagerConnectionLabel";
            this.sessionManagerConnectionLabel.Size = new System.Drawing.Size(170, 15);
            this.sessionManagerConnectionLabel.TabIndex = 2;
            this.sessionManagerConnectionLabel.Text = "MVS Session Manager Connection:";
            this.sessionManagerConnectionLabel.Click += new System.EventHandler(this.sessionManagerConnectionLabel_Click);
            // 
            // sessionManagerConnectionNameCombo
            // 
            this.sessionManagerConnectionNameCombo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.sessionManagerConnectionNameCombo.FormattingEnabled = true;
            this.sessionManagerConnectionNameCombo.Location = new System.Drawing.Point(195, 45);
            this.sessionManagerConnectionNameCombo.Name = "sessionManagerConnectionNameCombo";
            this.sessionManagerConnectionNameCombo.Size = new System.Drawing.Size(300, 21);
            this.sessionManagerConnectionNameCombo.TabIndex = 3;
            this.sessionManagerConnectionNameCombo.SelectedIndexChanged += new System.EventHandler(this.sessionManagerConnectionNameCombo_SelectedIndexChanged);
            this.sessionManagerConnectionNameCombo.SelectedValueChanged += new System.EventHandler(this.sessionManagerConnectionNameCombo_SelectedValueChanged);
            // 
            // resetConnectionsLabel
            // 
            this.resetConnectionsLabel.Location = new System.Drawing.Point(15, 150);
            this.resetConnectionsLabel.Name = "resetConnectionsLabel";
            this.resetConnectionsLabel.Size = new System.Drawing.Size(478, 100);
            this.resetConnectionsLabel.TabIndex = 7;
            this.resetConnectionsLabel.Text = "You can remove the associations between application servers and program IDs. Ther" +
    "eafter, you will be asked for these when you attempt to start debugging a progra" +
    "m from that server again.";
            // 
            // resetAssociationsButton
            // 
            this.resetAssociationsButton.AutoSize = true;
            this.resetAssociationsButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.resetAssociationsButton.Location = new System.Drawing.Point(15, 265);
            this.resetAssociationsButton.Name = "resetAssociationsButton";
            this.resetAssociationsButton.Size = new System.Drawing.Size(120, 25);
            this.resetAssociationsButton.TabIndex = 8;
            this.resetAssociationsButton.Text = "Reset Associations";
            this.resetAssociationsButton.UseVisualStyleBackColor = true;
            this.resetAssociationsButton.Click += new System.EventHandler(this.resetAssociationsButton_Click);
            // 
            // txtHostName
            // 
            this.txtHostName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtHostName.BackColor = System.Drawing.SystemColors.Window;
            this.txtHostName.Location = new System.Drawing.Point(195, 75);
            this.txtHostName.Name = "txtHostName";
            this.txtHostName.Size = new System.Drawing.Size(300, 20);
            this.txtHostName.TabIndex = 11;
            this.txtHostName.TextChanged += new System.EventHandler(this.txtHostName_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 75);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(168, 15);
            this.label1.TabIndex = 13;
            this.label1.Text = "MVS Session Manager Host";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // DB2SQLDebuggerPropertyPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtHostName);
            this.Controls.Add(this.resetAssociationsButton);
            this.Controls.Add(this.resetConnectionsLabel);
            this.Controls.Add(this.sessionManagerConnectionNameCombo);
            this.Controls.Add(this.sessionManagerConnectionLabel);
            this.Controls.Add(this.enableDB2SQLDebugging);
            this.Controls.Add(this.sessionManagerPortText);
            this.Controls.Add(this.sessionManagerPortLabel);
            this.Name = "DB2SQLDebuggerPropertyPage";
            this.Size = new System.Drawing.Size(537, 307);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label sessionManagerPortLabel;
        private System.Windows.Forms.TextBox sessionManagerPortText;
        private System.Windows.Forms.CheckBox enableDB2SQLDebugging;
        private System.Windows.Forms.Label sessionManagerConnectionLabel;
        private System.Windows.Forms.ComboBox sessionManagerConnectionNameCombo;
        private System.Windows.Forms.Label resetConnectionsLabel;
        private System.Windows.Forms.Button resetAssociationsButton;
        private System.Windows.Forms.TextBox txtHostName;
        private System.Windows.Forms.Label label1;

        #endregion
    }
}
