// Stands in for the designer package's script view: a window showing the script text of the script object it is
// handed (the object's ScriptText property) on the connection it was opened for.
using System.ComponentModel;
using System.Windows.Forms;

namespace IBM.Data.Tools.GUI.Designers.ScriptView
{
    public static class ScriptViewDesignerFactory
    {
        public const string ScriptViewDesignerFactoryID = "IBM.Data.Tools.GUI.Designers.ScriptView.ScriptViewDesigner";
    }

    public class ScriptViewDesigner : IBMVSScriptDesigner
    {
        private View m_view;

        protected override IBMVSDesignerView CreateView() { return m_view = new View(this); }

        /// <summary>Runs the script statement by statement (shown on the view's status line).</summary>
        public void SetAlwaysStatementMode(bool always)
        {
            m_view.Status.Text = always ? "statement mode" : "";
        }

        class View : IBMVSDesignerView
        {
            private readonly ScriptViewDesigner m_designer;
            // Wrapped: Mono's TextBox takes seconds to lay out (or hangs on) the scripts' lines of thousands of characters.
            internal readonly TextBox Script = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, WordWrap = true };
            internal readonly Label Status = new Label { Dock = DockStyle.Bottom };

            internal View(ScriptViewDesigner designer)
            {
                m_designer = designer;
                Controls.Add(Script);
                Controls.Add(Status);
            }

            public override void RefreshViewData()
            {
                object script = m_designer.DesignObject;
                PropertyDescriptor text = script == null ? null : TypeDescriptor.GetProperties(script)["ScriptText"];
                Script.Text = text == null ? "" : (string)text.GetValue(script);
            }
        }
    }
}
