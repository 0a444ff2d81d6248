/*
 * Watches a single task and lets another thread wait for it to finish. The caller passes in the
 * task and a wait handle; when that task reports completion, the listener stores the completion
 * code and sets the handle. Messages from the same task are collected in order into one string.
 * The code and messages can then be read through the two properties.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using IBM.Data.Tools.Task.Common;

namespace IBM.Data.Tools.Debugger.Unified.Client
{
    [ComVisible(false)]
    internal class SignallingTaskListener : TaskListener
    {
        private String m_Message = "";
        private global::IBM.Data.Tools.Task.Common.Task m_task;
        private EventWaitHandle m_taskCompleteEvent;

        private const string fileName = "RemoteDaemonManager.cs";
        internal SignallingTaskListener(global::IBM.Data.Tools.Task.Common.Task task, EventWaitHandle taskCompleteEvent)
        {
            EtwTrace trace = new EtwTrace(EtwTrace.getTraceString(fileName, 12), DiagLevels.Process, 5, EtwTrace.getTraceString(fileName, 12));
            this.m_task = task;
            this.m_taskCompleteEvent = taskCompleteEvent;
            trace.exit(0, 0);
        }

        public override bool TaskCompleted(Object sender, TaskCompletedEventArgs eventData)
        {
            bool retVal;
            EtwTrace trace = new EtwTrace(EtwTrace.getTraceString(fileName, 13), DiagLevels.Process, 4, EtwTrace.getTraceString(fileName, 13));
            // Reference comparison: events from any task other than the one given to the
            // constructor are passed on to the base class but not recorded.
            if (this.m_task == sender)
            {
                trace.echo(0, EtwTrace.getTraceString(fileName, 13) + m_task.GetTaskTitle() + EtwTrace.getTraceString(fileName, 13) + eventData.CompletionCode.ToString());
                // The code is stored before Set, so a thread woken by the handle already sees it.
                this.m_CompletionCode = eventData.CompletionCode;
                this.m_taskCompleteEvent.Set();
            }
            retVal = base.TaskCompleted(sender, eventData);
            trace.exit(0, retVal ? 1 : 0);
            return retVal;
        }

        /// <summary>
        /// Holds the enum's default value until the watched task completes.
        /// </summary>
        private TaskCompletionCode m_CompletionCode;
        public TaskCompletionCode CompletionCode
        {
            get { return this.m_CompletionCode; }
        }

        public string Message
        {
            get { return m_Message; }
        }

        public override bool TaskMessageAdded(Object sender, MessageEventArgs eventData)
        {
            bool retVal;
            EtwTrace trace = new EtwTrace(EtwTrace.getTraceString(fileName, 7), DiagLevels.Process, 4, EtwTrace.getTraceString(fileName, 7));
            // Null messages are skipped. Text is joined with no separator, so "a" then "b" gives
            // "ab".
            if ((m_task == sender) && (null != eventData) && (null != eventData.Message))
            {
                trace.echo(0, eventData.Message);
                m_Message = m_Message + eventData.Message;
            }
            retVal = base.TaskMessageAdded(sender, eventData);
            trace.exit(0, retVal ? 1 : 0);
            return retVal;
        }
    }
}
