/*
 * Builds and starts a message router for a debugging session, exposed to COM through the
 * IRouterFactory interface. A constructor fixes the template file path, and CreateRouter passes it
 * with the processor and settings to a new RouterThread. The thread's command composer is
 * configured in one command batch, the thread is started, and the composer is returned as the
 * router. A single static MethodTrace, shared by all instances, records entry, settings, result
 * and any failure.
 */
using System ;
using System.Runtime.InteropServices ;
using IBM.Data.Tools.db2vutlx ;
using IBM.Data.Tools.Extension.Common ;
using System.IO;
namespace IBM.Data.Tools.db2psmd
{
    [ComVisible(true)]
    [Guid("294aeeeb-9255-4f2e-8ab2-270d32c455ee")]
    [ClassInterface(ClassInterfaceType.None)]
    [AutomationProxy(true)]
    [ProgId("IBM.db2vpsmd.RouterFactory")]
    public class RouterFactory : IRouterFactory
    {
        [ComVisible(false)]
        private struct FileMarks
        {
            public const int CreateRouterEnter = 1 ;
            public const int CreateRouterExit = 2 ;
            public const int CreateRouterBuild = 3 ;
        }
        public RouterFactory()
        {
            // The default template path joins the tools install location with the file name
            // returned by DBGR._(42).
            m_templateFile =
                Path.Combine ( ExtensionUtil.ToolsLocation,DBGR._(42) ) ;
        }
        public RouterFactory(string templateFile)
        {
            m_templateFile = templateFile;
        }

        private const MethodTrace.Area traceDebugger =
            MethodTrace.Area.Database ;
        private const String fileName =
            "RouterFactory.cs" ;
        private static MethodTrace CreateRouterTrace ;

        public IRouter CreateRouter(string DebuggingSettings, IController processor, int unused)
        {
            CreateRouterTrace.Record(
                DBGR._(39),
                MethodTrace.Area.Database,
                4,
                DBGR._(40),1);

            // A null settings string and a null processor raise the same ArgumentException, while
            // an empty settings string passes this check.
            if ( DebuggingSettings == null)
            {
                throw new ArgumentException ( DBGR._(38) ) ;
            }
            else if ( processor == null )
            {
                throw new ArgumentException ( DBGR._(38));
            }

            CreateRouterTrace.Record ( 0, DebuggingSettings ) ;

            IRouter router = null ;

            try
            {
                RouterThread rt = new RouterThread (
                    processor,
                    DebuggingSettings,
                    m_templateFile
                    );

                router = rt.CmdComposer;
                // The three settings are made inside one command batch and before rt.start(), so
                // they are already set when the thread begins running.
                router.startCommandBatch ();
                router.LogXML = false;
                router.MaxVarReportSize = 160;
                router.SessionTimeout = 60;
                router.endCommandBatch ();

                rt.start ();

                // Records 1 when a router was obtained and 0 when it is null.
                CreateRouterTrace.Record ( 2, router == null ? 0 : 1 ) ;
            }
            catch ( Exception ex )
            {
                // Failures from building, configuring or starting the thread are traced, then
                // rethrown with their original stack trace.
                CreateRouterTrace.Record( 0, ex.Message, 0 );
                CreateRouterTrace.Record(0, ex.StackTrace, 0);
                throw ;
            }

            return router ;
        }

        private String m_templateFile ;
        /// <summary>
        /// Creates the shared trace once, before any instance or CreateRouter call can use it.
        /// </summary>
        static RouterFactory()
        {
            CreateRouterTrace = new MethodTrace();
        }
    }
}
