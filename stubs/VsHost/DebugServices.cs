// Stands in for Visual Studio's debugger services: SVsShellDebugger (IVsDebugger), SVsDebuggableProtocol, and the
// automation model's DTE with DTE.Debugger (members the package calls only). A target the debugger creates a
// process for (DLO_CreateProcess) is started as a process: Run mode until it exits, then Design mode. The package's
// launchers' own launch buffer goes to the routine debugger's engine (DebugEngine.cs); other targets go to Engine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VsHost
{
    sealed class VsDebugger
    {
        readonly Dictionary<uint, IVsDebuggerEvents> sinks = new Dictionary<uint, IVsDebuggerEvents>();
        uint nextCookie = 1;
        public DBGMODE Mode = DBGMODE.DBGMODE_Design;
        public readonly List<VsDebugTargetInfo> Launched = new List<VsDebugTargetInfo>();
        public Func<VsDebugTargetInfo[], int> Engine;

        public int GetMode(DBGMODE[] mode)
        {
            mode[0] = Mode;
            return 0;
        }

        public int AdviseDebuggerEvents(IVsDebuggerEvents sink, out uint cookie)
        {
            sinks[cookie = nextCookie++] = sink;
            return 0;
        }

        public int UnadviseDebuggerEvents(uint cookie) { return sinks.Remove(cookie) ? 0 : VSConstants.E_INVALIDARG; }

        public int LaunchDebugTargets(uint count, IntPtr targets)
        {
            if (Marshal.ReadInt32(targets) == DebugEngine.BufferSize) return DebugEngine.Launch(targets);
            var infos = new VsDebugTargetInfo[count];
            for (int i = 0; i < count; i++) infos[i] = Read<VsDebugTargetInfo>(targets + i * Marshal.SizeOf<VsDebugTargetInfo>());
            return Launch(infos);
        }

        // IVsDebugger2: targets with a list of engines.
        public int LaunchDebugTargets2(uint count, IntPtr targets)
        {
            var infos = new VsDebugTargetInfo[count];
            for (int i = 0; i < count; i++)
            {
                var t = Read<VsDebugTargetInfo2>(targets + i * Marshal.SizeOf<VsDebugTargetInfo2>());
                // The engine list and the process id are only printed. The converted target keeps
                // guidLaunchDebugEngine alone, whereas Visual Studio launches with the engines
                // listed.
                var engines = Enumerable.Range(0, (int)t.dwDebugEngineCount).Select(e => Marshal.PtrToStructure<Guid>(t.pDebugEngines + 16 * e).ToString("B"));
                Host.Say("debugger", "engines " + string.Join(", ", engines) + ", process id " + t.dwProcessId);
                infos[i] = new VsDebugTargetInfo { dlo = (DEBUG_LAUNCH_OPERATION)t.dlo, grfLaunch = t.LaunchFlags, bstrExe = t.bstrExe, bstrArg = t.bstrArg,
                    bstrCurDir = t.bstrCurDir, bstrOptions = t.bstrOptions, clsidCustom = t.guidLaunchDebugEngine };
            }
            return Launch(infos);
        }

        public int Launch(VsDebugTargetInfo[] infos)
        {
            foreach (VsDebugTargetInfo info in infos)
                Host.Say("debugger", "launch " + info.dlo + " exe='" + info.bstrExe + "' args='" + info.bstrArg + "' dir='" + info.bstrCurDir
                    + "' engine=" + info.clsidCustom.ToString("B") + " options='" + info.bstrOptions + "'");
            Launched.AddRange(infos);
            if (infos.All(i => i.dlo == DEBUG_LAUNCH_OPERATION.DLO_CreateProcess)) return Run(infos);
            if (Engine == null)
            {
                Host.Say("debugger", "no debug engine in the host");
                return VSConstants.E_NOTIMPL;
            }
            return Engine(infos);
        }

        // The programs run as processes; the debugger is in Run mode until the last one exits.
        int Run(VsDebugTargetInfo[] infos)
        {
            var ui = SynchronizationContext.Current;
            int running = infos.Length;
            foreach (VsDebugTargetInfo info in infos)
            {
                Process process;
                try
                {
                    // The process is started with Process.Start and no debugger attaches to it.
                    // Visual Studio instead launches DLO_CreateProcess targets under its debugger,
                    // so breakpoints and stepping never take effect here, and only the mode
                    // follows the process.
                    process = Process.Start(new ProcessStartInfo(info.bstrExe, info.bstrArg ?? "") { UseShellExecute = false, WorkingDirectory = info.bstrCurDir ?? "" });
                }
                catch (Exception e)
                {
                    Host.Say("debugger", "cannot start '" + info.bstrExe + "': " + e.Message);
                    return Marshal.GetHRForException(e);
                }
                process.EnableRaisingEvents = true;
                process.Exited += (s, e) => ui.Post(_ =>
                {
                    Host.Say("debugger", "process " + process.Id + " exited with code " + process.ExitCode);
                    if (--running == 0) SetMode(DBGMODE.DBGMODE_Design);
                }, null);
                Host.Say("debugger", "process " + process.Id + " started");
            }
            SetMode(DBGMODE.DBGMODE_Run);
            return 0;
        }

        // Field by field: Mono's PtrToStructure cannot turn the BSTR fields back into strings.
        static T Read<T>(IntPtr p) where T : struct
        {
            object info = new T();
            foreach (FieldInfo f in typeof(T).GetFields())
            {
                IntPtr at = p + (int)Marshal.OffsetOf<T>(f.Name);
                IntPtr bstr = f.FieldType == typeof(string) ? Marshal.ReadIntPtr(at) : IntPtr.Zero;
                if (f.FieldType == typeof(string)) f.SetValue(info, bstr == IntPtr.Zero ? null : Marshal.PtrToStringBSTR(bstr));
                else if (f.FieldType == typeof(Guid)) f.SetValue(info, Marshal.PtrToStructure<Guid>(at));
                else if (f.FieldType == typeof(IntPtr)) f.SetValue(info, Marshal.ReadIntPtr(at));
                else if (f.FieldType == typeof(bool)) f.SetValue(info, Marshal.ReadInt32(at) != 0);
                else if (f.FieldType == typeof(object)) continue;
                else if (f.FieldType == typeof(int)) f.SetValue(info, Marshal.ReadInt32(at));
                else f.SetValue(info, f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, Marshal.ReadInt32(at)) : (object)(uint)Marshal.ReadInt32(at));
            }
            return (T)info;
        }

        // Called by the host (and its engine) when the debugger changes mode; the advised sinks hear of it.
        public void SetMode(DBGMODE mode)
        {
            Mode = mode;
            Host.Say("debugger", "mode " + mode);
            foreach (IVsDebuggerEvents sink in sinks.Values.ToList()) sink.OnModeChange(mode);
        }
    }

    sealed class DebuggableProtocol
    {
        readonly HashSet<string> protocols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public int IsProtocolDebuggable(string protocol) { return protocols.Contains(protocol) ? 0 : 1; }

        public int AddDebuggableProtocol(string protocol)
        {
            protocols.Add(protocol);
            Host.Say("debugger", "debuggable protocol added: " + protocol);
            return 0;
        }

        public int RemoveDebuggableProtocol(string protocol)
        {
            Host.Say("debugger", "debuggable protocol removed: " + protocol);
            return protocols.Remove(protocol) ? 0 : 1;
        }
    }

    // DTE: named commands and the debugger. Solution, Documents, Windows ... are left out until the package needs them.
    sealed class Dte
    {
        public readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);
        readonly object debugger = ComFace.Of(new DteDebugger(), typeof(EnvDTE.Debugger));

        public void ExecuteCommand(string name, string args)
        {
            Action<string> command;
            Host.Say("dte", "command " + name + " " + args);
            if (!Commands.TryGetValue(name, out command))
                throw new COMException("Command \"" + name + "\" is not available.", VSConstants.E_INVALIDARG);
            command(args);
        }

        public EnvDTE.Debugger get_Debugger() { return (EnvDTE.Debugger)debugger; }
    }

    sealed class DteDebugger
    {
        public readonly List<EnvDTE.Breakpoint> Breakpoints = new List<EnvDTE.Breakpoint>();

        public EnvDTE.dbgDebugMode get_CurrentMode()
        {
            switch (Host.Debugger.Mode & ~DBGMODE.DBGMODE_EncMask)
            {
                case DBGMODE.DBGMODE_Run: return EnvDTE.dbgDebugMode.dbgRunMode;
                case DBGMODE.DBGMODE_Break: return EnvDTE.dbgDebugMode.dbgBreakMode;
                default: return EnvDTE.dbgDebugMode.dbgDesignMode;
            }
        }

        /// <summary>
        /// This only sets Design mode and ignores waitForDesignMode. Unlike EnvDTE's Debugger.Stop,
        /// processes started by Run keep running, and Design mode is set again when the last of
        /// them exits.
        /// </summary>
        public void Stop(bool waitForDesignMode) { Host.Debugger.SetMode(DBGMODE.DBGMODE_Design); }

        /// <summary>
        /// As with Stop, only the mode changes and no process is terminated, unlike EnvDTE's
        /// TerminateAll.
        /// </summary>
        public void TerminateAll() { Host.Debugger.SetMode(DBGMODE.DBGMODE_Design); }

        public EnvDTE.Breakpoints get_Breakpoints() { return (EnvDTE.Breakpoints)ComFace.Of(new BreakpointList(Breakpoints), typeof(EnvDTE.Breakpoints)); }
    }

    /// <summary>
    /// Only enumeration and Count are here. Other EnvDTE.Breakpoints members, such as Add and Item,
    /// reach ComFace, which reports them and throws NotImplementedException.
    /// </summary>
    sealed class BreakpointList
    {
        readonly List<EnvDTE.Breakpoint> items;
        public BreakpointList(List<EnvDTE.Breakpoint> items) { this.items = items; }
        public System.Collections.IEnumerator GetEnumerator() { return items.ToList().GetEnumerator(); }
        public int get_Count() { return items.Count; }
    }
}
