/*
 * Runs the router thread: it initializes the session, signals the start event, then calls loop()
 * until it returns true, sleeping mSleepTime between passes. Errors end the loop and are logged by
 * kind. Cleanup ends the report session, kills the session and stops the daemon manager. It then
 * detaches the debug output and sets the thread-end event.
 */
using System;
using System.Threading;
using IBM.Data.DB2;
using IBM.Data.Tools.Debugger;

namespace IBM.Data.Tools.db2psmd
{
    public partial class RouterThread
    {
        // The thread routine: opens the session, serves it until shutdown or the stop event, then ends it.
        private void run()
        {
            RunTrace.Entry("run", traceDebugger, 4, fileName, FileMarks.RunEnter);
            try
            {
                initSession();
                if (mStartEvent != null)
                    mStartEvent.Set();
                while (!loop())
                    Thread.Sleep(mSleepTime);
            }
            catch (ThreadAbortException)
            {
                RunTrace.Text(FileMarks.RunThreadAbort, "");
                // Cancelling the abort lets the code after finally run; otherwise the abort would
                // be raised again at the end of this catch.
                Thread.ResetAbort();
            }
            catch (DB2Exception e)
            {
                DebugOutput.OutputDebugString(ResourceIDs.FatalException);
                DebugOutput.OutputDebugString(e.Message + Environment.NewLine);
                ExceptionHandlers.HandleDB2Exception(RunTrace, e, FileMarks.RunException4);
            }
            catch (Exception e)
            {
                DebugOutput.OutputDebugString(ResourceIDs.FatalException);
                DebugOutput.OutputDebugString(e.Message + Environment.NewLine);
                ExceptionHandlers.HandleException(RunTrace, e, FileMarks.RunException6);
            }
            finally
            {
                try
                {
                    // Set again so that a waiter isn't left blocked when initSession threw before
                    // the first Set.
                    if (mStartEvent != null)
                        mStartEvent.Set();      // in case init session failed
                    reportHandler.endSession();
                    killSession();
                    mDaemonManager.stop();
                }
                catch (Exception e)
                {
                    ExceptionHandlers.HandleException(RunTrace, e, FileMarks.RunException5);
                }
            }

            if (mDebugOutput != null)
            {
                DebugOutput.RemoveDebugOutput(mDebugOutput);
                mDebugOutput = null;
            }
            if (mThreadEndEvent != null)
                mThreadEndEvent.Set();

            RunTrace.Exit(FileMarks.RunExit, 0);
        }
    }
}
