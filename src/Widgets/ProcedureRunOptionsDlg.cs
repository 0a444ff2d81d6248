/*
 * Hosts a ProcParamDataView filling the form above a right-aligned OK and Cancel pair; after a
 * modal run, callers read the built command from ProcedureRuntOptionWidget.
 */
using System;
using System.Windows.Forms;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Widgets
{
    /// <summary>The modal dialog around <see cref="ProcParamDataView"/>: OK builds the procedure's CALL from the values
    /// entered (a value that does not fit its type is shown and the dialog stays open), Cancel leaves it.</summary>
    public class ProcedureRunOptionsDlg : Form
    {
        private readonly ProcParamDataView m_view;

        public ProcedureRunOptionsDlg(ProcParamDataView.MODE mode, VSConnection connection, string schema, string uniqueName, string procedureName)
        {
            Text = schema + "." + procedureName;
            Width = 500;
            Height = 400;
            m_view = new ProcParamDataView(mode, connection, schema, uniqueName, procedureName) { Dock = DockStyle.Fill };

            // OK sets no DialogResult of its own, so Enter and clicks close the dialog only when
            // the handler's Accept succeeds.
            Button ok = new Button { Text = CNLS.loadString("OK") };
            // DialogResult Cancel closes a modal dialog directly; CancelButton makes Esc do the
            // same.
            Button cancel = new Button { Text = CNLS.loadString("Cancel"), DialogResult = DialogResult.Cancel };
            ok.Click += delegate
            {
                try
                {
                    m_view.Accept();
                    DialogResult = DialogResult.OK;
                }
                catch (Exception e)
                {
                    MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            // Right-to-left flow puts the first control added, Cancel, at the far right and OK to
            // its left.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            // Docking lays out the later-added bottom panel first, so the Fill view takes the
            // space left above it.
            Controls.Add(m_view);
            Controls.Add(buttons);
        }

        public ProcParamDataView ProcedureRuntOptionWidget { get { return m_view; } }
    }
}
