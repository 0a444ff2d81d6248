// Stands in for Visual Studio's project property pages frame: creates a property page (a COM class registered by
// the package), gives it a site (IPropertyPageSite, which VS's managed frame also serves as System.IServiceProvider
// with the help service), the active configuration as its object, and activates it in a real window; Apply on
// request. Under Mono, user32's SetParent (which the page calls on Activate) is routed to this host through
// libvshostuser32.so (user32.c, mapped in Microsoft.VisualStudio.Shell.Framework.dll.config): the page's control is
// put into the frame's window.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;

namespace VsHost
{
    static class PropertyPageFrame
    {
        static IPropertyPage page;
        static Form window;

        public static void Open(Guid clsid, HostConfig cfg)
        {
            InstallSetParent();
            page = Host.CreateClass(clsid) as IPropertyPage;
            if (page == null) throw new InvalidOperationException("no property page registered as " + clsid.ToString("B"));
            page.SetPageSite((IPropertyPageSite)ComFace.Of(new PageSite(), typeof(IPropertyPageSite), typeof(System.IServiceProvider)));
            page.SetObjects(1, new[] { cfg.Face });
            var info = new PROPPAGEINFO[1];
            page.GetPageInfo(info);
            window = new Form { Text = Host.Solution.StartupProject.Name + " Properties: " + info[0].pszTitle, ClientSize = new Size(Math.Max(info[0].SIZE.cx, 100), Math.Max(info[0].SIZE.cy, 100)) };
            window.Show();
            page.Activate(window.Handle, new[] { new RECT { right = info[0].SIZE.cx, bottom = info[0].SIZE.cy } }, 0);
            page.Show(1); // SW_SHOWNORMAL
            Host.Say("propertypage", "'" + window.Text + "' for " + cfg.Name);
            Print();
        }

        // Sets controls by name (name=value; a button name alone is clicked), then Apply as the frame's OK does.
        public static void Apply(List<string> settings)
        {
            if (page == null) throw new InvalidOperationException("no property page is open");
            foreach (string setting in settings)
            {
                string[] nv = setting.Split(new[] { '=' }, 2);
                Control c = Controls(window).FirstOrDefault(x => x.Name == nv[0]);
                if (c == null) throw new ArgumentException("no control " + nv[0]);
                if (nv.Length == 1) ((Button)c).PerformClick();
                else if (c is CheckBox) ((CheckBox)c).Checked = bool.Parse(nv[1]);
                else c.Text = nv[1];
                Host.Say("propertypage", setting);
            }
            Host.Say("propertypage", "IsPageDirty " + (page.IsPageDirty() == 0 ? "yes" : "no"));
            Host.Say("propertypage", "Apply hr=0x" + page.Apply().ToString("X8"));
            Print();
        }

        static void Print()
        {
            foreach (Control c in Controls(window).Where(c => c != window))
                Host.Say("propertypage", "  " + c.Name + " (" + c.GetType().Name + (c.Enabled ? "" : ", disabled") + "): '" + c.Text + "'"
                    + (c is CheckBox ? " checked=" + ((CheckBox)c).Checked : "")
                    + (c is ComboBox ? " items=[" + string.Join(", ", ((ComboBox)c).Items.Cast<object>()) + "]" : ""));
        }

        static IEnumerable<Control> Controls(Control c)
        {
            return new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(Controls));
        }

        sealed class PageSite
        {
            readonly object help = ComFace.Of(new HelpService(), typeof(IHelpService));

            public void OnStatusChange(uint flags) { Host.Say("propertypage", "status " + (PROPPAGESTATUS)flags); }
            public void GetLocaleID(out uint lcid) { lcid = 1033; }
            public object GetService(Type type) { return type == typeof(IHelpService) ? help : null; }
        }

        sealed class HelpService
        {
            public void AddContextAttribute(string name, string value, HelpKeywordType type) { Host.Say("help", "context " + name + "=" + value + " (" + type + ")"); }
        }

        // user32's SetParent under Mono: the child's control goes into the new parent's control.
        delegate IntPtr SetParentHandler(IntPtr child, IntPtr parent);
        static SetParentHandler setParent;

        [DllImport("libvshostuser32.so")]
        static extern void vshost_set_parent_handler(SetParentHandler handler);

        static void InstallSetParent()
        {
            if (setParent != null || Environment.OSVersion.Platform == PlatformID.Win32NT) return;
            setParent = (child, parent) =>
            {
                Control c = Control.FromHandle(child), p = Control.FromHandle(parent);
                if (c == null || p == null) return IntPtr.Zero;
                IntPtr old = c.Parent == null ? IntPtr.Zero : c.Parent.Handle;
                p.Controls.Add(c);
                return old;
            };
            vshost_set_parent_handler(setParent);
        }
    }
}
