using System;
using System.Threading;
using System.Windows.Forms;
using IBM.Data.Tools.Debugger;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using VsHost;

namespace Debugger.Tests
{
    /// <summary>The database stand-in (stubs/db2server/start.sh): the sample schema's user, and the server's own view of the
    /// debugger engine's state.</summary>
    static class Server
    {
        public const string ConnectionString = "Server=127.0.0.1:50000;Database=SAMPLE;UID=db2admin";
        public const string EngineConnectionString = "Server=127.0.0.1:50000;Database=SAMPLE;UID=postgres";
    }

    /// <summary>The package as Visual Studio loads it: created and sited by the host's services, once per test run.</summary>
    static class SitedPackage
    {
        static IVsPackage s_package;

        public static DebuggerPackage Load()
        {
            if (s_package == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                Host.Start();
                Host.Shell.Install(typeof(DebuggerPackage));
                DebuggerPackage.s_Instance = null; // an unsited package a test made before gives way to the sited one
                Guid guid = typeof(DebuggerPackage).GUID;
                ErrorHandler.ThrowOnFailure(Host.Shell.LoadPackage(ref guid, out s_package));
                DebuggerPackage.s_Instance = (DebuggerPackage)s_package; // the package the host sited, not one a test made bare
            }
            return DebuggerPackage.s_Instance;
        }

        /// <summary>Lets the window messages and posted work of the UI thread run for a while.</summary>
        public static void Pump(int milliseconds = 200)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (DateTime.Now < end);
        }
    }
}
