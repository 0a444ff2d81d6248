using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Windows.Forms;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Tools.Utilities.Common;

namespace IBM.Data.Tools.Widgets
{
    /// <summary>
    /// The run options of a stored procedure: its parameters (from the server's catalog) with the values the
    /// user enters, the scripts to run before and after it and whether to commit its work. <see cref="vsCmd"/>
    /// is the CALL with those values; in <see cref="MODE.EXECUTE"/> <see cref="Result"/> runs it and holds its
    /// result sets.
    /// </summary>
    public class ProcParamDataView : UserControl
    {
        public enum MODE { EXECUTE, DEBUG }

        const string ParametersSql = "SELECT PARMNAME, TYPENAME, ROWTYPE FROM SYSCAT.ROUTINEPARMS WHERE ROUTINESCHEMA = ? AND SPECIFICNAME = ? ORDER BY ORDINAL";

        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "SMALLINT", typeof(short) }, { "INTEGER", typeof(int) }, { "BIGINT", typeof(long) }, { "REAL", typeof(float) },
            { "DOUBLE", typeof(double) }, { "DECIMAL", typeof(decimal) }, { "BOOLEAN", typeof(bool) }
        };

        private readonly MODE m_mode;
        private readonly VSConnection m_connection;
        private readonly string m_routine;
        private readonly DataTable m_parameters = new DataTable();
        private readonly DataGridView m_grid = new DataGridView();
        private readonly TextBox m_prescript = new TextBox();
        private readonly TextBox m_postscript = new TextBox();
        private readonly CheckBox m_commit = new CheckBox();
        private VSCommand m_command;
        private object m_result;

        public ProcParamDataView(MODE mode, VSConnection connection, string schema, string uniqueName, string procedureName)
        {
            m_mode = mode;
            m_connection = connection;
            m_routine = schema + "." + procedureName;

            m_parameters.Columns.Add("PARMNAME", typeof(string));
            m_parameters.Columns.Add("TYPENAME", typeof(string));
            m_parameters.Columns.Add("ROWTYPE", typeof(string));
            m_parameters.Columns.Add("VALUE", typeof(string));
            VSCommand query = connection.CreateCommand(ParametersSql);
            AddParameter(query.DbCommandInst, "ROUTINESCHEMA", schema);
            AddParameter(query.DbCommandInst, "SPECIFICNAME", uniqueName);
            using (DbDataReader reader = query.DbCommandInst.ExecuteReader())
            {
                while (reader.Read())
                    m_parameters.Rows.Add(reader.GetString(0), reader.GetString(1), reader.GetString(2), null);
            }

            m_grid.Dock = DockStyle.Fill;
            m_grid.AllowUserToAddRows = m_grid.AllowUserToDeleteRows = false;
            m_grid.DataSource = m_parameters;
            m_grid.DataBindingComplete += delegate
            {
                foreach (DataGridViewColumn column in m_grid.Columns)
                    column.ReadOnly = column.Name != "VALUE";
            };

            FlowLayoutPanel options = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.TopDown };
            options.Controls.Add(new Label { Text = CNLS.loadString("Prescript"), AutoSize = true });
            options.Controls.Add(m_prescript);
            options.Controls.Add(new Label { Text = CNLS.loadString("Postscript"), AutoSize = true });
            options.Controls.Add(m_postscript);
            m_commit.Text = CNLS.loadString("CommitAfterExecute");
            m_commit.AutoSize = true;
            options.Controls.Add(m_commit);
            m_prescript.Width = m_postscript.Width = 400;
            options.Visible = mode == MODE.DEBUG;

            Controls.Add(m_grid);
            Controls.Add(options);
        }

        /// <summary>The procedure's parameters: PARMNAME, TYPENAME, ROWTYPE (P in, O out, B in and out) and the VALUE entered.</summary>
        public DataTable Parameters { get { return m_parameters; } }

        public TextBox Prescript { get { return m_prescript; } }
        public TextBox Postscript { get { return m_postscript; } }
        public CheckBox CommitAfterExecute { get { return m_commit; } }

        /// <summary>The CALL of the procedure with the values entered (built by <see cref="Accept"/>).</summary>
        public VSCommand vsCmd { get { return m_command; } }

        /// <summary>In EXECUTE mode: the procedure's result sets, from running <see cref="vsCmd"/> on first read.</summary>
        public object Result
        {
            get
            {
                if (m_mode == MODE.EXECUTE && m_result == null && m_command != null)
                    m_result = Run(m_command.DbCommandInst);
                return m_result;
            }
        }

        /// <summary>Builds the CALL from the values entered; throws when a value does not fit its parameter's type.</summary>
        public void Accept()
        {
            m_grid.EndEdit();
            m_parameters.AcceptChanges();
            string markers = "";
            VSCommand command = m_connection.CreateCommand("");
            foreach (DataRow row in m_parameters.Rows)
            {
                string rowType = (string)row["ROWTYPE"];
                string text = row["VALUE"] as string;
                Type type;
                object value = text;
                if (string.IsNullOrEmpty(text))
                    value = DBNull.Value;
                else if (s_types.TryGetValue((string)row["TYPENAME"], out type))
                    value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                DbParameter parameter = AddParameter(command.DbCommandInst, (string)row["PARMNAME"], value);
                parameter.Direction = rowType == "O" ? ParameterDirection.Output : rowType == "B" ? ParameterDirection.InputOutput : ParameterDirection.Input;
                markers += (markers.Length > 0 ? ", " : "") + "?";
            }
            command.DbCommandInst.CommandText = "CALL " + m_routine + "(" + markers + ")";
            m_command = command;
            m_result = null;
        }

        static DbParameter AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Runs the command: each result set becomes a table; output parameters come back on the command.</summary>
        static DataSet Run(DbCommand command)
        {
            DataSet result = new DataSet();
            using (DbDataReader reader = command.ExecuteReader())
                foreach (DataTable table in VSCommand.ReadResultSets(reader))
                    result.Tables.Add(table);
            return result;
        }
    }
}
