// Stands in for the designer package the debugger loads beside itself (its package type IBMDesFMPkg, the designer
// manager and the designer base types). A designer here is a plain window that shows what it is handed; the
// manager keeps the open ones by factory and document so that they can be found again. Members the package calls only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Shell.Interop;
using IBM.Data.Tools.GUI.Designers.DataView;
using IBM.Data.Tools.GUI.Designers.ScriptView;
using IBM.Data.Tools.GUI.Designers.SP;

namespace IBM.Data.Tools.GUI.Designers
{
    /// <summary>The designer package: the debugger asks the shell to load it by this type's GUID.</summary>
    [Guid("5d1f6a0e-8c3b-4b7e-9a51-2f0c7d4e6b19")]
    public class IBMDesFMPkg
    {
    }

    /// <summary>Opens designers by factory id and finds the open ones.</summary>
    public static class IBMVSDesignerManager
    {
        private static readonly Dictionary<string, IBMVSDesigner> s_open = new Dictionary<string, IBMVSDesigner>();

        /// <summary>Opens a window of the factory's designer on the object, the schema XML and the arguments given.</summary>
        public static IBMVSDesigner LaunchDesigner(string factoryId, string document, object designObject,
                                                   string schemaXml, object[] args, string caption, string moniker = null)
        {
            IBMVSDesigner designer;
            if (factoryId == SPDesignerFactory.SPDesignerFactoryID)
                designer = new SPDesigner();
            else if (factoryId == ScriptViewDesignerFactory.ScriptViewDesignerFactoryID)
                designer = new ScriptViewDesigner();
            else if (factoryId == DataViewDesignerFactory.DataViewDesignerFactoryID)
                designer = new DataViewDesigner();
            else
                return null;

            designer.Open(document, designObject, schemaXml, args, caption, moniker);
            string key = factoryId + "\n" + document;
            lock (s_open)
                s_open[key] = designer;
            designer.Window.FormClosed += delegate { lock (s_open) s_open.Remove(key); };
            designer.Window.Show();
            return designer;
        }

        public static IBMVSDesigner FindDesigner(string factoryId, string document)
        {
            IBMVSDesigner designer;
            lock (s_open)
                return s_open.TryGetValue(factoryId + "\n" + document, out designer) ? designer : null;
        }
    }

    /// <summary>An open designer: its window and what it was handed.</summary>
    public abstract class IBMVSDesigner
    {
        protected internal Form Window { get; private set; }
        protected string Document { get; private set; }
        protected object DesignObject { get; private set; }
        protected string SchemaXml { get; private set; }
        protected string Moniker { get; private set; }

        public DataViewHierarchyAccessor DataViewHierarchy { get; set; }

        public object[] UserData { get; set; }

        /// <summary>The designer's views (one: the window's content).</summary>
        public ArrayList ListOfDesignerViews { get; private set; }

        internal void Open(string document, object designObject, string schemaXml, object[] args, string caption, string moniker)
        {
            Document = document;
            DesignObject = designObject;
            SchemaXml = schemaXml;
            UserData = args;
            Moniker = moniker;
            Window = new Form();
            Window.Text = caption;
            Window.Width = 640;
            Window.Height = 480;
            IBMVSDesignerView view = CreateView();
            view.Dock = DockStyle.Fill;
            Window.Controls.Add(view);
            ListOfDesignerViews = new ArrayList { view };
            view.RefreshViewData();
        }

        protected abstract IBMVSDesignerView CreateView();

        public void Activate()
        {
            Window.Activate();
        }
    }

    /// <summary>A designer that generates code (SQL) and lives in a Visual Studio window frame.</summary>
    public abstract class IBMVSScriptDesigner : IBMVSDesigner
    {
        private WindowFrame m_frame;

        public IVsWindowFrame WindowFrame
        {
            get { return m_frame ?? (m_frame = new WindowFrame(Window)); }
        }

        public IBMVSCodeGenerator.CodeGeneratorMode Mode
        {
            get { return m_mode; }
            set { m_mode = value; Window.Text = Window.Text.Split(new[] { " [" }, StringSplitOptions.None)[0] + " [" + value + "]"; }
        }
        private IBMVSCodeGenerator.CodeGeneratorMode m_mode;
    }

    public static class IBMVSCodeGenerator
    {
        public enum CodeGeneratorMode
        {
            Design,
            Debug
        }
    }

    /// <summary>The contents of a designer's window.</summary>
    public abstract class IBMVSDesignerView : UserControl, IBMVSDesignerCore
    {
        /// <summary>Shows again what the designer holds.</summary>
        public abstract void RefreshViewData();

        void IBMVSDesignerCore.Activate()
        {
            Select();
        }
    }

    public interface IBMVSDesignerCore
    {
        void Activate();
    }

    /// <summary>The window frame Visual Studio would give a document window; here, over the designer's form.</summary>
    class WindowFrame : IVsWindowFrame
    {
        private const int S_OK = 0, S_FALSE = 1, E_NOTIMPL = unchecked((int)0x80004001);
        private readonly Form m_form;

        internal WindowFrame(Form form) { m_form = form; }

        private int OnFormThread(Action action)
        {
            if (m_form.InvokeRequired) m_form.Invoke(action); else action();
            return S_OK;
        }

        public int Show() { return OnFormThread(delegate { m_form.Show(); m_form.Activate(); }); }
        public int ShowNoActivate() { return OnFormThread(m_form.Show); }
        public int Hide() { return OnFormThread(m_form.Hide); }
        public int IsVisible() { return m_form.Visible ? S_OK : S_FALSE; }
        public int CloseFrame(uint grfSaveOptions) { return OnFormThread(m_form.Close); }
        public int IsOnScreen(out int pfOnScreen) { pfOnScreen = m_form.Visible ? 1 : 0; return S_OK; }

        public int SetFramePos(VSSETFRAMEPOS dwSFP, ref Guid rguidRelativeTo, int x, int y, int cx, int cy) { return E_NOTIMPL; }
        public int GetFramePos(VSSETFRAMEPOS[] pdwSFP, out Guid pguidRelativeTo, out int px, out int py, out int pcx, out int pcy)
        {
            pguidRelativeTo = Guid.Empty; px = py = pcx = pcy = 0; return E_NOTIMPL;
        }
        public int GetProperty(int propid, out object pvar) { pvar = null; return E_NOTIMPL; }
        public int SetProperty(int propid, object var) { return E_NOTIMPL; }
        public int GetGuidProperty(int propid, out Guid pguid) { pguid = Guid.Empty; return E_NOTIMPL; }
        public int SetGuidProperty(int propid, ref Guid rguid) { return E_NOTIMPL; }
        public int QueryViewInterface(ref Guid riid, out IntPtr ppv) { ppv = IntPtr.Zero; return E_NOTIMPL; }
    }
}
