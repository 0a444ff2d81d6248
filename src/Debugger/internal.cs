/*
 * Declares a task that waits on an event handle while keeping the Windows message loop running,
 * and a helper that replaces control characters in XML text. It also declares task, daemon,
 * connection and configuration interfaces, plus COM interop declarations for Visual Studio shell
 * interfaces whose methods return raw HRESULTs. The rest are constant sets for trace levels, error
 * codes and result codes. WaitForEventTask reports its end through the base class's OnCompleted or
 * OnCancelled, and the shared status field decides which one is called.
 */
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Windows.Forms;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;
using static IBM.Data.Tools.db2vutlx.MethodTrace;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.Provider.Common;

namespace IBM.Data.Tools.Debugger
{
    public class WaitForEventTask : Task
    {
        /// <summary>
        /// The cancel method signals this handle and then sets the field to null. This ends the
        /// wait loop in run and makes canCancel return false from then on.
        /// </summary>
        private EventWaitHandle m_event;

        public WaitForEventTask(string description, EventWaitHandle @event)
                    : base(description)
        {
            m_event = @event;
        }

        /// <summary>
        /// Returns true only while the task is Running and still holds a handle. After one cancel,
        /// a second call reports that the task cannot be cancelled.
        /// </summary>
        public override bool canCancel()
        {
            if (m_status == TaskStatus.Running)
            {
                return (m_event != null);
            }
            return false;
        }

        /// <summary>
        /// The status is set to Cancelled before the handle is signalled, so when the wait in run
        /// wakes it finds Cancelled and skips completion. The method returns true even when there
        /// was no handle to signal.
        /// </summary>
        public override bool cancel()
        {
            m_status = TaskStatus.Cancelled;
            
            if(m_event != null)
            {
                m_event.Set();
                m_event = null;
            }
 
            OnCancelled(this, new EventArgs());
            
            return true;
        }

        protected override void run()
        {
            // Give the event a chance to be fired
            while(m_event != null && !m_event.WaitOne(100, false))
            {
                // Each pass waits at most 100 ms and then pumps pending UI messages, so a
                // signalled event is noticed within about 100 ms. If the handle was null from the
                // start, the loop is skipped and the task completes at once.
                Application.DoEvents();
            }
            // Returning here after a cancel keeps a cancelled task from also raising completion.
            if(m_status == TaskStatus.Cancelled)
                return;
            m_status = TaskStatus.Completed;
			OnCompleted(this, new EventArgs());
        }

        // Hidden strings: a member given a string answers it, one given only a number answers "".
        internal static string b(string text, int id) { return text; }
        internal static string getFunctionTraceName(int id) { return ""; }
        internal static readonly string name = "";
        internal static readonly string source = "";
        internal static readonly string sm_blnBrkCmdLineArgsFilled1 = "";
        internal static readonly string sm_blnBrkCmdLineArgsFilled2 = "";
    }

    /// <summary>Hidden strings: answers the string it is given.</summary>
    internal static class ExceptionFormatter
    {
        internal static string Message(string text, int id) { return text; }
    }

    public interface IDebugOutput
    {
        void outputDebugString(string message);
    }

    public class XmlSanitizer
    {
        const Tc traceDebugger = Tc.tcDebugger;
        static string fileName = "";

         static XmlSanitizer()
        {
        }

        public static string sanitizeXml(string dirtyXml)
        {
            Trace t = new Trace("sanitizeXml", traceDebugger, 6, fileName, 0);
            // A null argument gives an empty builder, so the method returns an empty string.
            StringBuilder sb = new StringBuilder(dirtyXml);
            for (int i = 0; i < sb.Length; i++)
            {
                if (sb[i] == '\t')
                    continue;
                else if (sb[i] == '\r')
                    continue;
                else if (sb[i] == '\n')
                    continue;
                else if (sb[i] == 133)
                {
                    sb[i] = '\n'; // remap NEXT LINE to rational LINE FEED
                    continue;
                }
                else if (sb[i] < 32)
                {
                    t.Stmt(false, 0, string.Format("sanitizeXml: Replacing char {0} ({1}) with a space", i, (int)sb[i]));
                    sb[i] = ' ';      // remove other undesireables with spaces
                }
            }
            t.Exit(0, 0);
            return sb.ToString();
        }

    }

    #region TaskManager
    public interface ILabelTask
    {
        void complete();
    }
    [ComVisible(false)]
    public interface ITaskManager
    {
        bool cancel();
        bool isBusy();
        bool AddTask(ITask task);
    }
    
