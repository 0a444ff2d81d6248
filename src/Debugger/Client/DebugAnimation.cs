using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace IBM.Data.Tools.Debugger.Client
{
    public class DebugAnimation : IVsDebuggerEvents
    {
        private uint m_debuggerEventsCookie;

        private IVsStatusbar m_statusbar;

        /// <summary>
        /// Default constructor
        /// </summary>
        public DebugAnimation()
        {
        }

        /// <summary>
        /// Start animation
        /// Must call this function to start the animation
        /// </summary>
        public void start()
        {
            m_statusbar = DebuggerPackage.s_Instance.TryGetService<IVsStatusbar>();
            if (m_debuggerEventsCookie == 0)
            {
                AdviseDebuggerEvents();
            }
        }

        public void stop()
        {
            StopAnimation();
            m_statusbar = null;
        }

        /// <summary>
        /// AdviseDebuggerEvents - Subscribes to debugger events
        /// </summary>
        void AdviseDebuggerEvents()
        {
            if (m_debuggerEventsCookie == 0)
            {
                IVsDebugger spDebugger = DebuggerPackage.s_Instance.TryGetService<IVsDebugger>();

                // Initialize IVsDebugger mode with the current debugger state
                if (spDebugger != null)
                {
                    DBGMODE[] dbgMode = new DBGMODE[1];

                    if (ErrorHandler.Succeeded(spDebugger.GetMode(dbgMode)))
                    {
                        if ((dbgMode[0] & ~DBGMODE.DBGMODE_EncMask) == DBGMODE.DBGMODE_Run)
                        {
                            StartAnimation();
                        }
                    }

                    spDebugger.AdviseDebuggerEvents(this, out m_debuggerEventsCookie);
                }
            }
        }

        /// <summary>
        /// UnadviseDebuggerEvents - Stops listening to debugger events
        /// </summary>
        void UnadviseDebuggerEvents()
        {
            if (m_debuggerEventsCookie != 0)
            {
                IVsDebugger pDebugger = DebuggerPackage.s_Instance.TryGetService<IVsDebugger>();

                // Unadvise debugger events
                if (pDebugger != null)
                {
                    pDebugger.UnadviseDebuggerEvents(m_debuggerEventsCookie);
                }
                m_debuggerEventsCookie = 0;
            }
        }

        /// <summary>
        /// OnModeChange - Called when the debugger mode changes.  Will 
        /// start or stop debugger animation when the mode changes to / from run mode, respectively.
        /// </summary>
        /// <params>
        /// dbgMode - A member of the DBGMODE enumeration (see <see cref="IVsDebugger">IVsDebugger</see>).
        /// </params>
        public int OnModeChange(DBGMODE dbgmodeNew)
        {
            try
            {
                DBGMODE dbgmode = dbgmodeNew & ~DBGMODE.DBGMODE_Enc;

                switch (dbgmode)
                {
                    case DBGMODE.DBGMODE_Break:
                        StopAnimation();
                        break;

                    case DBGMODE.DBGMODE_Run:
                        StartAnimation();
                        break;

                    case DBGMODE.DBGMODE_Design:
                        stop();
                        UnadviseDebuggerEvents();
                        break;
                }
            }
            catch { }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// StartOrStopAnimation - Starts or stops debugger animation
        /// </summary>
        private void StartOrStopAnimation(int isStarting)
        {
            if (m_statusbar != null)
            {
                short nIconNum = 0;
                object o = nIconNum;
                m_statusbar.Animation(isStarting, ref o);
            }
        }

        /// <summary>
        /// StartAnimation - Starts debugger animation
        /// </summary>
        private void StartAnimation()
        {
            StartOrStopAnimation(1);
        }

        /// <summary>
        /// StopAnimation - Stops debugger animation
        /// </summary>
        private void StopAnimation()
        {
            StartOrStopAnimation(0);
        }
    }
}
