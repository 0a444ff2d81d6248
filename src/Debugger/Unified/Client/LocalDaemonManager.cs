/*
 * Launches and stops a local debugger daemon as a Java child process. The constructor copies the
 * host and port from the settings. canStart checks that the Java runtime and the session manager
 * jar exist under the base path from CommandHelper.GetDB2Path. start builds the command line
 * through SetupProcessInfo, appends the port, launches the process and blocks until the process
 * prints a line with the started prefix. Output, error output and exit are handed from the
 * process's event threads to the waiting thread through queues and manual-reset events, with one
 * lock guarding both queues; the process is kept in mDaemonProcess only after a successful start,
 * and stop kills it and clears the field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.db2vcutl;
using IBM.Data.Tools.db2vc2cs;
using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.Debugger.Unified.Client
{
    /// <summary>
    /// Local Daemon Manager
    /// </summary>
    [ComVisible(false)]
    public class LocalDaemonManager : IDaemonManager
    {
        #region fields

        /// <summary>
        /// Daemon Host
        /// </summary>
        private string mDaemonHost;

        /// <summary>
        /// Daemon Port
        /// </summary>
        private UInt16 mDaemonPort;

        /// <summary>
        /// Daemon process
        /// </summary>
        private Process mDaemonProcess;

        #endregion

        #region constructors

        /// <summary>
        /// Private constructor creates the object without default parameters
        /// </summary>
        private LocalDaemonManager()
        {
        }

        /// <summary>
        /// Constructor for Daemon Manager
        /// </summary>
        /// <param name="debuggingSettings">Debugging Settings</param>
        public LocalDaemonManager(
            ref DebuggingSettings debuggingSettings)
        {
            // Host and port are copied once here, so later changes to the settings object do not
            // reach this manager.
            mDaemonHost = debuggingSettings.getDebuggerDaemonHost();
            mDaemonPort = debuggingSettings.getDebuggerDaemonPort();
        }

        #endregion

        #region methods


        /// <summary>
        /// Start method
        /// </summary>
        public void start()
        {
            // Declared outside the try so that the catch block can kill and close a process that
            // was launched but never reported itself started.
            Process process = null;
            try
            {
                string startedLine = null, errorText = null;

                System.Diagnostics.ProcessStartInfo psi = SetupProcessInfo();

                // The port is appended after the -jar argument from SetupProcessInfo; for example,
                // port 4553 gives arguments of the form -jar "<jar path>" 4553.
                psi.Arguments += String.Format(" {0}", mDaemonPort);

                String command = psi.FileName + " " + psi.Arguments;
                DebugOutput.OutputDebugString(command);

                process = new Process();

                process.StartInfo = psi;
                // Required for the Exited event to be raised; without it exitEvent would never be
                // set, and a daemon that dies would only be noticed at the timeout.
                process.EnableRaisingEvents = true;

                // Create a lock to avoid simultaneous read/write of the output lines
                object outputLock = new object();

                // Setup the events and the line buffers
                EventWaitHandle outputEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
                // All three events are manual-reset, so each stays signaled until the loop resets
                // it; because the loop resets before draining the queue, a line enqueued after the
                // drain sets the event again and is not missed.
                EventWaitHandle errorEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
                EventWaitHandle exitEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

                Queue<string> outputLines = new Queue<string>();
                Queue<string> errorLines = new Queue<string>();

                // Setup event handlers
                process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs args)
                {
                    // Runs on a thread-pool thread for each redirected stdout line; args.Data is
                    // null when the stream closes, so null entries can reach the queue.
                    DebugOutput.OutputDebugString(args.Data);
                    lock (outputLock)
                    {
                        outputLines.Enqueue(args.Data);
                    }
                    outputEvent.Set();
                };

                // Any stderr line, even a warning, wakes the loop below and makes the start fail
                // with that line as the message.
                process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs args)
                {
                    DebugOutput.OutputDebugString(args.Data);
                    lock (outputLock)
                    {
                        errorLines.Enqueue(args.Data);
                    }
                    errorEvent.Set();
                };

                process.Exited += delegate(object sender, EventArgs args)
                {
                    exitEvent.Set();
                };

                // Start the process
                process.Start();

                // Asynchronous reading must begin after Start and relies on the redirections set
                // in SetupProcessInfo; reading both streams keeps the child from blocking on a
                // full pipe.
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();

                // Setup the vars required for WaitAny
                WaitHandle[] waitHandles = new WaitHandle[3];
                // WaitAny returns an index into this array, so this order must match the case
                // labels 0, 1 and 2 below.
                waitHandles[0] = outputEvent;
                waitHandles[1] = errorEvent;
                waitHandles[2] = exitEvent;

                bool started = false;

                // Wait for the Daemon to output the "started" line.  Any error output,
                // an exit of the Daemon or the timeout makes the start fail.

                while (!started)
                {
                    // Waits up to 20000 ms for any event, and the timeout restarts on every pass,
                    // so a daemon that keeps printing other lines can keep the loop running past
                    // 20 seconds; when several events are signaled, the lowest index wins, so
                    // pending output is handled before an error or an exit.
                    int result = WaitHandle.WaitAny(waitHandles, 20000, true);

                    switch (result)
                    {
                        case 0: // Output event
                            outputEvent.Reset();
                            startedLine = null;

                            lock (outputLock)
                            {
                                // Drains every queued line, so several lines delivered before one
                                // wakeup are all checked; started stays true once any line matches
                                // the prefix.
                                while (outputLines.Count > 0)
                                {
                                    startedLine = outputLines.Dequeue();
                                    DebugOutput.OutputDebugString(startedLine);
                                    if ((startedLine != null) &&
                                         startedLine.StartsWith(ResourceIDs.DaemonStartedLinePrefix))
                                    {
                                        DebugOutput.OutputDebugString(startedLine);
                                        started = true;
                                    }
                                }
                            }

                            break;
                        case 1: // Error event
                            errorEvent.Reset();

                            lock (outputLock)
                            {
                                // Only the first queued error line is reported; an empty queue
                                // gives an empty message.
                                if (errorLines.Count > 0)
                                {
                                    errorText = errorLines.Dequeue();
                                }
                                else
                                {
                                    errorText = "";
                                }
                            }

                            DebugOutput.OutputDebugString(
                                ResourceIDs.DaemonCommandErrorPrefix + errorText);

                            // errorText is null only when the dequeued entry was the null
                            // end-of-stream marker; that case throws without a message.
                            if (errorText == null)
                            {
                                throw new DaemonStartException();
                            }

                            throw new DaemonStartException(
                                errorText);
                        case 2: // Exit event
                            {
                                // Reached when the process exits before printing the started line,
                                // including when it exits after writing only other output.
                                exitEvent.Reset();
                                DebugOutput.OutputDebugString(
                                    ResourceIDs.DaemonDiedUnexpectedly);
                                throw new DaemonStartException(
                                    ResourceIDs.DaemonDiedUnexpectedly);
                            }
                        // No event fired within 20000 ms.
                        case WaitHandle.WaitTimeout:
                            DebugOutput.OutputDebugString(
                                ResourceIDs.DaemonTimeoutInStart);
                            throw new DaemonStartException(
                                ResourceIDs.DaemonTimeoutInStart);
                        default:
                            break;
                    }
                }

                // Daemon is now available
                mDaemonProcess = process;
                DebugOutput.OutputFormattedDebugString(
                    ResourceIDs.StartedDaemon,
                        mDaemonHost, mDaemonPort);
            }
            catch (Exception e)
            {
                // End the daemon that did not start
                if (process != null && process != mDaemonProcess)
                {
                    // process differs from mDaemonProcess on every failure path, because
                    // mDaemonProcess is assigned only after the loop succeeds.
                    try
                    {
                        process.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // Not started or already exited
                    }
                    // Close releases the process handle whether or not Kill succeeded.
                    process.Close();
                }
                DebugOutput.OutputDebugString(
                    ResourceIDs.FailedToStartDaemon);
                DebugOutput.OutputDebugString(
                    e.Message
                    + ResourceIDs.FailedExceptionPrefix);
                // Rethrows to the caller after logging, so a failed start is never reported as
                // success.
                throw e;
            }
        }

        /// <summary>
        /// Stop method
        /// </summary>
        public void stop()
        {
            try
            {
                // Does nothing when no daemon was started or stop has already cleared the field,
                // so a repeated call does nothing.
                if (mDaemonProcess != null)
                {
                    try
                    {
                        // Kill throws InvalidOperationException when the process has already
                        // exited; the catch below then only closes the handle.
                        mDaemonProcess.Kill();

                        // The wait after Kill is bounded to 3000 ms; if the process is still alive
                        // then, the stop fails with a DaemonStopException.
                        if (!mDaemonProcess.WaitForExit(3000))
                        {
                            throw new DaemonStopException(ResourceIDs.FailedToStopDaemon);
                        }

                        mDaemonProcess.Close();
                    }
                    catch (InvalidOperationException)
                    {
                        // Don't Care.... the daemon has already exited
                        mDaemonProcess.Close();
                    }

                    mDaemonProcess = null;
                }
            }
            catch (Exception e)
            {
                DebugOutput.OutputDebugString(ResourceIDs.FailedToStopDaemon);
                DebugOutput.OutputDebugString(e.ToString());
                throw e;
            }
        }

        /// <summary>
        /// SetupProcessInfo method
        /// This is processed in debugger code backbone. The data is used
        /// to start the local daemon.
        /// </summary>
        /// <returns></returns>
        private ProcessStartInfo SetupProcessInfo()
        {
            string java_exe;
            string db2dbgm;

            // Both paths are built the same way as in canStart, so after canStart returns true
            // these checks pass unless the files disappear in between.
            GetSessionManagerFiles(out java_exe, out db2dbgm);

            // Each missing file is logged and raised with its full path, so the message shows
            // which file was expected and where.
            if (!File.Exists(java_exe))
            {
                DebugOutput.OutputDebugString(String.Format(
                    ResourceIDs.FailedToLocateDB2Java, java_exe));
                throw new DaemonStartException(String.Format(
                    ResourceIDs.FailedToLocateDB2Java, java_exe));
            }

            if (!File.Exists(db2dbgm))
            {
                DebugOutput.OutputDebugString(String.Format(
                    ResourceIDs.FailedToLocateSessionManager, db2dbgm));
                throw new DaemonStartException(String.Format(
                    ResourceIDs.FailedToLocateSessionManager, db2dbgm));
            }

            // Start the debug session manager
            ProcessStartInfo psi = new ProcessStartInfo();
            // The jar path is quoted so that a base path containing spaces stays one argument;
            // start appends the port after it.
            psi.Arguments = String.Format(@"-jar ""{0}""",
                    db2dbgm);
            psi.CreateNoWindow = true;
            psi.ErrorDialog = false;
            psi.ErrorDialogParentHandle = IntPtr.Zero;
            psi.FileName = @"""" + java_exe + @"""";
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            // With UseShellExecute false the executable is started directly, which the stream
            // redirections above require.
            psi.UseShellExecute = false;
            psi.Verb = ""; // Default action
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            // The daemon uses this process's working directory at the time of the call.
            psi.WorkingDirectory = System.Environment.CurrentDirectory;
            return psi;
        }

        /// <summary>
        /// Check if the Local Daemon Manager is able to work
        /// </summary>
        /// <returns></returns>
        public bool canStart()
        {
            DebugOutput.OutputSeparatorDebugString();
            bool result = true;

            string java_exe;
            string db2dbgm;

            GetSessionManagerFiles(out java_exe, out db2dbgm);

            // True only when both the Java runtime and the jar exist; neither file is run here.
            result = File.Exists(java_exe) &&
                       File.Exists(db2dbgm) ? true : false;
            return result;
        }

        /// <summary>
        /// Get Session Manager's file from the system during version 9.1
        /// </summary>
        /// <param name="java_exe"></param>
        /// <param name="db2dbgm"></param>
        private static void GetSessionManagerFiles(out string java_exe, out string db2dbgm)
        {
            // For example, base C:\X gives C:\X\java\jdk64\jre\bin\java.exe and
            // C:\X\bin\db2dbgm.jar.
            string db2_base = CommandHelper.GetDB2Path();
            java_exe = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(
                db2_base, @"java"), @"jdk64"), @"jre"), @"bin"), @"java.exe");
            db2dbgm = Path.Combine(Path.Combine(db2_base, @"bin"), @"db2dbgm.jar");
        }

        #endregion
    }
}
