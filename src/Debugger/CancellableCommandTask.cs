/*
 * Runs a wrapped command task asynchronously and lets it be cancelled. run registers a
 * TaskListenerAdapter on the wrapped task and starts it. When the wrapped task reports completion,
 * the adapter copies its completion code and raises completion on this task once. cancel marks
 * this task cancelled and abandons the adapter, so a later completion is not forwarded.
 */
using System;
using IBM.Data.Tools.Task.Common;

namespace IBM.Data.Tools.Debugger
{
  class CancellableCommandTask : Task
  {
    private TaskListenerAdapter m_listener;
    private IBM.Data.Tools.Task.Common.Task m_task;
    internal TaskCompletionCode m_completionCode;
    internal TaskCompletionCode completionCode
    {
      get
      {
        return m_completionCode;
      }
      set
      {
        m_completionCode = value;
      }
    }

    public CancellableCommandTask(string description, IBM.Data.Tools.Task.Common.Task task) :
      base(description)
    {
      m_task = task;
    }

    public override bool canCancel()
    {
      return m_status == TaskStatus.Running;
    }

    /// <summary>
    /// The wrapped task keeps running; abandoning the listener only stops its completion from later
    /// turning this task Completed. m_listener is still null if run has not been called.
    /// </summary>
    public override bool cancel()
    {
      m_status = TaskStatus.Cancelled;
      if (null != m_listener) m_listener.abandon();
      OnCancelled(this, new EventArgs());
      return true;
    }

    protected override void run()
    {
      m_listener = new TaskListenerAdapter(this);
      m_task.AddListener(m_listener);
      m_task.RunAsync();
    }

    internal void SignalCompleted()
    {
      m_status = TaskStatus.Completed;
      OnCompleted(this, new EventArgs());
    }
  }

  class TaskListenerAdapter : TaskListener
  {
    public TaskListenerAdapter(CancellableCommandTask task)
    {
      m_task = task;
    }

    public override bool TaskCompleted(object sender, TaskCompletedEventArgs eventData)
    {
      CancellableCommandTask performTask = null;
      bool alreadyCompleted = false;
      // The task is read and the flag is set under the same lock that abandon uses, so completion
      // is forwarded at most once and never after abandon has cleared the task.
      lock (m_lock)
      {
        performTask = m_task;
        alreadyCompleted = m_alreadyCompleted;
        if (!m_alreadyCompleted)
        {
          m_alreadyCompleted = true;
        }
      }
      if (performTask != null && alreadyCompleted == false)
      {
        performTask.completionCode = eventData.CompletionCode;
        performTask.SignalCompleted();
      }
      return base.TaskCompleted(sender, eventData);
    }

    public void abandon()
    {
      lock (m_lock)
      {
        m_task = null;
      }
    }

    private CancellableCommandTask m_task;
    private object m_lock = new object();
    private bool m_alreadyCompleted = false;
  }
}
