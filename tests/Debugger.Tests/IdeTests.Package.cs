using System.Threading;
using System.Windows.Forms;
using IBM.Data.DB2;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.Debugger.IDE;
using IBM.Data.Tools.Provider.Common;
using Xunit;

namespace Debugger.Tests
{
    // The IDE services that call DebuggerPackage: in the build (see Debugger.Tests.csproj) once DebuggerPackage is.
    public partial class IdeTests
    {
        static VSConnection Connect() { return new VSProviderFactory().CreateConnection(ConnectionString, "IBM.Data.DB2"); }

        [Fact]
        public void LuwV8CheckFindsTheHelperProceduresOnTheServer()
        {
            using (DB2Connection admin = new DB2Connection("Server=127.0.0.1:50000;Database=SAMPLE;UID=postgres"))
            {
                admin.Open();
                foreach (string name in new[] { "wait_for_event", "start_dbgstmt_evmon", "stop_dbgstmt_evmon" })
                    { DB2Command create = new DB2Command("CREATE OR REPLACE PROCEDURE sysproc." + name + "() LANGUAGE sql AS $$ SELECT 1 $$"); create.Connection = admin; create.ExecuteNonQuery(); }
            }
            // All three there: no dialog (the missing-procedures form would need the package's dialog owner).
            new CheckDebugSupportForLUWv8().CheckDebugSupport(Connect());
        }

        [Fact]
        public void ScriptDesignerLauncherOpensAScriptViewFromAnotherThread()
        {
            if (DebuggerPackage.s_Instance == null)
                new DebuggerPackage();
            ScriptDesignerLauncher launcher = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() => { launcher = new ScriptDesignerLauncher(); ready.Set(); Application.Run(); });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.WaitOne();
            try
            {
                launcher.LaunchScriptDesigner(Connect(), "CALL DEPT_STATS('C01', ?, ?)");
                string shown = (string)launcher.Invoke((System.Func<string>)(() =>
                {
                    foreach (Form form in Application.OpenForms)
                        foreach (Control view in form.Controls)
                            foreach (Control c in view.Controls)
                                if (c is TextBox) return c.Text;
                    return null;
                }));
                Assert.Equal("CALL DEPT_STATS('C01', ?, ?)", shown);
            }
            finally
            {
                launcher.Invoke((MethodInvoker)Application.ExitThread);
            }
        }
    }
}
