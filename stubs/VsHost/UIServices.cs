// Stands in for Visual Studio's UI services: SVsUIShell (tool windows as real WinForms forms, error info, message
// boxes, dialog owner, wait cursor), SVsOutputWindow and its panes, SVsStatusbar, SVsShellMonitorSelection
// (members the package and the MPF Package class call only). What the package shows is printed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace VsHost
{
    sealed class UIShell
    {
        public readonly List<WindowFrame> Frames = new List<WindowFrame>();
        public string ErrorInfo;
        public readonly Queue<DialogResult> Answers = new Queue<DialogResult>(); // the user's next clicks (host action "answer")

        /// <summary>
        /// Only the pane, the caption and the persistence slot are used: the flags, tool id,
        /// auto-activate guid, default position and the given service provider are ignored (the
        /// pane is sited with Host.Services instead), whereas Visual Studio's CreateToolWindow acts
        /// on them.
        /// </summary>
        public int CreateToolWindow(uint flags, uint id, object pane, ref Guid clsidTool, ref Guid persistenceSlot, ref Guid autoActivate,
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp, string caption, int[] defaultPosition, out IVsWindowFrame frame)
        {
            // As VS does, the pane is sited first; its window is then hosted by the frame (see WindowFrame.Show).
            (pane as IVsWindowPane)?.SetSite(Host.Services);
            // VS creates the pane's window with the tool window, before it is ever shown.
            Control window = (pane as WindowPane)?.Window as Control;
            if (window != null) { IntPtr handle = window.Handle; }
            var f = new WindowFrame(pane, caption, persistenceSlot);
            Frames.Add(f);
            frame = (IVsWindowFrame)ComFace.Of(f, typeof(IVsWindowFrame), typeof(IVsWindowFrame2));
            Host.Say("uishell", "tool window created: '" + caption + "' " + persistenceSlot.ToString("B"));
            return 0;
        }

        public int SetErrorInfo(int hr, string description, uint reserved, string helpKeyword, string source)
        {
            ErrorInfo = description;
            Host.Say("uishell", "error info 0x" + hr.ToString("X8") + ": " + description);
            return 0;
        }

        // Answers with the user's next click if one is given, else with the box's default button, as Enter would.
        public int ShowMessageBox(uint role, ref Guid comp, string title, string text, string helpFile, uint helpContext,
            OLEMSGBUTTON buttons, OLEMSGDEFBUTTON defaultButton, OLEMSGICON icon, int sysAlert, out int result)
        {
            int[][] answers = { new[] { 1 }, new[] { 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 2 }, new[] { 6, 7 }, new[] { 4, 2 } };
            int[] choice = answers[(int)buttons];
            // No box is ever shown, unlike Visual Studio's modal message box. The answer is the
            // next queued click, else the entry of the button set's row at the default-button
            // index, clamped to that row's last entry.
            result = Answers.Count > 0 ? (int)Answers.Dequeue() : choice[Math.Min((int)defaultButton, choice.Length - 1)];
            Host.Say("messagebox", (title ?? "") + ": " + text + " -> " + (DialogResult)result);
            return 0;
        }

        public int GetDialogOwnerHwnd(out IntPtr hwnd)
        {
            hwnd = Host.MainWindow.Handle;
            return 0;
        }

        public int SetWaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
            Host.Say("uishell", "wait cursor");
            return 0;
        }
    }

    // A tool window's frame: shows the pane's WinForms control in a form of its own (the control itself, not
    // IVsWindowPane.CreatePaneWindow, whose reparenting goes through user32, which Mono lacks).
    sealed class WindowFrame
    {
        readonly object pane;
        readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        readonly Dictionary<uint, IVsWindowFrameNotify> sinks = new Dictionary<uint, IVsWindowFrameNotify>();
        uint nextCookie = 1;
        public Form Form;

        public WindowFrame(object pane, string caption, Guid persistenceSlot)
        {
            this.pane = pane;
            properties[(int)__VSFPROPID.VSFPROPID_DocView] = pane;
            properties[(int)__VSFPROPID.VSFPROPID_Caption] = caption;
            properties[(int)__VSFPROPID.VSFPROPID_GuidPersistenceSlot] = persistenceSlot;
        }

        public int GetProperty(int propid, out object value)
        {
            // Only ids stored by the constructor or by SetProperty are known; any other id gives
            // E_INVALIDARG, whereas Visual Studio's frame answers many more properties.
            return properties.TryGetValue(propid, out value) ? 0 : VSConstants.E_INVALIDARG;
        }

        public int SetProperty(int propid, object value)
        {
            properties[propid] = value;
            if (propid == (int)__VSFPROPID.VSFPROPID_Caption && Form != null) Form.Text = (string)value;
            return 0;
        }

        public int Advise(IVsWindowFrameNotify sink, out uint cookie)
        {
            sinks[cookie = nextCookie++] = sink;
            return 0;
        }

        public int Unadvise(uint cookie) { return sinks.Remove(cookie) ? 0 : VSConstants.E_INVALIDARG; }

        public int Show()
        {
            if (Form == null || Form.IsDisposed)
            {
                var control = (pane as WindowPane)?.Window as Control;
                if (control == null) return VSConstants.E_FAIL;
                Form = new Form { Text = (string)properties[(int)__VSFPROPID.VSFPROPID_Caption], Size = new Size(600, 400) };
                control.Dock = DockStyle.Fill;
                Form.Controls.Add(control);
                Form.FormClosing += (s, e) => { e.Cancel = true; Hide(); };
                Host.Say("window", "opened '" + Form.Text + "' showing " + control.GetType().FullName);
            }
            Form.Show();
            Form.Activate();
            Notify(__FRAMESHOW.FRAMESHOW_WinShown);
            return 0;
        }

        public int Hide()
        {
            if (Form == null) return 0;
            Form.Hide();
            Host.Say("window", "hidden '" + Form.Text + "'");
            Notify(__FRAMESHOW.FRAMESHOW_WinHidden);
            return 0;
        }

        public int IsVisible() { return Form != null && Form.Visible ? 0 : 1; }

        public int CloseFrame(uint saveOptions)
        {
            Notify(__FRAMESHOW.FRAMESHOW_WinClosed);
            if (Form != null)
            {
                Host.Say("window", "closed '" + Form.Text + "'");
                Form.Controls.Clear();
                Form.Dispose();
                Form = null;
            }
            return 0;
        }

        void Notify(__FRAMESHOW how)
        {
            foreach (IVsWindowFrameNotify sink in sinks.Values.ToList()) sink.OnShow((int)how);
        }
    }

    sealed class OutputWindow
    {
        public readonly Dictionary<Guid, OutputPane> Panes = new Dictionary<Guid, OutputPane>();

        // The panes Visual Studio always has.
        public OutputWindow()
        {
            CreatePane(VSConstants.OutputWindowPaneGuid.GeneralPane_guid, "General", 1, 0);
            CreatePane(VSConstants.OutputWindowPaneGuid.DebugPane_guid, "Debug", 1, 0);
            CreatePane(VSConstants.OutputWindowPaneGuid.BuildOutputPane_guid, "Build", 1, 0);
        }

        public int GetPane(ref Guid guid, out IVsOutputWindowPane pane)
        {
            OutputPane p;
            pane = Panes.TryGetValue(guid, out p) ? (IVsOutputWindowPane)ComFace.Of(p, typeof(IVsOutputWindowPane)) : null;
            if (pane == null) Host.Say("output", "no pane " + guid.ToString("B"));
            return pane != null ? 0 : VSConstants.E_FAIL;
        }

        public int CreatePane(Guid guid, string name, int initVisible, int clearWithSolution)
        {
            if (!Panes.ContainsKey(guid)) Panes[guid] = new OutputPane { Name = name };
            return 0;
        }
    }

    sealed class OutputPane
    {
        public string Name;
        public readonly StringBuilder Text = new StringBuilder();

        public int OutputString(string text)
        {
            lock (Text) Text.Append(text);
            Host.Say("output:" + Name, (text ?? "").TrimEnd('\r', '\n'));
            return 0;
        }

        public int OutputStringThreadSafe(string text) { return OutputString(text); }

        public int GetName(out string name) { name = Name; return 0; }
    }

    sealed class Statusbar
    {
        public string Text = "";
        public bool Animating;

        public int SetText(string text)
        {
            Text = text ?? "";
            Host.Say("status", Text);
            return 0;
        }

        public int GetText(out string text) { text = Text; return 0; }

        public int Animation(int on, ref object icon)
        {
            Animating = on != 0;
            Host.Say("status", "animation " + (Animating ? "on" : "off") + " (" + icon + ")");
            return 0;
        }
    }

    sealed class MonitorSelection
    {
        // What is selected in Solution Explorer; null hierarchy = nothing (the later "open a project" action sets it).
        public IVsHierarchy Hierarchy;
        public uint ItemId = VSConstants.VSITEMID_NIL;

        public int GetCurrentSelection(out IntPtr hierarchy, out uint itemid, out IVsMultiItemSelect multi, out IntPtr container)
        {
            hierarchy = Hierarchy == null ? IntPtr.Zero : System.Runtime.InteropServices.Marshal.GetIUnknownForObject(Hierarchy);
            itemid = Hierarchy == null ? VSConstants.VSITEMID_NIL : ItemId;
            multi = null;
            container = IntPtr.Zero;
            return 0;
        }
    }
}
