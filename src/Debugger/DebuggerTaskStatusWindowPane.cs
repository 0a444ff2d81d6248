/*
 * A tool window that hosts the task status control and runs queued ITask objects one at a time, in
 * arrival order. AddTask enqueues a task and calls CheckForNextTask, which starts the next task
 * unless the current one is busy. The started, completed and cancelled events of each started task
 * call back in to refresh the control and pull the next task. A label task never counts as busy:
 * it stays current until a later task arrives, and is then completed.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;

namespace IBM.Data.Tools.Debugger
{
	[System.Runtime.InteropServices.ComVisible(false)]
	[Guid("baae22a2-d264-42b0-b87d-dfa986679182")]
	public class DebuggerTaskStatusWindowPane : ToolWindowPane, ITaskManager
	{
		private DebuggerTaskStatusWindowControl m_control;
		private ITask m_currentTask;
		private Queue<ITask> m_tasks = new Queue<ITask>();

		public DebuggerTaskStatusWindowPane() : base(null)
		{
			m_control = new DebuggerTaskStatusWindowControl();
		}

		public override System.Windows.Forms.IWin32Window Window
		{
			get
			{
				return m_control;
			}
		}

		public override void OnToolWindowCreated()
		{
			base.OnToolWindowCreated();
			this.Caption = (string)ResourceIDs.DebuggerTaskStatusTitle;
		}

		#region ITaskManager Members

		public bool isBusy()
		{
			// Busy only for a non-label task whose status is Running. A finished or cancelled
			// task, or a label, lets the next queued task start.
			return ((m_currentTask != null) && (!(m_currentTask is ILabelTask))
			         && (m_currentTask.status == TaskStatus.Running));
		}

		public bool AddTask(ITask task)
		{
			bool added = false;
			lock (((System.Collections.ICollection)m_tasks).SyncRoot)
			{
				m_tasks.Enqueue(task);
				added = true;
			}
			CheckForNextTask();
			return added;
		}

		private void CheckForNextTask()
		{
			lock (((System.Collections.ICollection)m_tasks).SyncRoot)
			{
				// Returning here while a task runs also skips showing and updating the window
				// below.
				if (isBusy()) return;

				if (m_tasks.Count > 0)
				{
					if ((m_currentTask != null) && (m_currentTask is ILabelTask))
					{
						// Completes label after label until a non-label task is current or the
						// queue is empty. Example: with current label L1 and queue [L2, T], L1
						// completes, L2 becomes current and completes, then T becomes current, so
						// L2 is never started.
						while ((m_currentTask != null) && (m_currentTask is ILabelTask) && (m_tasks.Count > 0))
						{
							((ILabelTask)m_currentTask).complete();
							m_currentTask = null;
							m_currentTask = m_tasks.Dequeue();
						}
					}
					else
					{
						// Reached when there is no current task, or when it is a non-label task
						// that is no longer Running.
						m_currentTask = m_tasks.Dequeue();
					}

					if (m_currentTask != null)
					{
						// start task
						m_currentTask.cancelled += new EventHandler(m_currentTask_cancelled);
						m_currentTask.completed += new EventHandler(m_currentTask_completed);
						m_currentTask.started += new EventHandler(m_currentTask_started);
						m_currentTask.start();
					}
				}
			}

			ShowTaskStatusWindow();
			UpdateTaskStatusWindow();
		}

		private void ShowTaskStatusWindow()
		{
			DebuggerPackage.s_Instance.ShowDebuggerTaskStatus();
		}

		private void UpdateTaskStatusWindow()
		{
			if (m_control == null) return;

			if (m_currentTask != null)
			{
				m_control.TaskDescription = m_currentTask.description + " - " + m_currentTask.status.description;
				m_control.CanCancel = m_currentTask.canCancel();

				// Removing the handler before adding it keeps exactly one subscription, however
				// often the window is updated.
				m_control.Cancelled -= new EventHandler(m_control_Cancelled);
				m_control.Cancelled += new EventHandler(m_control_Cancelled);
			}
			else
			{
				m_control.TaskDescription = (string)ResourceIDs.TaskStatusNoTaskDescription;
			}
		}

		private void m_control_Cancelled(object sender, EventArgs e)
		{
			if (cancel())
			{
				m_control.CanCancel = false;
			}
		}

		public bool cancel()
		{
			bool ret = false;

			if (m_currentTask != null)
			{
				if (m_currentTask.canCancel())
				{
					ret = m_currentTask.cancel();
				}
			}

			return ret;
		}

		private void m_currentTask_started(object sender, EventArgs e)
		{
			UpdateTaskStatusWindow();
		}

		private void m_currentTask_completed(object sender, EventArgs e)
		{
			UpdateTaskStatusWindow();

			// CheckForNextTask itself completes labels when it takes the next task, so a label's
			// completion does not pull another task here.
			if (sender is ILabelTask)
			{
				return;
			}

			CheckForNextTask();
		}

		private void m_currentTask_cancelled(object sender, EventArgs e)
		{
			UpdateTaskStatusWindow();
			CheckForNextTask();
		}

		#endregion ITaskManager Members
	}
}
