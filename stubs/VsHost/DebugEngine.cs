// Stands in for the routine debugger's debug engine, which Visual Studio loads for the package's launchers. It reads
// the launch buffer as UnifiedDebugLaunch and DB2DebugLaunch write it (cbSize 100, the engine's GUID at 16, two BSTRs
// from 32 on: the unified launcher puts the settings' XML first and the routine second, the DB2 v8 one the other way
// round), creates the matching router with a controller that writes each callback to the Debug pane, and moves the
// debugger to Run; at the end of the session (the router's atSessionEnd) back to Design.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Extension.Common;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VsHost
{
    static class DebugEngine
    {
        public const int BufferSize = 100;

        public static int Launch(IntPtr buffer)
        {
            Guid engine = Marshal.PtrToStructure<Guid>(buffer + 16);
            string first = Marshal.PtrToStringBSTR(Marshal.ReadIntPtr(buffer, 32));
            string second = Marshal.PtrToStringBSTR(Marshal.ReadIntPtr(buffer, 32 + IntPtr.Size));
            bool unified = first.TrimStart().StartsWith("<");
            string xml = unified ? first : second;
            Host.Say("engine", (unified ? "unified" : "DB2 v8") + " session for " + (unified ? second : first) + ", engine " + engine.ToString("B"));
            SynchronizationContext ui = SynchronizationContext.Current;
            try
            {
                if (unified)
                    new IBM.Data.Tools.Debugger.Unified.Client.RouterFactory().CreateCommandComposer(new DebuggingSettings(xml),
                        (IBM.Data.Tools.Debugger.Unified.Client.IController)new Controller(typeof(IBM.Data.Tools.Debugger.Unified.Client.IController), ui).GetTransparentProxy());
                else // the router opens the session, then sets the start event the launch's runner thread waits on
                    new IBM.Data.Tools.db2psmd.RouterFactory(Path.Combine(ExtensionUtil.ToolsLocation, "Debugger", "YourCommands.xml")).CreateRouter(xml,
                        (IBM.Data.Tools.db2psmd.IController)new Controller(typeof(IBM.Data.Tools.db2psmd.IController), ui).GetTransparentProxy(), 0);
            }
            catch (Exception e)
            {
                Host.Say("engine", "no router: " + e.Message);
                return Marshal.GetHRForException(e);
            }
            Host.Debugger.SetMode(DBGMODE.DBGMODE_Run);
            return VSConstants.S_OK;
        }

        // The engine's side of a session: each callback goes to the Debug pane; the session's end ends debugging.
        sealed class Controller : RealProxy
        {
            readonly SynchronizationContext ui;

            public Controller(Type face, SynchronizationContext ui) : base(face) { this.ui = ui; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Host.OutputWindow.Panes[VSConstants.OutputWindowPaneGuid.DebugPane_guid].OutputStringThreadSafe(
                    "engine: " + call.MethodName + "(" + string.Join(", ", call.Args) + ")" + Environment.NewLine);
                if (call.MethodName == "atSessionEnd")
                    ui.Post(_ => { if (Host.Debugger.Mode != DBGMODE.DBGMODE_Design) Host.Debugger.SetMode(DBGMODE.DBGMODE_Design); }, null);
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
