/*
 * Starts and stops a debugger daemon by running a launcher executable whose arguments name the
 * daemon program and the configured port. start runs the launcher, collects its redirected output
 * and error lines through a StartProcessState object, and waits for the first output line, error
 * line or exit; only an output line with the expected prefix counts as success, and that launcher
 * process is then kept in mDaemonProcess. stop runs the same command line again and allows up to
 * three seconds each for that command and for the kept process to exit. canStart only checks that
 * the launcher file exists, and SetupProcessInfo builds the shared command line for all three.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.Extension.Common;


namespace IBM.Data.Tools.db2psmd
{
	/// <summary>
	/// Thrown by start when the launcher's first response is not the expected startup line; the
	/// message is that line, the first error line, or an empty string if the launcher exited first.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DaemonStartException : System.Exception
	{
		public DaemonStartException(String message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Thrown by stop when the stop command or the process kept by start does not exit within three
	/// seconds.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DaemonStopException : System.Exception
	{
		public DaemonStopException(String message)
			: base(message)
		{
		}
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public class ZOS8DaemonManager : IDaemonManager
	{
		#region Private Members
		private const Tracer.Component	traceDebugger = Tracer.Component.Debugger;
		private const string	fileName = "ZOS8DaemonManager.cs";
        
        /// <summary>
        /// Read once from the debugging settings in the constructor; the port is appended to every
        /// launcher command line, while the host appears only in the started message.
        /// </summary>
        private string mDaemonHost;
        private ushort mDaemonPort;
		/// <summary>
		/// Set only after start succeeds; stays null otherwise, in which case stop waits only for
		/// its own command.
		/// </summary>
		private Process mDaemonProcess;
        
        #endregion Private Members
        
        #region Traces
        
        private static Tracer SetupProcessInfoTrace = new Tracer();
        private static Tracer StartTrace = new Tracer();
        private static Tracer StopTrace = new Tracer();
        private static Tracer ZOS8DaemonManagerCtorTrace = new Tracer();
        private static Tracer CanStartTrace = new Tracer();
        
        #endregion Traces

        #region Constructors

		/// <summary>
		/// Being private, this leaves the settings constructor as the only way to create an
		/// instance.
		/// </summary>
		private ZOS8DaemonManager()
		{
		}

		public ZOS8DaemonManager(DebuggingSettings debuggingSettings)
		{
			ZOS8DaemonManagerCtorTrace.functionEntry(
				fileName,
				traceDebugger,
				2,
				WaitForEventTask.getFunctionTraceName(10002),
				0);

            mDaemonHost = debuggingSettings.getDebuggerDaemonHost();
            mDaemonPort = debuggingSettings.getDebuggerDaemonPort();

			ZOS8DaemonManagerCtorTrace.functionExit(0, 0);
		}

        #endregion Constructors

        #region Private Methods

		/// <summary>
		/// Shared between the asynchronous output, error and exit callbacks and the thread blocked
		/// in start. The events are manual-reset, so each stays signalled once set, and each stream
		/// records only its first line.
		/// </summary>
		private sealed class StartProcessState
		{
			public object outputLock;
			public EventWaitHandle outputEvent;
			public EventWaitHandle errorEvent;
			public EventWaitHandle exitEvent;
			public String outputLine;
			public String errorLine;

			public void startProcessDataReceived(Object sender, DataReceivedEventArgs args)
			{
				StartTrace.dataIndent(
					0,
					args.Data);

				// outputLock guards both recorded lines, so the thread reading outputLine in start
				// sees a complete value. Data is null when the stream closes; if that is the first
				// callback, outputLine stays null but the event is still set, and start treats
				// this as a failure.
				lock (outputLock)
				{
					if (outputLine == null)
					{
						outputLine = args.Data;
					}
				}

				outputEvent.Set();
			}

			public void startProcessErrorDataReceived(Object sender, DataReceivedEventArgs args)
			{
				StartTrace.functionText(
					0,
					args.Data,
					0);

				lock (outputLock)
				{
					if (errorLine == null)
					{
						errorLine = args.Data;
					}
				}

				errorEvent.Set();
			}

			/// <summary>
			/// Raised only because start sets EnableRaisingEvents before starting the process.
			/// </summary>
			public void startProcessExited(Object sender, EventArgs args)
			{
				exitEvent.Set();
			}
		}

        /// <summary>
        /// Builds the launcher start info. The launcher path is fixed under the platform directory,
        /// while the daemon is looked for first in the platform bin folder and then in the tools
        /// location. DaemonManagerNotFoundException is thrown if it is in neither.
        /// </summary>
        private ProcessStartInfo SetupProcessInfo()
        {
			SetupProcessInfoTrace.functionEntry(
				fileName,
				traceDebugger,
				3,
				WaitForEventTask.getFunctionTraceName(10003),
				0);

			String   platformDirectory = PlatformUtil.GetPlatformDirectory();
			String   launcherName;
	        
	        String   programName;
	        
	        String   arguments;
	        
	        launcherName =
	        	Path.Combine(
	        		Path.Combine(
	        			Path.Combine(
	        				Path.Combine(
	        					Path.Combine(platformDirectory, "bin"),
	        					"daemon"),
	        				"launcher"),
	        			"bin"),
	        		"ZOS8Launcher.exe");
	        
	        programName = Path.Combine(Path.Combine(platformDirectory, "bin"), "ZOS8Daemon.exe");
	        
            if (!File.Exists(programName))
            {
	            programName = Path.Combine(ExtensionUtil.ToolsLocation, "ZOS8Daemon.exe");
	            
	            if (!File.Exists(programName))
	            {
	            	throw new DaemonManagerNotFoundException();
	            }
            }
	            
            // Callers append the port after the quoted daemon path; with port 8001 the command
            // line ends in the quoted path followed by 8001.
            arguments = "-vscdaemon -nosecurity -daemonname RBPMD \"" + programName + "\"";

            if (!File.Exists(programName))
            {
				SetupProcessInfoTrace.functionText(
					0,
					String.Format("daemonExePath = {0}", programName),
					0);
            }

			ProcessStartInfo commandProcessInfo = new ProcessStartInfo();
	        
	        commandProcessInfo.Arguments = String.Format("{0}", arguments);
	            
            commandProcessInfo.CreateNoWindow = true;
            commandProcessInfo.ErrorDialog = false;
            commandProcessInfo.ErrorDialogParentHandle = IntPtr.Zero;
	        
            commandProcessInfo.FileName = launcherName;
	        
            commandProcessInfo.RedirectStandardError = true;
            commandProcessInfo.RedirectStandardInput = true;
            commandProcessInfo.RedirectStandardOutput = true;
	        
            // UseShellExecute must be false for the streams to be redirected, and the output and
            // error redirection is what lets start read the launcher's response.
            commandProcessInfo.UseShellExecute = false;
            commandProcessInfo.Verb = "";
            commandProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;
            commandProcessInfo.WorkingDirectory = Environment.CurrentDirectory;

			SetupProcessInfoTrace.functionExit(0, 0);
	        
			return commandProcessInfo;
        }

        #endregion Private Methods

        #region Public Methods

		public void start()
		{
			StartTrace.functionEntry(
				fileName,
				traceDebugger,
				2,
				WaitForEventTask.getFunctionTraceName(10000),
				0);

			try
			{
				const String	expectedOutputStart = "CDB5303I ";
				
				Process				  process;
				
				String				  actualOutput;
                
				StartProcessState	  processState;
				
				ProcessStartInfo	  processInfo;
				String				  processInfoText;
				
				processState = new StartProcessState();
				processState.outputLock = new object();
				
				processInfo = SetupProcessInfo();
                
                processInfo.Arguments = String.Format("{0} {1}", processInfo.Arguments, mDaemonPort);

                processInfoText = processInfo.FileName + " " + processInfo.Arguments;
                
				StartTrace.dataIndent(
					0,
					processInfoText);
                    
				process = new Process();
				process.StartInfo = processInfo;
				// Without this, the Exited event never fires and exitEvent would not be set.
				process.EnableRaisingEvents = true;
				
				processState.outputEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
				processState.errorEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
				processState.exitEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
				
				processState.outputLine = null;
				processState.errorLine = null;
				
				process.OutputDataReceived += new DataReceivedEventHandler(processState.startProcessDataReceived);
				process.ErrorDataReceived += new DataReceivedEventHandler(processState.startProcessErrorDataReceived);
				process.Exited += new EventHandler(processState.startProcessExited);
				
				process.Start();
				
				// The reads begin only after Start, and their callbacks run on other threads,
				// which is why StartProcessState uses a lock and wait handles.
				process.BeginErrorReadLine();
				process.BeginOutputReadLine();

				WaitHandle[] events =
					new WaitHandle[] {
						processState.outputEvent,
						processState.errorEvent,
						processState.exitEvent};
				
				// WaitAny blocks with no timeout until one handle is set and returns the lowest
				// signalled index, so a recorded output line wins over an error line or an exit
				// that arrive at the same moment.
				switch (WaitHandle.WaitAny(events, Timeout.Infinite, true))
				{
					case 0:
						actualOutput = null;
						
						lock (processState.outputLock)
						{
							actualOutput = processState.outputLine;
						}
                    
						// Only the first output line is checked; for example, a first line
						// starting with CDB5303I passes, while a null line or any other text
						// fails.
						if (actualOutput == null || !actualOutput.StartsWith(expectedOutputStart))
						{
							StartTrace.functionText(
								0,
								actualOutput,
								0);
							
							throw new DaemonStartException(actualOutput);
						}

						StartTrace.dataIndent(
							0,
							actualOutput);
						break;
					
					case 1:
						StartTrace.functionText(
							0,
							String.Empty + processState.errorLine,
							0);
						
						// errorLine can be null here if the error stream closed before any text
						// arrived.
						throw new DaemonStartException(processState.errorLine);
					
					case 2:
						StartTrace.functionText(
							0,
							String.Empty,
							0);
						
						throw new DaemonStartException(String.Empty);
				}

				// Once the launcher is accepted, the reads are cancelled and exit events turned
				// off so later output no longer reaches the state object; the process itself keeps
				// running and is stored.
				process.CancelErrorRead();
				process.CancelOutputRead();
				
				process.EnableRaisingEvents = false;
				
				mDaemonProcess = process;
                
                DebugOutput.OutputFormattedDebugString(ResourceIDs.StartedDaemon, new Object[] { mDaemonHost, mDaemonPort });
			}
			catch (Exception exception)
			{
				StartTrace.functionText(
					0,
					String.Empty,
					0);
				
				StartTrace.functionText(
					0,
					exception.ToString(),
					0);
                
				DebugOutput.OutputDebugString(ResourceIDs.FailedToStartDaemon);
				DebugOutput.OutputDebugString(exception.Message + System.Environment.NewLine);
				
				// Every failure, including DaemonStartException, is reported to debug output and
				// then passed on to the caller.
				throw exception;
			}
			finally
			{
				StartTrace.functionExit(0, 0);
			}
		}
		
		public void stop()
		{
			StopTrace.functionEntry(
				fileName,
				traceDebugger,
				2,
				WaitForEventTask.getFunctionTraceName(10001),
				0);

			try
			{
				ProcessStartInfo	  processInfo;
				String				  processInfoText;
				
				Process				  process;
				
				String				  outputLine;
				
				// Uses the same command line and port as start; no output is redirected or checked
				// here.
				processInfo = SetupProcessInfo();
                
				processInfo.Arguments = String.Format("{0} {1}", processInfo.Arguments, mDaemonPort);

                processInfoText = processInfo.FileName + " " + processInfo.Arguments;
                
				StopTrace.dataIndent(
					0,
					processInfoText);
                    
				process = new Process();
				process.StartInfo = processInfo;
                
				process.Start();
				
				outputLine = "";

				// Allows 3000 ms; if the stop command is still running, it is killed and
				// DaemonStopException is thrown before the kept daemon process is checked.
				if (!process.WaitForExit(3000))
				{
					process.Kill();
					process.Dispose();
					StopTrace.functionText(
						0,
						outputLine,
						0);
					
					throw new DaemonStopException(String.Empty);
				}
				process.Dispose();

				if (mDaemonProcess != null)
				{
					// Allows another 3000 ms for the process kept by start to finish after the
					// stop command has exited.
					if (!mDaemonProcess.WaitForExit(3000))
					{
						StopTrace.functionText(
							0,
							String.Empty,
							0);
						
						throw new DaemonStopException(String.Empty);
					}
				}

                DebugOutput.OutputDebugString(ResourceIDs.StoppedDaemon);
			}
			catch (Exception exception)
			{
				StopTrace.functionText(
					0,
					String.Empty,
					0);
				
				StopTrace.functionText(
					0,
					exception.ToString(),
					0);

				throw exception;
			}
			finally
			{
				StopTrace.functionExit(0, 0);
			}
		}
		
		/// <summary>
		/// Returns whether the launcher exists. SetupProcessInfo can throw
		/// DaemonManagerNotFoundException when the daemon is missing, and that exception escapes
		/// instead of yielding false.
		/// </summary>
		public bool canStart()
		{
			CanStartTrace.functionEntry(
				fileName,
				traceDebugger,
				2,
				WaitForEventTask.getFunctionTraceName(10004),
				0);

            bool        result;
            
            ProcessStartInfo processInfo;
            string  exe;

            result = true;

            processInfo = SetupProcessInfo();
            exe = processInfo.FileName;

            // Strips one leading and one trailing backslash only when both are present, so
            // \C:\x.exe\ becomes C:\x.exe before the existence check.
            if (exe.Length >= 2)
            {
                if (exe.StartsWith("\\"))
                {
                    if (exe.EndsWith("\\"))
                    {
                        exe = exe.Substring(1, exe.Length - 2);
                    }
                }
            }
            
            result = File.Exists(exe);

            CanStartTrace.functionExit(
                0,
                result ? 1 : 0);

            return result;
        }

        #endregion Public Methods
	}
}
