/*
 * A WinForms control that shows one line of task text and a Cancel button, and whose two
 * properties may be used from any thread. A setter stores its value in a field under m_lock, then
 * runs setValues on the UI thread through Invoke, which copies both fields into the controls. A
 * getter first runs getValues there to copy the controls back into the fields. Clicking the button
 * raises Cancelled.
 */
using System;
using System.Windows.Forms;

namespace IBM.Data.Tools.Debugger
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public partial class DebuggerTaskStatusWindowControl : UserControl
	{
		private string m_description = "";
		private bool m_canCancel;
		private object m_lock = new object();

		public DebuggerTaskStatusWindowControl()
		{
			InitializeComponent();
			this.currentTask.Text = (string)ResourceIDs.TaskStatusNoTaskDescription;
			this.cancelButton.Text = (string)ResourceIDs.TaskStatusCancelButtonLabel;
			// The button stays disabled until CanCancel is set to true.
			this.cancelButton.Enabled = false;
			db2vutlx.MethodTrace.Write("control", this);
			db2vcxml.DialogFont.Apply(this);
		}

		#region Properties

		public string TaskDescription
		{
			set
			{
				lock (m_lock)
				{
					m_description = value;
				}
				// Invoke blocks until the UI thread has applied both fields, so setting the
				// description also reapplies the stored CanCancel value.
				this.Invoke(new MethodInvoker(setValues));
			}
			get
			{
				this.Invoke(new MethodInvoker(getValues));
				lock (m_lock)
				{
					return m_description;
				}
			}
		}

		public bool CanCancel
		{
			set
			{
				lock (m_lock)
				{
					m_canCancel = value;
				}
				this.Invoke(new MethodInvoker(setValues));
			}
			get
			{
				this.Invoke(new MethodInvoker(getValues));
				lock (m_lock)
				{
					return m_canCancel;
				}
			}
		}
		#endregion Properties

		public event EventHandler Cancelled;

		private void cancelButton_Click(object sender, EventArgs e)
		{
			if (Cancelled != null)
			{
				Cancelled(this, new EventArgs());
			}
		}

		private void getValues()
		{
			lock (m_lock)
			{
				m_description = this.currentTask.Text;
				m_canCancel = this.cancelButton.Enabled;
			}
		}

		private void setValues()
		{
			lock (m_lock)
			{
				this.currentTask.Text = m_description;
				this.cancelButton.Enabled = m_canCancel;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
