/*
 * Tracks whether the IDE is currently debugging and tells registered listeners when that changes.
 * The constructor seeds the state once from the shell debugger's mode. After that the state only
 * moves when ChangeDebugState is called, and GetDebugState reports the cached value. Listeners are
 * kept in a list that also serves as the lock object, so registration, removal and notification
 * are serialized across threads.
 */
using System;
using System.Collections.Generic;

using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.Utilities.Common;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace IBM.Data.Tools.Debugger
{
    internal class DebugEnvironment : IDebugEnvironment
    {
        private const string fileName = "DebugEnvironment.cs";

        /// <summary>
        /// Set in the constructor from the shell debugger mode and afterwards only by
        /// ChangeDebugState. If the debugger service is missing or GetMode fails, it keeps the
        /// enum's zero default.
        /// </summary>
        private DebugState m_debugState;
        /// <summary>
        /// Holds each listener at most once. It is also the monitor that every method locks before
        /// reading or changing the list or the state.
        /// </summary>
        private List<IDebugEnvironmentEvents> m_listeners = new List<IDebugEnvironmentEvents>();

        internal DebugEnvironment()
        {
            Logger logger = new Logger(ResourceIDs.Z_IBM_DEBUGGER_CONNECTION, LogSettings.Component.Debugger, 3, ResourceIDs.Z_CLASS_IN_NAMESPACE("DebugEnvironment", "IBM.DS.DB2.Debugger"));
            IVsDebugger debugger = null;
            // May return null when the service is unavailable, in which case the state is left at
            // its default.
            debugger = DebuggerPackage.s_Instance.TryGetService<IVsDebugger>();
            if (debugger != null)
            {
                // GetMode fills a caller-supplied one-element array rather than returning the
                // mode.
                DBGMODE[] pdbgmReturn = new DBGMODE[1];
                if (ErrorHandler.Succeeded(debugger.GetMode(pdbgmReturn)))
                {
                    // Clears the edit-and-continue bits so that a design mode with those flags set
                    // still compares equal to DBGMODE_Design. Every other mode, such as break or
                    // run, counts as being in the debugger.
                    DBGMODE dbgMode = pdbgmReturn[0] & ~DBGMODE.DBGMODE_EncMask;
                    if (dbgMode == DBGMODE.DBGMODE_Design)
                    {
                        m_debugState = DebugState.NotInDebugger;
                    }
                    else
                    {
                        m_debugState = DebugState.InDebugger;
                    }
                }
            }
            logger.FunctionData(0, "Current Debug State = " + m_debugState.ToString());
            logger.FunctionExit(0, 0);
        }

        /// <summary>
        /// Always returns S_OK and never queries the shell again; the value reflects the last
        /// constructor or ChangeDebugState update.
        /// </summary>
        public int GetDebugState(out DebugState debugState)
        {
            Logger logger = new Logger(ResourceIDs.Z_IBM_DEBUGGER_CONNECTION, LogSettings.Component.Debugger, 2, ResourceIDs.Z_CLASS_IN_NAMESPACE("DebugEnvironment", "IBM.DS.DB2.Debugger"));
            debugState = m_debugState;
            logger.FunctionExit(0, 0);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_FALSE without adding anything when the same listener is already registered,
        /// and S_OK after adding a new one.
        /// </summary>
        public int AdviseDebugEnvironmentEvents(IDebugEnvironmentEvents listener)
        {
            Logger logger = new Logger(ResourceIDs.Z_IBM_DEBUGGER_CONNECTION, LogSettings.Component.Debugger, 2, ResourceIDs.Z_CLASS_IN_NAMESPACE("DebugEnvironment", "IBM.DS.DB2.Debugger"));
            var isSuccess = VSConstants.S_OK;
            lock (m_listeners)
            {
                if (m_listeners.Contains(listener))
                {
                    isSuccess = VSConstants.S_FALSE;
                }
                else
                {
                    m_listeners.Add(listener);
                    isSuccess = VSConstants.S_OK;
                }
            }                      
            logger.FunctionExit(0, isSuccess);
            return isSuccess;
        }

        
        /// <summary>
        /// Removes the listener if present and returns S_OK. Returns S_FALSE when it was not
        /// registered, so unadvising twice is harmless.
        /// </summary>
        public int UnadviseDebugEnvironmentEvents(IDebugEnvironmentEvents listener)
        {
            Logger logger = new Logger(ResourceIDs.Z_IBM_DEBUGGER_CONNECTION, LogSettings.Component.Debugger, 2, ResourceIDs.Z_CLASS_IN_NAMESPACE("DebugEnvironment", "IBM.DS.DB2.Debugger"));
            var isSuccess = VSConstants.S_OK;
            lock (m_listeners)
            {
                if (m_listeners.Remove(listener))
                {                    
                    isSuccess = VSConstants.S_OK;
                }
                else
                {
                    isSuccess = VSConstants.S_FALSE;
                }
            }          

            logger.FunctionExit(0, isSuccess);
            return isSuccess;
        }

        /// <summary>
        /// The state is written, the animation toggled and listeners notified all under the list
        /// lock, so a concurrent Advise or Unadvise from another thread waits until every listener
        /// has been told.
        /// </summary>
        internal void ChangeDebugState(DebugState newState)
        {
            Logger logger = new Logger(ResourceIDs.Z_IBM_DEBUGGER_CONNECTION, LogSettings.Component.Debugger, 3, ResourceIDs.Z_CLASS_IN_NAMESPACE("DebugEnvironment", "IBM.DS.DB2.Debugger"));
            logger.FunctionData(0, "current debug state = " + m_debugState.ToString());
            logger.FunctionData(0, "new debug state     = " + newState.ToString());
            lock (m_listeners)
            {
                m_debugState = newState;
                // Any state other than InDebugger stops the animation; only InDebugger starts it.
                if (newState != DebugState.InDebugger)
                {
                    DebuggerPackage.StopAnimation();
                }
                else
                {
                    DebuggerPackage.StartAnimation();
                }
                foreach (IDebugEnvironmentEvents listener in m_listeners)
                {
                    // Each listener's exception is caught and logged with its HRESULT from
                    // Marshal.GetHRForException, so one failing listener does not keep the rest
                    // from being notified.
                    try
                    {
                        listener.DebugModeChanged(newState);
                    }
                    catch (Exception e)
                    {
                        logger.FunctionError(0, e.ToString(), System.Runtime.InteropServices.Marshal.GetHRForException(e));
                    }
                }
            }
            logger.FunctionExit(0, 0);
        }
    }
}
