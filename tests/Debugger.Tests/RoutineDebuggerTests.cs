using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using IBM.Data.Tools.db2psmd;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vdbg;
using IBM.Data.Tools.Debugger;
using Xunit;

namespace Debugger.Tests
{
    public class RoutineDebuggerTests
    {
        class Output : IDebugOutput
        {
            public readonly List<string> Lines = new List<string>();
            public void outputDebugString(string message) { lock (Lines) Lines.Add(message); }
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static bool PortTaken(int port)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, port);
            try { l.Start(); l.Stop(); return false; }
            catch (SocketException) { return true; }
        }

        // A client install folder holding the daemon program and, when asked, the launcher stand-in.
        static IDaemonManager ZosDaemonManager(bool withLauncher, int port)
        {
            string launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZOS8Launcher.exe");
            string platform = Path.Combine(Path.GetTempPath(), "zos8-" + Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(Path.Combine(platform, "bin", "daemon", "launcher", "bin"));
            File.Copy(launcher, Path.Combine(platform, "bin", "ZOS8Daemon.exe"));
            if (withLauncher)
                File.Copy(launcher, Path.Combine(platform, "bin", "daemon", "launcher", "bin", "ZOS8Launcher.exe"));
            Environment.SetEnvironmentVariable("DB2PATH", platform);

            DebuggingSettings settings = new DebuggingSettings();
            settings.setConnectionXml("<Connection platform=\"ZOS\" version=\"ZOS81\"/>");
            settings.setDebuggerDaemonHost("127.0.0.1");
            settings.setDebuggerDaemonPort((ushort)port);
            return DaemonManagerFactory.CreateDaemonManager(settings);
        }

        [Fact]
        public void ZosDaemonManagerStartsItsDaemonReportsItAndStopsIt()
        {
            int port = FreePort();
            IDaemonManager manager = ZosDaemonManager(true, port);
            Output output = new Output();
            DebugOutput.AddDebugOutput(output);
            try
            {
                Assert.True(manager.canStart());
                manager.start();
                Assert.True(PortTaken(port));
                manager.stop();
                Assert.False(PortTaken(port));
            }
            finally
            {
                DebugOutput.RemoveDebugOutput(output);
            }
            Assert.StartsWith("StartedDaemon", output.Lines[0]);
            Assert.StartsWith("StoppedDaemon", output.Lines[1]);
        }

        [Fact]
        public void ZosDaemonManagerCannotStartWithoutTheLauncher()
        {
            Assert.False(ZosDaemonManager(false, FreePort()).canStart());
        }
    
        [Fact]
        public void FactoriesBuildRoutinesAndMonikersFromPartsAndFromStrings()
        {
            IRoutine routine = new RoutineFactory().CreateRoutine("7", "SQL1", "ADDONE", "APP", RoutineType.UDF);
            Assert.Equal(new[] { "7", "SQL1", "ADDONE", "APP" }, new[] { routine.RID, routine.Specific, routine.Name, routine.Schema });
            Assert.Equal(RoutineType.UDF, routine.RoutineType);

            MonikerFactory monikers = new MonikerFactory();
            IMoniker2 moniker = monikers.CreateMoniker(RoutineType.Trigger, "T1", "APP", "SQL2", "APP", "V1", "Host=/tmp;Database=d", "IBM.Data.DB2");
            IMoniker2 parsed = monikers.CreateMonikerFromString(moniker.ToString());
            Assert.Equal(RoutineType.Trigger, parsed.RoutineType);
            Assert.Equal(new[] { "T1", "APP", "SQL2", "V1", "Host=/tmp;Database=d", "IBM.Data.DB2" },
                         new[] { parsed.Name, parsed.Schema, parsed.SpecificName, parsed.Version, parsed.ConnectionString, parsed.ProviderName });

            VariableMonikerFactory variables = new VariableMonikerFactory();
            IVariableMoniker2 variable = variables.CreateMoniker(RoutineType.Trigger, "T1", "APP", "SQL2", "APP", "V1", "Host=/tmp;Database=d", "IBM.Data.DB2", "total");
            IVariableMoniker2 parsedVariable = variables.CreateMonikerFromString(variable.ToString());
            Assert.Equal("total", parsedVariable.VariableName);
            Assert.Equal(moniker.ToString(), parsedVariable.Moniker);

            System.Runtime.InteropServices.COMException e =
                Assert.Throws<System.Runtime.InteropServices.COMException>(() => monikers.CreateMonikerFromString("not a moniker"));
            Assert.Equal(unchecked((int)0x80040201), e.ErrorCode);
        }
    }
}
