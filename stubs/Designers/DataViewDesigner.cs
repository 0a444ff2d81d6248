// Stands in for the designer package's DataView designer: a window showing the result sets it is handed (the first
// element of its user data: a DataSet, one grid per table, or a DataTable) and, on one more tab, the name and value
// of each parameter of the executed command (the fifth element, the provider's command) whose direction is not
// Input; all shown again when the package refreshes it.
using System.Data;
using System.Data.Common;
using System.Windows.Forms;

namespace IBM.Data.Tools.GUI.Designers.DataView
{
    public static class DataViewDesignerFactory
    {
        public const string DataViewDesignerFactoryID = "IBM.Data.Tools.GUI.Designers.DataView.DataViewDesigner";
    }

    public class DataViewDesigner : IBMVSDesigner
    {
        protected override IBMVSDesignerView CreateView() { return new View(this); }

        class View : IBMVSDesignerView
        {
            private readonly DataViewDesigner m_designer;
            private readonly TabControl m_tables = new TabControl { Dock = DockStyle.Fill };

            internal View(DataViewDesigner designer)
            {
                m_designer = designer;
                Controls.Add(m_tables);
            }

            public override void RefreshViewData()
            {
                m_tables.TabPages.Clear();
                object result = m_designer.UserData == null || m_designer.UserData.Length == 0 ? null : m_designer.UserData[0];
                DataSet set = result as DataSet;
                if (set != null)
                    foreach (DataTable table in set.Tables)
                        AddTable(table);
                else if (result is DataTable)
                    AddTable((DataTable)result);

                // The package's command type lives in the package's assembly, which this one can't reference.
                object handed = m_designer.UserData == null || m_designer.UserData.Length < 5 ? null : m_designer.UserData[4];
                DbCommand command = handed == null ? null : handed.GetType().GetProperty("DbCommandInst")?.GetValue(handed) as DbCommand;
                if (command == null)
                    return;
                DataTable outputs = new DataTable("Parameters");
                outputs.Columns.Add("Name", typeof(string));
                outputs.Columns.Add("Value", typeof(object));
                foreach (DbParameter parameter in command.Parameters)
                    if (parameter.Direction != ParameterDirection.Input)
                        outputs.Rows.Add(parameter.ParameterName, parameter.Value);
                AddTable(outputs);
            }

            private void AddTable(DataTable table)
            {
                TabPage page = new TabPage(table.TableName);
                page.Controls.Add(new DataGridView { Dock = DockStyle.Fill, DataSource = table, ReadOnly = true });
                m_tables.TabPages.Add(page);
            }
        }
    }
}
