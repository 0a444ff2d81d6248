// Stands in for the Visual Studio debugger's side of a custom viewer (and for the debug engine that feeds it): a
// variable (IDebugProperty3: name, value, type, its value string), the viewer class created by its CLSID and
// called with IDebugCustomViewer.DisplayValue, and the value handed over in files the way the unified report
// handler (Unified/Client/ReportHandler.cs: saveParamName, openLOBFile) writes them, at the paths the viewer class
// names. Members called only.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.Debugger.Interop;

namespace VsHost
{
    static class Viewer
    {
        static readonly string[] Kinds = { "image", "binary", "text", "xml", "html", "video" };
        static readonly string[] Types = { "BLOB", "BLOB", "CLOB", "XML", "CLOB", "BLOB" };

        public static void Show(Type viewerType, string kind, string name, string valueFile)
        {
            int id = Array.IndexOf(Kinds, kind);
            if (id < 0) throw new ArgumentException("kind is one of " + string.Join(", ", Kinds));
            byte[] value = File.ReadAllBytes(valueFile);
            var variable = new Variable(name, Types[id], id == 2 || id == 3 || id == 4 ? Encoding.UTF8.GetString(value) : "x'" + BitConverter.ToString(value).Replace("-", "") + "'");
            var viewer = (IDebugCustomViewer)Host.CreateClass(viewerType.GUID);
            Host.Say("viewer", "DisplayValue " + kind + " (" + id + ") for " + name + ": " + viewer.GetType().FullName);
            int hr = viewer.DisplayValue(Host.MainWindow.Handle, (uint)id, null, (IDebugProperty3)ComFace.Of(variable, typeof(IDebugProperty3)));
            Host.Say("viewer", "DisplayValue hr=0x" + hr.ToString("X8"));

            // The engine's report comes in: first the parameter name, a moment later the value.
            string nameFile = Source(viewerType, "getParamNameSource"), file = Source(viewerType, "getVarValueSource");
            Wait(1500);
            Write(nameFile, Encoding.UTF8.GetBytes(name));
            Wait(2000);
            Write(file, value);
            Wait(2500);
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                Host.Say("window", "'" + f.Text + "': " + string.Join(", ", Texts(f)));
        }

        static string Source(Type viewerType, string method)
        {
            return (string)viewerType.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
        }

        // As the report handler does: the file is created (or emptied), then written.
        static void Write(string file, byte[] bytes)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (FileStream fs = File.Exists(file) ? File.Open(file, FileMode.Create, FileAccess.Write) : File.Create(file))
                    fs.Write(bytes, 0, bytes.Length);
                Host.Say("engine", "wrote " + bytes.Length + " bytes to " + file);
            }
            catch (Exception e)
            {
                Host.Say("engine", "cannot write '" + file + "': " + e.Message);
            }
        }

        static void Wait(int ms)
        {
            for (int t = 0; t < ms; t += 50)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        static string[] Texts(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x.Name + "='" + (x.Text.Length > 60 ? x.Text.Substring(0, 60) + "..." : x.Text) + "'" }.Concat(Texts(x))).ToArray();
        }

        // A variable of the program being debugged, as the debugger hands it to a viewer.
        sealed class Variable
        {
            readonly string name, type, value;
            public Variable(string name, string type, string value) { this.name = name; this.type = type; this.value = value; }

            public int GetPropertyInfo(enum_DEBUGPROP_INFO_FLAGS fields, uint radix, uint timeout, IDebugReference2[] args, uint argCount, DEBUG_PROPERTY_INFO[] info)
            {
                info[0].dwFields = fields & (enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_NAME | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_FULLNAME
                    | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_VALUE | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_TYPE);
                info[0].bstrName = info[0].bstrFullName = name;
                info[0].bstrValue = value;
                info[0].bstrType = type;
                return 0;
            }

            public int GetStringCharLength(out uint length)
            {
                length = (uint)value.Length;
                return 0;
            }

            public int GetStringChars(uint size, ushort[] chars, out uint fetched)
            {
                fetched = (uint)Math.Min(size, value.Length);
                for (int i = 0; i < fetched; i++) chars[i] = value[i];
                return 0;
            }
        }
    }
}
