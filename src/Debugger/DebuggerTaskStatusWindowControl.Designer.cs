namespace IBM.Data.Tools.Debugger
{
	partial class DebuggerTaskStatusWindowControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.currentTask = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// currentTask
			// 
			this.currentTask.AutoSize = true;
			this.currentTask.Location = new System.Drawing.Point(12, 11);
			this.currentTask.Name = "currentTask";
			this.currentTask.Size = new System.Drawing.Size(92, 13);
			this.currentTask.TabIndex = 0;
			this.currentTask.Text = "[No Task Description]";
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(13, 34);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(90, 28);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// DebuggerTaskStatusWindowControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.currentTask);
			this.Name = "DebuggerTaskStatusWindowControl";
			this.Size = new System.Drawing.Size(504, 150);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label currentTask;
		private System.Windows.Forms.Button cancelButton;
	}
}
