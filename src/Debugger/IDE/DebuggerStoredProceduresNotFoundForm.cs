/*
 * Shows a modal dialog listing the stored procedures the debugger needs but could not find, and
 * lets the user choose how to proceed. The constructor builds the designer controls, replaces
 * their text with localized strings, adjusts the layout, wires up F1 help and then fills the list.
 * Each button records its choice in selection, sets DialogResult and closes the form, so callers
 * read selection after ShowDialog returns.
 */
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.DB2GenDeploy;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.db2vcmui.nongui.utilities;
using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.Debugger.IDE
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    internal class DebuggerStoredProceduresNotFoundForm: Form
    {
        internal enum Selection { CreateProcedures, GenerateScript, Cancel };
        /// <summary>
        /// Starts as Cancel, so a form closed without pressing any button reports Cancel.
        /// </summary>
        internal Selection selection = Selection.Cancel;

        /// <summary>
        /// When this is null, no F1 handler is attached and the help event is never handled.
        /// </summary>
        string m_helpKeyword = CNLS.DebuggerPreparationHelpKeyword;

        // Creates a DebuggerStoredProceduresNotFoundForm listing the missing stored procedures
        internal DebuggerStoredProceduresNotFoundForm(List<StoredProcedure> missingStoredProcedures)
        {
            InitializeComponent();
            // Must run after InitializeComponent, which assigns hard-coded default text that would
            // otherwise replace the localized strings.
            putUpAllTheLabels();
            ControlAdjuster.Adjust(this);

            if (m_helpKeyword != null)
            {
                this.HelpRequested += new HelpEventHandler(DebuggerStoredProceduresNotFoundForm_HelpRequested);
            }
            FormAdjuster.Adjust(this);

            PopulateMissingStoredProcedureList(missingStoredProcedures);
        }
        void PopulateMissingStoredProcedureList(List<StoredProcedure> missingStoredProcedures)
        {
            // Removes the eight placeholder entries added by the designer, so only the passed
            // procedures remain; each item is displayed through its ToString.
            this.SPList.Items.Clear();
            foreach (StoredProcedure sp in missingStoredProcedures)
	        {
                this.SPList.Items.Add(sp);
	        }
        }

        private void putUpAllTheLabels()
        {
            CNLS.loadStringControlText(CNLS.DebuggerPreparationDebuggerStoredProceduresNotFoundFormSPListLabel, this.SPListLabel);
            CNLS.loadStringControlText(CNLS.DebuggerPreparationDebuggerStoredProceduresNotFoundFormActionLabel, this.ActionLabel);
            CNLS.loadStringControlText(CNLS.DebuggerPreparationDebuggerStoredProceduresNotFoundCreateProceduresButton, this.CreateProceduresButton);
            CNLS.loadStringControlText(CNLS.DebuggerPreparationDebuggerStoredProceduresNotFoundGenerateScriptButton, this.GenerateScriptButton);
            CNLS.loadStringControlText(CNLS.DebuggerPreparationDebuggerStoredProceduresNotFoundCancelDebugging, this.CancelDebuggingButton);
            CNLS.loadStringControlText(CNLS.DebuggerPreparationDebuggerStoredProceduresTitle, this);
        }

        private void CreateProceduresButton_Click(object sender, EventArgs e)
        {
            selection = Selection.CreateProcedures;
            // Create and Generate both return OK, so callers must check selection to tell them
            // apart.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void GenerateScriptButton_Click(object sender, EventArgs e)
        {
            selection = Selection.GenerateScript;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void CancelDebuggingButton_Click(object sender, EventArgs e)
        {
            selection = Selection.Cancel;
            // Only this path returns Cancel from a button.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        // Handle the F1 help
        private void DebuggerStoredProceduresNotFoundForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            // Repeats the constructor's guard, because the handler is only subscribed when the
            // keyword is non-null.
            if (m_helpKeyword != null)
            {
                HelpDisplay.ShowHelp(m_helpKeyword);
            }
        }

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
        private void InitializeComponent() {
            this.SPListLabel = new System.Windows.Forms.Label();
            this.SPList = new System.Windows.Forms.ListBox();
            this.ActionLabel = new System.Windows.Forms.Label();
            this.CreateProceduresButton = new System.Windows.Forms.Button();
            this.GenerateScriptButton = new System.Windows.Forms.Button();
            this.CancelDebuggingButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // SPListLabel
            // 
            this.SPListLabel.AutoSize = true;
            this.SPListLabel.Location = new System.Drawing.Point(12, 12);
            this.SPListLabel.Name = "SPListLabel";
            this.SPListLabel.Size = new System.Drawing.Size(408, 13);
            this.SPListLabel.TabIndex = 0;
            this.SPListLabel.Text = "IBM Data Studio cannot find the following stored procedures on the database serve" +
                "r. These stored procedures are required to perform the debugging operation:";
            // 
            // SPList
            // 
            this.SPList.Enabled = false;
            this.SPList.Items.AddRange(new object[] {
            "MISSING STORED PROCEDURE 1",
            "MISSING STORED PROCEDURE 2",
            "MISSING STORED PROCEDURE 3",
            "MISSING STORED PROCEDURE 4",
            "MISSING STORED PROCEDURE 5",
            "MISSING STORED PROCEDURE 6",
            "MISSING STORED PROCEDURE 7",
            "MISSING STORED PROCEDURE 8"});
            this.SPList.Location = new System.Drawing.Point(15, 30);
            this.SPList.Name = "SPList";
            this.SPList.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.SPList.Size = new System.Drawing.Size(282, 108);
            this.SPList.TabIndex = 1;
            // 
            // ActionLabel
            // 
            this.ActionLabel.AutoSize = true;
            this.ActionLabel.Location = new System.Drawing.Point(12, 158);
            this.ActionLabel.Name = "ActionLabel";
            this.ActionLabel.Size = new System.Drawing.Size(136, 13);
            this.ActionLabel.TabIndex = 2;
            this.ActionLabel.Text = "Choose one of the following:";
            // 
            // CreateProceduresButton
            // 
            this.CreateProceduresButton.Location = new System.Drawing.Point(15, 178);
            this.CreateProceduresButton.Name = "CreateProceduresButton";
            this.CreateProceduresButton.Size = new System.Drawing.Size(282, 23);
            this.CreateProceduresButton.TabIndex = 3;
            this.CreateProceduresButton.Text = "Create procedures with this debugger local service";
            this.CreateProceduresButton.UseVisualStyleBackColor = true;
            this.CreateProceduresButton.Click += new System.EventHandler(this.CreateProceduresButton_Click);
            // 
            // GenerateScriptButton
            // 
            this.GenerateScriptButton.Location = new System.Drawing.Point(15, 206);
            this.GenerateScriptButton.Name = "GenerateScriptButton";
            this.GenerateScriptButton.Size = new System.Drawing.Size(282, 23);
            this.GenerateScriptButton.TabIndex = 4;
            this.GenerateScriptButton.Text = "Generate a script to create these stored procedures on the server";
            this.GenerateScriptButton.UseVisualStyleBackColor = true;
            this.GenerateScriptButton.Click += new System.EventHandler(this.GenerateScriptButton_Click);
            // 
            // CancelDebuggingButton
            // 
            this.CancelDebuggingButton.Location = new System.Drawing.Point(15, 235);
            this.CancelDebuggingButton.Name = "CancelDebuggingButton";
            this.CancelDebuggingButton.Size = new System.Drawing.Size(282, 23);
            this.CancelDebuggingButton.TabIndex = 5;
            this.CancelDebuggingButton.Text = "Cancel debugging";
            this.CancelDebuggingButton.UseVisualStyleBackColor = true;
            this.CancelDebuggingButton.Click += new System.EventHandler(this.CancelDebuggingButton_Click);
            // 
            // DebuggerStoredProceduresNotFoundForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(434, 272);
            this.Controls.Add(this.CancelDebuggingButton);
            this.Controls.Add(this.GenerateScriptButton);
            this.Controls.Add(this.CreateProceduresButton);
            this.Controls.Add(this.ActionLabel);
            this.Controls.Add(this.SPList);
            this.Controls.Add(this.SPListLabel);
            this.Name = "DebuggerStoredProceduresNotFoundForm";
            this.Text = "Debug preparation";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Label SPListLabel;
        /// <summary>
        /// Display only: the designer disables it and sets SelectionMode to None, so entries cannot
        /// be selected.
        /// </summary>
        private System.Windows.Forms.ListBox SPList;
        private System.Windows.Forms.Label ActionLabel;
        private System.Windows.Forms.Button CreateProceduresButton;
        private System.Windows.Forms.Button GenerateScriptButton;
        private System.Windows.Forms.Button CancelDebuggingButton;
    }
}
