// Stands in for the designer package's stored-procedure designer: a window showing the routine object it is handed
// (its public properties) and the connection's schema XML; read-only and modified state as the package sets them.
using System.Windows.Forms;

namespace IBM.Data.Tools.GUI.Designers.SP
{
    public static class SPDesignerFactory
    {
        public const string SPDesignerFactoryID = "IBM.Data.Tools.GUI.Designers.SP.SPDesigner";
    }

    public class SPDesigner : IBMVSScriptDesigner
    {
        private View m_view;

        protected override IBMVSDesignerView CreateView() { return m_view = new View(this); }

        public void SetReadOnly(bool readOnly)
        {
            m_view.Routine.Enabled = !readOnly;
            m_view.Schema.ReadOnly = readOnly;
        }

        public void SetModified(bool modified)
        {
            string caption = Window.Text.TrimEnd('*');
            Window.Text = modified ? caption + "*" : caption;
        }

        class View : IBMVSDesignerView
        {
            private readonly SPDesigner m_designer;
            internal readonly PropertyGrid Routine = new PropertyGrid { Dock = DockStyle.Fill };
            internal readonly TextBox Schema = new TextBox { Dock = DockStyle.Bottom, Multiline = true, Height = 120, ScrollBars = ScrollBars.Both };

            internal View(SPDesigner designer)
            {
                m_designer = designer;
                Controls.Add(Routine);
                Controls.Add(Schema);
            }

            public override void RefreshViewData()
            {
                Routine.SelectedObject = m_designer.DesignObject;
                Schema.Text = m_designer.SchemaXml;
            }
        }
    }
}
