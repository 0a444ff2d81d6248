// Stands in for Visual Studio itself: loads the package the way the IDE does (create + IVsPackage.SetSite with the
// services in this folder) and carries out the host actions given on the command line, in order, printing what
// the IDE would show (output panes, status bar, message boxes, windows).
//
//   mono VsHost.exe [--package <dll>] [--type <package class>] [--cmdline] action...
//   load                         create the package and site it (IVsShell.LoadPackage)
//   cmd <guid>:<id>              IOleCommandTarget.QueryStatus, then Exec when enabled (a menu click)
//   toolwindow                   the "debugger task status" command (CommandConstants.ShowDebuggerTaskStatusCommandSetString, 354)
//   automation <name> [method args...]   IVsPackage.GetAutomationObject, then optionally a method on it (a VSConnection
//                                or VSProc argument: a Server Explorer connection's name, see connections.txt)
//   answer <Yes|No|OK|Cancel...>  the button the user clicks in the next message box (default: the box's default)
//   open <projectfile>           open a project (its subtypes aggregated, flavour settings loaded) and select it
//   save                         save the projects (project file and user file)
//   f5                           Debug.Start on the startup project's active configuration; waits for design mode
//   propertypage                 the package's property page (CommandConstants.PropPageGuidString) for the active configuration
//   propertypage-apply [name=value | button ...]   set the page's controls, then Apply
//   viewer <kind> <name> <valuefile>   the custom viewer for a variable (kind: image, binary, text, xml, html, video)
//   screenshot <file.png>        capture the open forms
//   close                        shut down: close the solution, IVsPackage.QueryClose + Close
// Run under an X display (xvfb-run -a).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using IBM.Data.Tools.Provider.Common;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace VsHost
{
    static class Program
    {
        static readonly string[] Actions = { "load", "cmd", "toolwindow", "automation", "answer", "open", "save", "f5", "propertypage", "propertypage-apply", "viewer", "screenshot", "close" };
        static Type packageType;
        static IVsPackage package;

        [STAThread]
        static int Main(string[] args)
        {
            string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IBM.Data.Tools.Debugger.dll");
            string typeName = "IBM.Data.Tools.Debugger.DebuggerPackage";
            bool cmdline = false;
            var queue = new Queue<string>(args);
            while (queue.Count > 0 && queue.Peek().StartsWith("--"))
            {
                string option = queue.Dequeue();
                if (option == "--package") dll = Path.GetFullPath(queue.Dequeue());
                else if (option == "--type") typeName = queue.Dequeue();
                else if (option == "--cmdline") cmdline = true;
                else return Usage("unknown option " + option);
            }

            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Host.Start();
            Host.Shell.SetProperty((int)__VSSPROPID.VSSPROPID_IsInCommandLineMode, cmdline);
            packageType = Assembly.LoadFrom(dll).GetType(typeName, true);
            Host.Shell.Install(packageType);

            int failed = 0;
            while (queue.Count > 0)
            {
                string action = queue.Dequeue();
                var arguments = new List<string>();
                while (queue.Count > 0 && !Actions.Contains(queue.Peek())) arguments.Add(queue.Dequeue());
                Host.Say("host", "> " + action + " " + string.Join(" ", arguments));
                try
                {
                    Run(action, arguments);
                }
                catch (Exception e)
                {
                    failed++;
                    Host.Say("host", action + " failed: " + e);
                }
                Pump();
            }
            Environment.Exit(failed == 0 ? 0 : 1); // windows still open on their own threads end with the IDE
            return 0;
        }

        static int Usage(string why)
        {
            Console.Error.WriteLine(why + "\nusage: VsHost.exe [--package <dll>] [--type <class>] [--cmdline] load | cmd <guid>:<id> | toolwindow | automation <name> [method args...]"
                + " | answer <button> | open <projectfile> | save | f5 | propertypage | propertypage-apply [name=value|button ...] | viewer <kind> <name> <valuefile> | screenshot <file.png> | close ...");
            return 2;
        }

        static void Run(string action, List<string> args)
        {
            switch (action)
            {
                case "load":
                    Guid guid = packageType.GUID;
                    ErrorHandler.ThrowOnFailure(Host.Shell.LoadPackage(ref guid, out package));
                    Host.Say("host", "package loaded: " + package.GetType().FullName);
                    break;
                case "cmd":
                    string[] parts = args[0].Split(':');
                    Command(new Guid(parts[0]), parts[1].StartsWith("0x") ? Convert.ToUInt32(parts[1], 16) : uint.Parse(parts[1]));
                    break;
                case "toolwindow":
                    Command(new Guid(PackageConstant("ShowDebuggerTaskStatusCommandSetString")), 354);
                    break;
                case "answer":
                    Host.UIShell.Answers.Enqueue((DialogResult)Enum.Parse(typeof(DialogResult), args[0], true));
                    break;
                case "open":
                    Host.Solution.OpenProject(args[0]);
                    break;
                case "save":
                    ErrorHandler.ThrowOnFailure(Host.Solution.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0));
                    break;
                case "f5":
                    F5();
                    break;
                case "propertypage":
                    PropertyPageFrame.Open(new Guid(PackageConstant("PropPageGuidString")), StartupProject().Active);
                    break;
                case "propertypage-apply":
                    PropertyPageFrame.Apply(args);
                    break;
                case "viewer":
                    Viewer.Show(packageType.Assembly.GetType("IBM.Data.Tools.Debugger.Visualizers.DB2DebugCustomViewer", true), args[0], args[1], args[2]);
                    break;
                case "automation":
                    Automation(args);
                    break;
                case "screenshot":
                    Screenshot(args[0]);
                    break;
                case "close":
                    Close();
                    break;
                default:
                    throw new ArgumentException("unknown action " + action);
            }
        }

        static string PackageConstant(string name)
        {
            return (string)packageType.Assembly.GetType("IBM.Data.Tools.Debugger.CommandConstants", true)
                .GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }

        static HostProject StartupProject()
        {
            HostProject project = Host.Solution.StartupProject;
            if (project == null) throw new InvalidOperationException("no project is open");
            return project;
        }

        // Debug.Start: the active configuration's flavour is asked for its IVsDebuggableProjectCfg (else the base
        // configuration launches); the host then waits until the debugger is back in design mode.
        static void F5()
        {
            HostConfig cfg = StartupProject().Active;
            var debuggable = (IVsDebuggableProjectCfg)cfg.Face;
            if (cfg.Flavour != null && Type.GetType("Mono.Runtime") != null)
            {
                // Mono aborts building a COM wrapper for IVsDebuggableProjectCfg (get_UpdateSequenceNumber's struct
                // array: marshal-ilgen.c:2780), which get_CfgType hands out; the flavour is asked directly, as QueryInterface.
                debuggable = cfg.Flavour as IVsDebuggableProjectCfg ?? debuggable;
            }
            else if (cfg.Flavour != null)
            {
                Guid iid = typeof(IVsDebuggableProjectCfg).GUID;
                IntPtr p;
                int hr = cfg.Flavour.get_CfgType(ref iid, out p);
                Host.Say("f5", "flavour get_CfgType(IVsDebuggableProjectCfg) hr=0x" + hr.ToString("X8"));
                if (hr == 0 && p != IntPtr.Zero)
                {
                    debuggable = (IVsDebuggableProjectCfg)Marshal.GetObjectForIUnknown(p);
                    Marshal.Release(p);
                }
            }
            Host.Say("f5", cfg.Name + ": DebugLaunch on " + ComFace.TargetOf(debuggable).GetType().FullName);
            Host.Say("f5", "DebugLaunch hr=0x" + debuggable.DebugLaunch(0).ToString("X8"));
            for (int i = 0; i < 600 && Host.Debugger.Mode != DBGMODE.DBGMODE_Design; i++) Pump();
        }

        static void Command(Guid group, uint id)
        {
            var target = (IOleCommandTarget)package;
            var cmds = new[] { new OLECMD { cmdID = id } };
            IntPtr text = Marshal.AllocCoTaskMem(12 + 2 * 256);
            try
            {
                Marshal.WriteInt32(text, 0, (int)OLECMDTEXTF.OLECMDTEXTF_NAME);
                Marshal.WriteInt32(text, 4, 0);
                Marshal.WriteInt32(text, 8, 256);
                int hr = target.QueryStatus(ref group, 1, cmds, text);
                var flags = (OLECMDF)cmds[0].cmdf;
                Host.Say("command", group.ToString("B") + ":" + id + " QueryStatus hr=0x" + hr.ToString("X8") + " " + flags
                    + " text='" + Marshal.PtrToStringUni(text + 12, Marshal.ReadInt32(text, 4)).TrimEnd('\0') + "'");
                ErrorHandler.ThrowOnFailure(hr);
            }
            finally
            {
                Marshal.FreeCoTaskMem(text);
            }
            if ((cmds[0].cmdf & (uint)OLECMDF.OLECMDF_ENABLED) == 0)
            {
                Host.Say("command", "not enabled: not executed");
                return;
            }
            int rc = target.Exec(ref group, id, 0, IntPtr.Zero, IntPtr.Zero);
            Host.Say("command", "Exec hr=0x" + rc.ToString("X8"));
            ErrorHandler.ThrowOnFailure(rc);
        }

        // As DTE.GetObject(name) does, then a late-bound call like a macro's; the string arguments are converted
        // to the method's parameter types.
        static void Automation(List<string> args)
        {
            object automation;
            var extensibility = Host.Extensibility;
            extensibility.Depth++;
            try
            {
                ErrorHandler.ThrowOnFailure(package.GetAutomationObject(args[0], out automation));
                Host.Say("automation", args[0] + " -> " + automation.GetType().FullName);
                if (args.Count < 2) return;
                MethodInfo method = automation.GetType().GetMethods().First(m => m.Name == args[1] && m.GetParameters().Length == args.Count - 2);
                object[] values = method.GetParameters().Select((p, i) => ConvertArg(args[i + 2], p.ParameterType)).ToArray();
                object result = method.Invoke(automation, values);
                Host.Say("automation", args[1] + " returned " + (result ?? "null")
                    + string.Concat(method.GetParameters().Where(p => p.ParameterType.IsByRef).Select(p => ", " + p.Name + "=" + values[p.Position])));
            }
            finally
            {
                extensibility.Depth--;
            }
        }

        static object ConvertArg(string text, Type type)
        {
            if (type.IsByRef) type = type.GetElementType();
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(VSConnection) || type == typeof(VSProc)) // a Server Explorer connection, by its name
            {
                string invariantName, connectionString;
                if (!IBM.Data.Tools.Debugger.DebuggerPackage.ConnectionStringFromConnectionName(text, out invariantName, out connectionString))
                    throw new ArgumentException("no Server Explorer connection " + text);
                VSConnection connection = new VSProviderFactory().CreateConnection(connectionString, invariantName);
                return type == typeof(VSProc) ? (object)connection.ProceduresFolderProvider : connection;
            }
            return text == "null" && !type.IsValueType ? null : Convert.ChangeType(text, type);
        }

        static void Screenshot(string file)
        {
            Pump();
            Form[] forms = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray();
            if (forms.Length == 0) throw new InvalidOperationException("no window is open");
            Rectangle area = forms.Select(f => f.Bounds).Aggregate(Rectangle.Union);
            using (var bitmap = new Bitmap(area.Width, area.Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.CopyFromScreen(area.Location, Point.Empty, area.Size);
                bitmap.Save(file, ImageFormat.Png);
            }
            Host.Say("screenshot", file + " " + area.Width + "x" + area.Height + ": " + string.Join(", ", forms.Select(f => "'" + f.Text + "'")));
        }

        // As the IDE does on exit: shutdown starts, the solution closes, the package is asked and closed.
        static void Close()
        {
            Host.Shell.SetProperty((int)__VSSPROPID6.VSSPROPID_ShutdownStarted, true);
            Host.Solution.CloseSolutionElement(0, null, 0);
            int canClose;
            ErrorHandler.ThrowOnFailure(package.QueryClose(out canClose));
            if (canClose == 0)
            {
                Host.Say("host", "package refused to close");
                return;
            }
            ErrorHandler.ThrowOnFailure(package.Close());
            foreach (WindowFrame frame in Host.UIShell.Frames) frame.CloseFrame(0);
            Host.Say("host", "package closed");
        }

        static void Pump()
        {
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
