/*
 * Builds a fixed, centred dialog in code. It holds a label for the connection string that couldn't
 * be matched, a drop-down of the Server Explorer connection names of the two DB2 provider
 * invariant names, and OK and Cancel buttons. MissingConnection writes straight into the label and
 * ConnectionName reads the combo's current text. So one is set before the dialog is shown and the
 * other is read after it closes.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualStudio.Data;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.db2vcnui;

namespace IBM.Data.Tools.db2vcmui.gui
{
    /// <summary>Asks the user which Server Explorer connection stands for a connection the debugger met and
    /// could not match.</summary>
    public class DebuggerConnectionSelectionForm : Form
    {
        private readonly Label missingLabel = new Label();
        private readonly ComboBox connectionCombo = new ComboBox();

        public DebuggerConnectionSelectionForm()
        {
            Text = ResourceIDs.DebugProjectCaption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(420, 120);
            missingLabel.SetBounds(10, 10, 400, 40);
            connectionCombo.SetBounds(10, 55, 400, 21);
            // DropDownList allows no typing, so ConnectionName is either a listed name or empty.
            connectionCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.SetBounds(250, 88, 75, 23);
            cancel.SetBounds(335, 88, 75, 23);
            // Enter and Esc press these buttons, and their DialogResult closes the modal form with
            // OK or Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { missingLabel, connectionCombo, ok, cancel });

            List<string> names;
            // The combo is filled only when both services were obtained; GetAllConnectionNames
            // returns false otherwise and the list stays empty.
            if (MVSDataHelpers.GetAllConnectionNames(DebuggerPackage.s_Instance.GetService<DataExplorerConnectionManager>(),
                    DebuggerPackage.s_Instance.GetService<DataProviderManager>(),
                    new string[] { DB2VSPackage.DB2ProviderInvariantName, DB2VSPackage.DB2ProviderCfgParserInvariantName }, out names))
                connectionCombo.Items.AddRange(names.ToArray());
            // Preselecting the first name means OK without a choice returns it. With no names,
            // nothing is selected and ConnectionName is empty.
            if (connectionCombo.Items.Count > 0)
                connectionCombo.SelectedIndex = 0;
        }

        /// <summary>The connection string the debugger could not match.</summary>
        public string MissingConnection
        {
            get { return missingLabel.Text; }
            set { missingLabel.Text = value; }
        }

        /// <summary>The Server Explorer connection the user chose.</summary>
        public string ConnectionName
        {
            get { return connectionCombo.Text; }
        }
    }
}
