/*
 * Runs server work through a fixed life cycle and reports it to listeners. Run, behind both
 * RunAsync and RunSync, registers the task with its manager, calls Execute, turns an exception
 * into an error message plus TaskMessageAdded, raises TaskCompleted with the code, then
 * unregisters the task. The manager raises its callbacks through the task's own Notify, so every
 * callback reaches the task's listeners on the thread running the task.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace IBM.Data.Tools.Task.Common
{
    /// <summary>
    /// ERROR only when Execute threw; otherwise Success.
    /// </summary>
    public enum TaskCompletionCode { ERROR, Success }

    public class TaskCompletedEventArgs : EventArgs
    {
        public TaskCompletedEventArgs(TaskCompletionCode code) { CompletionCode = code; }
        public TaskCompletionCode CompletionCode { get; private set; }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message) { Message = message; }
        public string Message { get; private set; }
    }

    public class ResultsetEventArgs : EventArgs
    {
        public ResultsetEventArgs(DataSet result) { Result = result; }
        public DataSet Result { get; private set; }
    }

    public class AddRemoveTaskEventArgs : EventArgs
    {
        public AddRemoveTaskEventArgs(Task task) { Task = task; }
        public Task Task { get; private set; }
    }

    /// <summary>Told what a task got: each callback answers whether it handled it.</summary>
    public class TaskListener
    {
        /// <summary>
        /// Defaults answer true; Notify ignores every answer, so the return value changes nothing
        /// here.
        /// </summary>
        public virtual bool TaskAdded(object sender, AddRemoveTaskEventArgs eventData) { return true; }
        public virtual bool TaskMessageAdded(object sender, MessageEventArgs eventData) { return true; }
        public virtual bool TaskResultSetAdded(object sender, ResultsetEventArgs eventData) { return true; }
        public virtual bool TaskCompleted(object sender, TaskCompletedEventArgs eventData) { return true; }
        public virtual bool TaskRemovePending(TaskManager taskManager, Task oldTask) { return true; }
        public virtual bool TaskRemoved(object sender, AddRemoveTaskEventArgs eventData) { return true; }
        public virtual void TaskManagerShuttingDown(TaskManager taskManager) { }
    }

    /// <summary>Holds the tasks that run under it and tells their listeners when one is added and removed.</summary>
    public class TaskManager
    {
        /// <summary>
        /// Touched only under lock, since tasks started with RunAsync add and remove themselves
        /// from their own threads.
        /// </summary>
        private readonly List<Task> m_tasks = new List<Task>();

        public static TaskManager createTaskManager() { return new TaskManager(); }

        internal void Add(Task task)
        {
            lock (m_tasks) m_tasks.Add(task);
            // Listeners run after the lock is released, so a slow listener does not hold up other
            // tasks' Add or Remove.
            task.Notify(l => l.TaskAdded(this, new AddRemoveTaskEventArgs(task)));
        }

        internal void Remove(Task task)
        {
            // Sent while the task is still in the list, then TaskRemoved once it is gone.
            task.Notify(l => l.TaskRemovePending(this, task));
            lock (m_tasks) m_tasks.Remove(task);
            task.Notify(l => l.TaskRemoved(this, new AddRemoveTaskEventArgs(task)));
        }
    }

    /// <summary>A piece of work on the server: it runs on its own thread (RunAsync) or the caller's (RunSync) and tells
    /// its listeners the messages and result sets it got and its completion code.</summary>
    public abstract class Task
    {
        private readonly List<TaskListener> m_listeners = new List<TaskListener>();
        /// <summary>
        /// May be null: Run then skips registration, and TaskAdded and the removal callbacks are
        /// never raised.
        /// </summary>
        private readonly TaskManager m_manager;
        private string m_title;

        protected Task(TaskManager manager) { m_manager = manager; }

        public void SetTaskTitle(string title) { m_title = title; }
        public string GetTaskTitle() { return m_title; }

        public void AddListener(TaskListener listener) { lock (m_listeners) m_listeners.Add(listener); }
        public void RemoveListener(TaskListener listener) { lock (m_listeners) m_listeners.Remove(listener); }

        public void RunAsync()
        {
            // The error message is dropped here; callers of RunAsync learn the outcome only
            // through TaskMessageAdded and TaskCompleted.
            Thread thread = new Thread(() => { string errorMessage; Run(out errorMessage); });
            // A background thread does not keep the process alive, so a task still running at exit
            // is cut off.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Runs the task on this thread; the error message is null when it succeeded.</summary>
        public void RunSync(out string errorMessage) { Run(out errorMessage); }

        /// <summary>Does the work, handing what it gets to <see cref="AddResultSet"/>; throws when it fails.</summary>
        protected abstract void Execute();

        protected void AddResultSet(DataSet result) { Notify(l => l.TaskResultSetAdded(this, new ResultsetEventArgs(result))); }

        internal void Notify(Func<TaskListener, bool> callback)
        {
            TaskListener[] listeners;
            // Copying the list under the lock lets a callback add or remove listeners without
            // changing the loop over the copy.
            lock (m_listeners) listeners = m_listeners.ToArray();
            foreach (TaskListener listener in listeners) callback(listener);
        }

        private void Run(out string errorMessage)
        {
            TaskCompletionCode code = TaskCompletionCode.Success;
            errorMessage = null;
            if (m_manager != null) m_manager.Add(this);
            try
            {
                Execute();
            }
            catch (Exception e)
            {
                // For example, Execute throwing with message "timeout" gives errorMessage
                // "timeout", one TaskMessageAdded with that text, then TaskCompleted with ERROR.
                errorMessage = e.Message;
                code = TaskCompletionCode.ERROR;
                Notify(l => l.TaskMessageAdded(this, new MessageEventArgs(e.Message)));
            }
            Notify(l => l.TaskCompleted(this, new TaskCompletedEventArgs(code)));
            // Removal comes after TaskCompleted, so listeners see the outcome before
            // TaskRemovePending and TaskRemoved.
            if (m_manager != null) m_manager.Remove(this);
        }
    }
}
