using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using IBM.Data.DB2;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.Debugger.IDE;
using IBM.Data.Tools.Provider.Common;
using Microsoft.VisualStudio;
using VsHost;
using Xunit;

namespace Debugger.Tests
{
    // The IDE services as an outside caller gets them: the package sited in the host, its services through the host.
    public partial class IdeTests
    {
        static VSConnection Connect() { return new VSProviderFactory().CreateConnection(ConnectionString, "IBM.Data.DB2"); }

        /// <summary>
        /// Gets the service registered under T's GUID as a raw IUnknown, wraps it in a runtime
        /// callable wrapper and releases the raw reference. The wrapper holds a reference of its
        /// own, so the object stays alive.
        /// </summary>
        static T HostService<T>()
        {
            SitedPackage.Load();
            Guid service = typeof(T).GUID, iid = VSConstants.IID_IUnknown;
            IntPtr unknown;
            ErrorHandler.ThrowOnFailure(Host.Services.QueryService(ref service, ref iid, out unknown));
            try { return (T)Marshal.GetObjectForIUnknown(unknown); }
            finally { Marshal.Release(unknown); }
        }

        /// <summary>
        /// Runs the statement once for each helper procedure name over the engine connection, with
        /// {0} replaced by the name. The tests use it to put the server into the state they check.
        /// </summary>
        static void HelperProcedures(string sql)
        {
            using (DB2Connection admin = new DB2Connection(Server.EngineConnectionString))
            {
                admin.Open();
                foreach (string name in new[] { "wait_for_event", "start_dbgstmt_evmon", "stop_dbgstmt_evmon" })
                    { DB2Command command = new DB2Command(string.Format(sql, name)); command.Connection = admin; command.ExecuteNonQuery(); }
            }
        }

        /// <summary>
        /// Collects the text of each text box that is a child of a form's top-level controls. Tests
        /// compare the count before and after a call to find the views that call opened.
        /// </summary>
        static string[] ScriptViews()
        {
            return Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.Cast<Control>()).SelectMany(v => v.Controls.OfType<TextBox>())
                .Select(t => t.Text).ToArray();
        }

        [Fact]
        public void LuwV8CheckFindsTheHelperProceduresOnTheServer()
        {
            HelperProcedures("CREATE OR REPLACE PROCEDURE sysproc.{0}() LANGUAGE sql AS $$ SELECT 1 $$");
            int forms = Application.OpenForms.Count;
            HostService<CheckDebugSupportForLUWv8>().CheckDebugSupport(Connect());
            // The procedures exist, so the check must open no form at all.
            Assert.Equal(forms, Application.OpenForms.Count);
        }

        [Fact]
        public void LuwV8CheckOffersTheMissingProceduresAndDoesTheChoice()
        {
            HelperProcedures("DROP PROCEDURE IF EXISTS sysproc.{0}");
            ICheckDebugSupport check = HostService<CheckDebugSupportForLUWv8>();
            var done = new List<string>();
            foreach (string button in new[] { "CreateProceduresButton", "GenerateScriptButton", "CancelDebuggingButton" })
            {
                int views = ScriptViews().Length;
                string listed = null, box = null;
                // CheckDebugSupport shows modal forms and blocks this thread. The timer ticks
                // every 100 ms on this same thread inside the modal loop and plays the user: it
                // clicks the button under test or closes the message box.
                using (var user = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    user.Tick += delegate
                    {
                        foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                            if (form is DebuggerStoredProceduresNotFoundForm)
                            {
                                listed = string.Join(",", ((ListBox)form.Controls.Find("SPList", true)[0]).Items.Cast<object>());
                                ((Button)form.Controls.Find(button, true)[0]).PerformClick();
                            }
                            else
                            {
                                box = form.Text; // the message box: OK
                                form.Close();
                            }
                    };
                    user.Start();
                    check.CheckDebugSupport(Connect());
                }
                Assert.Equal("SYSPROC.WAIT_FOR_EVENT,SYSPROC.START_DBGSTMT_EVMON,SYSPROC.STOP_DBGSTMT_EVMON", listed);
                string[] opened = ScriptViews().Skip(views).ToArray();
                // Each entry holds the message box title (empty if none was shown), the number of
                // new script views, and whether every new view holds the procedure DDL.
                done.Add(box + " " + opened.Length + " " + opened.All(v => v.Contains("CREATE OR REPLACE PROCEDURE WAIT_FOR_EVENT")));
            }
            // Create: the server (PostgreSQL) rejects the DB2 DDL, the user is told and gets the script; script: the script; cancel: nothing.
            Assert.Equal(new[] { "st23335.data.access.tool.msq_title 1 True", " 1 True", " 0 True" }, done);
        }

        [Fact]
        public void ScriptDesignerLauncherOpensAScriptViewFromAnotherThread()
        {
            IScriptDesignerLauncher launcher = HostService<IScriptDesignerLauncher>();
            // LaunchScriptDesigner runs on another thread. This thread pumps messages in 50 ms
            // steps until that thread ends, so any work the launch posts to this thread can run.
            Thread caller = new Thread(() => launcher.LaunchScriptDesigner(Connect(), "CALL DEPT_STATS('C01', ?, ?)"));
            caller.Start();
            while (caller.IsAlive)
                SitedPackage.Pump(50);
            Assert.Contains("CALL DEPT_STATS('C01', ?, ?)", ScriptViews());
        }
    }
}
