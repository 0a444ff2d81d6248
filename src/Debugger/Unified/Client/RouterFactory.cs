/*
 * Builds the command composer that debugger commands are routed through: it rejects a null
 * settings or controller argument, creates a RouterThread from both, takes that thread's
 * CmdComposer and then starts the thread. Entry, the settings text, exit and any failure are
 * recorded through one shared MethodTrace, with FileMarks values tagging the points.
 */
using System;
using EnvDTE;
using IBM.Data.Tools.db2vutlx;
using IBM.Data.Tools.Extension.Common;
using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.Debugger.Unified.Client
{   
   /// <summary>  
   /// The factory for creating routing for the IBM Client Interface for .NET.
   /// </summary>
   [System.Runtime.InteropServices.ComVisible(false)]
   public class RouterFactory
   {
      const db2vutlx.MethodTrace.Area traceDebugger = db2vutlx.MethodTrace.Area.i ;
      const string fileName = "RouterFactoryUD.cs";

      /// <summary>
      /// Static, so every RouterFactory instance records into the same trace object.
      /// </summary>
      static MethodTrace CreateRouterTrace = new MethodTrace();
      
      [System.Runtime.InteropServices.ComVisible(false)] 
		private struct FileMarks 
		{
			public const int CreateRouterEnter = 1;
			public const int CreateRouterExit = 2;
			public const int CreateRouterBuild = 3;
		}

      /// <summary>
      /// Initializes a new instance of the <see cref="RouterFactory"/>
      /// </summary>
      public RouterFactory()
      {
         string toolsDir = ExtensionUtil.ToolsLocation;
      }
      
      /// <summary>
      /// Creates a <see cref="CommandComposer"/>.
      /// </summary>
      /// <param name="debuggingSettings">The debugger configuration.</param>
      /// <param name="processor">The command processor.</param>
      /// <returns>The <see cref="CommandComposer"/>.</returns>
      public CommandComposer CreateCommandComposer(DebuggingSettings debuggingSettings, IController processor) 
      {
         CommandComposer cmdComposer;

         CreateRouterTrace.Record("", traceDebugger, 4, "", FileMarks.CreateRouterEnter);

         // Both null checks throw the same message, so the message alone does not show which
         // argument was null.
         if (debuggingSettings == null)
         {
            throw new ArgumentException(Resources.GetException(ResStrings.RF_00001));
         }
         else
         {
            if (processor == null)
            {
               throw new ArgumentException(Resources.GetException(ResStrings.RF_00001));
            }
            else 
            {
               CreateRouterTrace.Record(0, debuggingSettings.ToString());
               
               cmdComposer = null;;
               try
               {
		  RouterThread routingThread = new RouterThread(processor, debuggingSettings);
		  // The composer is read before start(), so it comes from the thread as constructed; if
		  // start() throws, nothing is returned.
		  cmdComposer = routingThread.CmdComposer;
		  routingThread.start();
		  
		  // Records 1 when the thread supplied a composer and 0 when CmdComposer was null.
		  CreateRouterTrace.Record(FileMarks.CreateRouterExit, (cmdComposer != null ? 1 : 0));
               }
               catch (Exception e)
               {
                  CreateRouterTrace.Record(0, e.ToString(), 0);
                  // The bare throw rethrows the caught exception with its original stack trace.
                  throw;
               }
            }
         }
         return cmdComposer;
      }
    }   
}   