    #endregion TaskManager

	/// <summary>
	/// Describes a unit of work with a status, start and cancel operations, and events for start,
	/// completion and cancellation. WaitForEventTask is one implementation.
	/// </summary>
	public interface ITask
	{ 
        string description { get; }		
		bool start();
            bool canCancel();
		bool cancel();

              TaskStatus status { get; }

              event EventHandler started;
              event EventHandler completed;
             event EventHandler cancelled;
        
	}

    namespace IDE
    {
        [ComVisible(false)]
        public interface IConnectionListener
        {
            void NewConnection(string debugInfo, string connectionString);
        }

        [Guid("1d4387b7-5ca1-4071-912c-69ef20562a82")]
        interface IScriptDesignerLauncher
        {
            void LaunchScriptDesigner(VSConnection connection, string script);       
        }
    }
}

namespace Microsoft.VisualStudio.Shell.Interop
{
    #region Custom Microsoft interfaces

    /// <summary>
    /// ComImport with this Guid binds the interface to an existing COM interface ID. With
    /// InterfaceIsIUnknown, the methods map to vtable slots in the order they are declared, so
    /// reordering or removing a method would call the wrong slot.
    /// </summary>
    [ComImport, Guid("6d5140d3-7436-11ce-8034-00aa006009fa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown) ]
    public interface ILocalRegistryCorrected
    {
        /// <summary>
        /// With PreserveSig, a failing HRESULT comes back as the int result instead of being thrown
        /// as an exception, so callers must check the value themselves.
        /// </summary>
        [PreserveSig()]
        int CreateInstance(System.Guid clsid, IntPtr punkOuterIUnknown, ref System.Guid riid, uint dwFlags, out IntPtr ppvObj);
        [PreserveSig()]
        int GetClassObjectOfClsid(ref System.Guid clsid, uint dwFlags, IntPtr lpReserved, ref System.Guid riid, out IntPtr ppvClassObject);
        [PreserveSig()]
        int GetTypeLibOfClsid(System.Guid clsid, [Out] out System.Runtime.InteropServices.ComTypes.ITypeLib pptLib);
    }

    [ComImport, Guid("44569501-2ad0-4966-9bac-12b799a1ced6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsAggregatableProjectFactoryCorrected
    {
        /// <summary>
        /// The file name is passed as a UTF-16 pointer. The BStr out value is allocated by the
        /// callee and converted to a managed string by the marshaler.
        /// </summary>
        [PreserveSig()]
        int GetAggregateProjectType([MarshalAs(UnmanagedType.LPWStr)] string fileName, [MarshalAs(UnmanagedType.BStr)] out string projectTypeGuid);
        [PreserveSig()]
        int PreCreateForOuter(IntPtr outerProjectIUnknown, out IntPtr projectIUnknown);
    }

    [ComImport, Guid("ffb2e715-7312-4b93-83d7-d37bcc561c90"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsAggregatableProjectCorrected
    {
        [PreserveSig()]
        int SetInnerProject(IntPtr punkInnerIUnknown);
        [PreserveSig()]
        int InitializeForOuter([MarshalAs(UnmanagedType.LPWStr)] string pszFilename,[MarshalAs(UnmanagedType.LPWStr)] string pszLocation,[MarshalAs(UnmanagedType.LPWStr)] string pszName, uint grfCreateFlags, ref Guid iidProject, out IntPtr ppvProject, out int pfCanceled);
        [PreserveSig()]
        int OnAggregationComplete();
        [PreserveSig()]
        int GetAggregateProjectTypeGuids([MarshalAs(UnmanagedType.BStr)] out string pbstrProjTypeGuids);
        [PreserveSig()]
        int SetAggregateProjectTypeGuids([MarshalAs(UnmanagedType.LPWStr)] string lpstrProjTypeGuids);
    }
    #endregion
}
namespace IBM.Data.Tools.Debugger
{
    #region Exported types
	/// <summary>
	/// Ten integer constants running from Main at 1 to Empty at 10. They are plain consts, so a
	/// value like 6 can be passed wherever an int level is expected.
	/// </summary>
	[ComVisible(false)]
         public struct Levels
        {
            public const int Empty = 10;
            public const int Diagnostics = 9;
            public const int Polling = 8;
            public const int User = 7;
            public const int Utility = 6;
            public const int MoreVerbose = 5;
            public const int Verbose = 4;
            public const int Private = 3;
            public const int Public = 2;
            public const int Main = 1;
        }

    #endregion 

    namespace Unified
    {
        #region Exported types
        /// <summary>
        /// NO and OK both equal 0, so they compare equal, and ToString on a zero value may print
        /// either name. Every failure code is negative.
        /// </summary>
        [ComVisible(false)]
        public enum ErrorCode
        {
            YES = 1,

            NO = 0,

            OK = 0,

            NA = -1,

            USER_PRIVILEGE = -10,

            MGR_COMMUNICATION = -20,

            JAVA_NO_FREE_PORT = -30,

            RTN_NOT_FOUND = -100,

            RTN_NOT_SUPPORTED = -101,

            CON_NOT_FOUND = -120,

            CON_TIMEOUT = -121,

            CLI_NOT_FOUND = -140,

            CLIENT_ALREADY_EXISTS = -142,

            REG_UNABLE_QUERY = -200,

            REG_INVALID_CONTENT = -201,

            HANDLE_INVALID = -301,

            INIT_DEBUGBUFF_REG_EMPTY = -302,

            INIT_DEBUGBUFF_DSNX9I4R = -303,

            GET_DEBUGINFO = -305,

            PROC_DEBUGINFO = -310,

            XML_INVALID = -400,

            OTHER = -500
        }
        
        [ComVisible(false)]
        public enum HandlerType
        {
            NA = -1,
            Continue = 0,
            Exit = 1,
            Undo = 2
        }
        
        [ComVisible(false)]
        public enum Language
        {
            SQL = 0,
            Java,
            CLR
        }
        
      
        /// <summary>
        /// The port properties are ushort, which limits them to 0–65535.
        /// </summary>
        [Guid("4adcd6e0-c42d-4272-9659-bc379d6f5e03")]
        [ComVisible(false)]
        public interface IPersistSessionManagerConfiguration
        {
            string ConnectionName { get; set; }
            ushort Port { get; set; }
            string DebugDaemonHost { get; set; }
            ushort DebugDaemonPort { get; set; }
        }

        /// <summary>
        /// Only the two named values are defined. Any other integer cast to this type is not one of
        /// its members.
        /// </summary>
        [ComVisible(false)]
        public enum FlowControl
        {
            /// <summary>
            /// Continue processing whatever the debugger is doing
            /// </summary>
            Continue = 0,
            ///<summary>
            ///Terminates the debuggee.
            ///</summary>
            Terminate = 999
        }
        #endregion
    }
    namespace Unified.Client
    {
         [ComVisible(false)]
         public interface IDaemonManager
         {
             void start();
             void stop();
             bool canStart();
         }

        [ComVisible(false)]
        public interface ILookupDaemonHost
        {
            void LookupDaemonHost(out string host, out ushort port);
            void PingSessionManager(string host, ushort port, out string reply);
            void TaskSet();
        }   
    }
}

namespace IBM.Data.Tools.db2psmd
{
        /// <summary>
        /// OK is 0 and FAILED through DUPLICATE run from -1 to -5. TIMEOUT is 6, so a test for a
        /// negative value does not catch it. LUWResultCodes repeats exactly these values.
        /// </summary>
        [ComVisible(false)]
        public enum ResultCodes
        {
            OK = 0,
            FAILED = -1,
            INVALID = -2,
            NOTFOUND = -3,
            NOMEMORY = -4,
            DUPLICATE = -5,
            TIMEOUT = 6
        }

         [ComVisible(false)]
        public enum LUWResultCodes
        {
            OK = 0,
            FAILED = -1,
            INVALID = -2,
            NOTFOUND = -3,
            NOMEMORY = -4,
            DUPLICATE = -5,
            TIMEOUT = 6
        }

         [ComVisible(false)]
        public enum ZOSResultCodes
        {
            /// <summary>
            /// Uses -1 and -3 with no member for -2, so its values match ResultCodes only for OK
            /// and -1.
            /// </summary>
            OK = 0,
            ERROR = -1,
            TIME_OUT = -3

        }

         /// <summary>
         /// This has the same members as Unified.Client.IDaemonManager, but the two are distinct
         /// types. An object can be used as both only if it implements both interfaces.
         /// </summary>
         [ComVisible(false)]
        public interface IDaemonManager
        {
            void start();
            void stop();
            bool canStart();
        }
}
