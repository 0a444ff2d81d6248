/*
 * Tests the debugger package as the VsHost host loads it. One test runs the host as a separate
 * mono process and reads its printed log; the rest site the package in this process through
 * SitedPackage.Load. The tests cover registration and unregistration, service lookup, the task
 * status window and its queue, debug output and error reporting, debug-state events with the
 * status bar, and the named automation objects. Dialogs and button clicks are driven from Windows
 * Forms timers that tick inside the modal or blocking loops the package runs on the test thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using IBM.Data.Tools.Debugger;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using VsHost;
using Xunit;

namespace Debugger.Tests
{
    /// <summary>The package as Visual Studio loads it (issue 6): its start, commands, task window, output and debug state.</summary>
    public class PackageTests
    {
        /// <summary>Runs the host as its own process with the actions given and answers what it printed.</summary>
        internal static string RunHost(params string[] actions)
        {
            // The host executable sits beside the VsHost assembly; CodeBase is a URI, so it is
            // turned into a local path for the working directory.
            string dir = Path.GetDirectoryName(new Uri(typeof(Host).Assembly.CodeBase).LocalPath);
            // The host runs under mono with the actions as command-line words; both output streams
            // are redirected so the test can read what the host printed.
            var start = new ProcessStartInfo("mono", "VsHost.exe " + string.Join(" ", actions))
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (Process host = Process.Start(start))
            {
                // Standard output and standard error are read to their end and joined, so a line
                // counts wherever the host wrote it.
                string output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
                host.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void PackageLoadsRegistersItselfAndClosingUndoesIt()
        {
            // Load and close run in one host process, so one log covers both registration and
            // unregistration.
            string output = RunHost("load", "close");
            string[] registered =
            {
                "debuggable protocol added: DB2SQL", "registered {6d7439a7-afd5-49f8-bdc8-42ceec53b260}",
                "service offered " + typeof(IDebugEnvironment).GUID.ToString("B"), "package loaded"
            };
            string[] undone =
            {
                "debuggable protocol removed: DB2SQL", "unregistered {6d7439a7-afd5-49f8-bdc8-42ceec53b260}",
                "service revoked " + typeof(IDebugEnvironment).GUID.ToString("B"), "package closed"
            };
            // Every registration line and every undo line must appear somewhere in the log.
            foreach (string line in registered.Concat(undone))
                Assert.Contains(line, output);
            // The protocol must be added before it is removed.
            Assert.True(output.IndexOf(registered[0]) < output.IndexOf(undone[0]));
        }

        [Fact]
        public void PackageServicesAnswerThroughTheHost()
        {
            SitedPackage.Load();
            Guid service = typeof(IDebugEnvironment).GUID, iid = VSConstants.IID_IUnknown;
            IntPtr unknown;
            // The service is asked for through the host's service provider, which returns a raw
            // IUnknown pointer.
            ErrorHandler.ThrowOnFailure(Host.Services.QueryService(ref service, ref iid, out unknown));
            Assert.IsType<DebugEnvironment>(Marshal.GetObjectForIUnknown(unknown));
            // Releases the reference that QueryService added to the pointer.
            Marshal.Release(unknown);
        }

        [Fact]
        public void TaskWindowShowsTheQueuedTasksInTurnAndCancelCancelsTheRunningOne()
        {
            DebuggerPackage package = SitedPackage.Load();
            Guid set = new Guid(CommandConstants.ShowDebuggerTaskStatusCommandSetString);
            // Runs the command that shows the task status window, then finds that window's frame
            // by its title.
            ErrorHandler.ThrowOnFailure(((IOleCommandTarget)package).Exec(ref set, 354, 0, IntPtr.Zero, IntPtr.Zero));
            WindowFrame frame = Host.UIShell.Frames.Single(f => f.Form != null && f.Form.Text == (string)ResourceIDs.DebuggerTaskStatusTitle);
            // IVsWindowFrame.IsVisible returns S_OK (0) when the frame is visible.
            Assert.Equal(0, frame.IsVisible());

            // The task manager service is the window pane itself, and its window is the control
            // that shows the task text.
            var pane = (DebuggerTaskStatusWindowPane)package.GetService<ITaskManager>();
            var control = (DebuggerTaskStatusWindowControl)pane.Window;
            // first's event is not set, so it keeps running until it is cancelled; second's event
            // is already set, so it can finish at once.
            var first = new WaitForEventTask("first", new ManualResetEvent(false));
            var second = new WaitForEventTask("second", new ManualResetEvent(true));
            string shownWhileRunning = null;
            var user = new System.Windows.Forms.Timer { Interval = 100 };
            // The tick fires while first is running. It queues second, records the text shown, and
            // presses Cancel.
            user.Tick += (s, e) =>
            {
                user.Stop();
                pane.AddTask(second);
                shownWhileRunning = control.TaskDescription;
                control.Controls["cancelButton"].Select();
                ((Button)control.Controls["cancelButton"]).PerformClick();
            };
            user.Start();
            pane.AddTask(first); // runs first until the user cancels it

            // While first runs, the second queued task is not shown; only the running one is.
            Assert.Equal("first - TaskStatusRunning", shownWhileRunning);
            Assert.Same(TaskStatus.Cancelled, first.status);
            // After first is cancelled, the queued task starts and runs to completion.
            Assert.Same(TaskStatus.Completed, second.status);
            Assert.Equal("second - TaskStatusCompleted", control.TaskDescription);
        }

        /// <summary>A task that runs until it is finished; while a barrier is set, each look at its status meets another thread's.</summary>
        class SteppedTask : ITask
        {
            TaskStatus m_status = TaskStatus.Pending;
            public Barrier Gate;
            public string description { get { return "stepped"; } }
            /// <summary>
            /// While Gate is set, every read of status waits, for up to 1 second, until another
            /// thread also reads it. This makes two threads look at the status at the same moment.
            /// </summary>
            public TaskStatus status { get { if (Gate != null) Gate.SignalAndWait(1000); return m_status; } }
            /// <summary>
            /// start() only marks the task Running; nothing finishes it until Finish is called.
            /// </summary>
            public bool start() { m_status = TaskStatus.Running; return true; }
            public bool canCancel() { return false; }
            public bool cancel() { return false; }
            /// <summary>
            /// Raising completed is what lets the pane move on to the next queued task.
            /// </summary>
            public void Finish() { m_status = TaskStatus.Completed; completed(this, EventArgs.Empty); }
            public event EventHandler started = delegate { };
            public event EventHandler completed = delegate { };
            public event EventHandler cancelled = delegate { };
        }

        [Fact]
        public void TasksAddedFromTwoThreadsAtOnceRunOneAtATime()
        {
            var pane = (DebuggerTaskStatusWindowPane)SitedPackage.Load().GetService<ITaskManager>();
            SteppedTask first = new SteppedTask(), second = new SteppedTask(), third = new SteppedTask();
            // first is added alone and finished, so the two adders both find a finished task at
            // the head.
            pane.AddTask(first);
            first.Finish();
            // A barrier of two makes the adders' reads of first's status happen at the same
            // moment.
            first.Gate = new Barrier(2); // both threads look at the finished task at the same time
            Thread[] adders = { new Thread(() => pane.AddTask(second)), new Thread(() => pane.AddTask(third)) };
            foreach (Thread adder in adders) adder.Start();
            foreach (Thread adder in adders)
                while (!adder.Join(10)) Application.DoEvents();
            first.Gate = null;

            // Which adder got in first depends on thread timing; exactly one of the two tasks must
            // be running.
            SteppedTask running = second.status == TaskStatus.Running ? second : third, waiting = running == second ? third : second;
            // The other task waits as Pending until the running one finishes.
            Assert.Same(TaskStatus.Pending, waiting.status);
            running.Finish();
            // Finishing the running task starts the waiting one.
            Assert.Same(TaskStatus.Running, waiting.status);
            waiting.Finish();
        }

        [Fact]
        public void DebugMessagesReachTheDebugPaneAndErrorsTheUIShell()
        {
            DebuggerPackage package = SitedPackage.Load();
            DebugOutput.OutputDebugString("a debug message");
            // Debug output is written to the host's Debug pane of the Output window.
            Assert.Contains("a debug message", Host.OutputWindow.Panes[VSConstants.OutputWindowPaneGuid.DebugPane_guid].Text.ToString());
            DebugOutput.OutputDebugString(ResourceIDs.FailedToStopDaemon);
            DebugOutput.OutputFormattedDebugString(ResourceIDs.StartedDaemon, "localhost", 4553);
            // The pane must end with the three messages back to back, with no separator; the two
            // resource-based ones appear as their resource names, with no host or port text.
            Assert.EndsWith("a debug messageFailedToStopDaemonStartedDaemon", Host.OutputWindow.Panes[VSConstants.OutputWindowPaneGuid.DebugPane_guid].Text.ToString());

            string boxText = null;
            var closer = new System.Windows.Forms.Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                // The message box is taken as the last visible modal form that is not the host's
                // main window; it is closed so that ReportException returns.
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != Host.MainWindow && f.Modal);
                if (box == null) return;
                closer.Stop();
                boxText = box.Text;
                box.Close();
            };
            closer.Start();
            package.ReportException(new NoConnectionAvailableException(), ResourceIDs.DebugProjectCaption);
            // The exception's text goes to the UI shell's error info, and the given caption
            // becomes the title of the box.
            Assert.Equal("NoConnectionAvailable", Host.UIShell.ErrorInfo);
            Assert.Equal("DebugProjectCaption", boxText);
        }

        class Listener : IDebugEnvironmentEvents
        {
            public readonly List<DebugState> States = new List<DebugState>();
            public void DebugModeChanged(DebugState newState) { States.Add(newState); }
        }

        [Fact]
        public void DebugStateChangesReachListenersAndAnimateTheStatusBarWithTheDebuggerMode()
        {
            var environment = (DebugEnvironment)SitedPackage.Load().GetService<IDebugEnvironment>();
            Listener first = new Listener(), second = new Listener();
            Assert.Equal(VSConstants.S_OK, environment.AdviseDebugEnvironmentEvents(first));
            // Advising the same listener a second time returns S_FALSE and does not register it
            // again, since it receives each state only once.
            Assert.Equal(VSConstants.S_FALSE, environment.AdviseDebugEnvironmentEvents(first));
            environment.AdviseDebugEnvironmentEvents(second);

            // Both listeners are advised here, so both get InDebugger.
            environment.ChangeDebugState(DebugState.OUT_OF_DESIGN);
            Host.Debugger.SetMode(DBGMODE.DBGMODE_Run);
            // The status bar is read while the host is in run mode; it animates then.
            bool animatingWhileRunning = Host.Statusbar.Animating;
            Host.Debugger.SetMode(DBGMODE.DBGMODE_Design);
            // second is unadvised before the return to design, so only first receives
            // NotInDebugger.
            environment.UnadviseDebugEnvironmentEvents(second);
            environment.ChangeDebugState(DebugState.IN_DESIGN);
            environment.UnadviseDebugEnvironmentEvents(first);

            Assert.True(animatingWhileRunning);
            Assert.False(Host.Statusbar.Animating);
            // OUT_OF_DESIGN reaches listeners as InDebugger, and IN_DESIGN as NotInDebugger.
            Assert.Equal(new[] { DebugState.InDebugger, DebugState.NotInDebugger }, first.States.ToArray());
            Assert.Equal(new[] { DebugState.InDebugger }, second.States.ToArray());
        }

        [Fact]
        public void AutomationObjectsAreHandedOutByNameOnly()
        {
            IVsPackage package = SitedPackage.Load();
            object launch;
            ErrorHandler.ThrowOnFailure(package.GetAutomationObject("IBM.Data.Tools.Debugger.IDB2DebugLaunch", out launch));
            Assert.IsAssignableFrom<IDebugLaunch>(launch);
            ErrorHandler.ThrowOnFailure(package.GetAutomationObject("IBM.Data.Tools.Debugger.IUnifiedDebugLaunch", out launch));
            Assert.IsAssignableFrom<IDebugLaunchUnified>(launch);
            // An unknown name makes GetAutomationObject itself throw, not just return a failing
            // HRESULT.
            Assert.ThrowsAny<Exception>(() => package.GetAutomationObject("IBM.Data.Tools.Debugger.INoSuchObject", out launch));
        }
    }
}
