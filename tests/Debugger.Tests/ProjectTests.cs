/*
 * Tests the project side of the debugger in the host on a fresh copy of the sample database
 * project. Open copies the sample files to a temporary folder, rewrites the project type GUIDs,
 * points the host's Server Explorer at the copy's connections.txt and opens the project as the
 * only one in the solution. The tests cover the enable/remove command, the property page, saving
 * the flavour settings and loading them back, F5 launch and the connection map. ChooseConnection
 * runs code that may open connection-selection dialogs on its own STA thread, answers each dialog
 * with OK and counts them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IBM.Data.Tools.db2vcmui.gui;
using IBM.Data.Tools.Debugger;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VsHost;
using Xunit;

namespace Debugger.Tests
{
    // The project side in the host: the sample database project (stubs/VsHost/Samples), copied, opened, flavoured.
    public class ProjectTests
    {
        /// <summary>
        /// The project type GUID of the sample's project file; Open replaces it with the type GUIDs
        /// a test asks for.
        /// </summary>
        const string Database = "{C8A33E77-7CC1-4BC8-82AA-789EC45E0B42}";
        /// <summary>
        /// The flavour's factory GUID is written in braces and uppercase, the form compared with
        /// the project file's text.
        /// </summary>
        static readonly string Subtype = new Guid(DebuggerGuids.ProjectFactory).ToString("B").ToUpperInvariant();

        // A copy of the sample with the type GUIDs given; Server Explorer holds the copy's connections.txt.
        static HostProject Open(string typeGuids)
        {
            SitedPackage.Load();
            // Every project open in the solution is closed first, so the new copy becomes the
            // startup project.
            foreach (IVsHierarchy open in Host.Solution.Projects.Where(h => Host.Solution.Project(h) != null).ToList())
                Host.Solution.CloseSolutionElement(0, open, 0);
            // Each call works in a new uniquely named temporary folder, so tests never edit the
            // same files.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // The sample folder is reached from the test output directory by climbing five levels.
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/VsHost/Samples")))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            string file = Path.Combine(dir, "Database.dbp");
            // Only an occurrence of the GUID followed directly by a closing tag is replaced.
            File.WriteAllText(file, File.ReadAllText(file).Replace(Database + "</", typeGuids + "</"));
            // The host reads Server Explorer connections from the file this variable names, here
            // the copy's connections.txt.
            Environment.SetEnvironmentVariable("VSHOST_CONNECTIONS", Path.Combine(dir, "connections.txt"));
            return Host.Solution.OpenProject(file);
        }

        static HostProject Startup { get { return Host.Solution.StartupProject; } }

        static bool QueryStatus(OleMenuCommand command)
        {
            // A command counts as available only when its OLE status has the enabled flag and it
            // is visible.
            return (command.OleStatus & (int)Microsoft.VisualStudio.OLE.Interop.OLECMDF.OLECMDF_ENABLED) != 0 && command.Visible;
        }

        // Runs the action on a UI thread of its own; each connection-selection dialog it opens is answered with OK (its
        // first connection). Returns how many were.
        static int ChooseConnection(Action action)
        {
            // The set records each dialog so it is answered once, even though polling sees it
            // again on later passes.
            var answered = new HashSet<Form>();
            Exception error = null;
            // The action runs on a separate STA thread, so its modal dialogs can be found and
            // answered from this thread. An exception is caught there and rethrown here after the
            // thread ends.
            Thread ui = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Polls every 100 ms until the action's thread ends.
            while (!ui.Join(100))
                foreach (Form f in Application.OpenForms.OfType<DebuggerConnectionSelectionForm>().Where(f => f.Visible && answered.Add(f)).ToList())
                    f.BeginInvoke((MethodInvoker)f.AcceptButton.PerformClick);
            if (error != null) throw error;
            return answered.Count;
        }

        static ConnectionMap MapOf(DebuggerLauncherCfg cfg)
        {
            // The connection map is a private field of the configuration, so it is read by
            // reflection.
            return (ConnectionMap)typeof(DebuggerLauncherCfg).GetField("connectionMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cfg);
        }

        [Fact]
        public void EnableCommandFlavoursADatabaseProjectAndRemoveUndoesIt()
        {
            HostProject project = Open(Database);
            var menu = (OleMenuCommandService)SitedPackage.Load().GetService<IMenuCommandService>();
            // The same command both enables and removes debugging; its caption shows which of the
            // two it will do.
            var command = (OleMenuCommand)menu.FindCommand(new CommandID(new Guid(CommandConstants.EnableDB2SQLDebuggingCommandSetString), 356));
            Assert.True(QueryStatus(command));
            Assert.Equal("EnableDB2SQLDebuggingCommandCaption", command.Text);

            // The host's UI shell answers the next confirmation prompt with Yes.
            Host.UIShell.Answers.Enqueue(DialogResult.Yes);
            command.Invoke();
            string saved = File.ReadAllText(project.FileName);
            // Enabling puts the flavour's GUID in front of the database type GUID and saves the
            // file.
            Assert.Contains("<ProjectTypeGuids>" + Subtype + ";" + Database + "</ProjectTypeGuids>", saved);
            Assert.Contains("DB2SQLDebuggingEnabled=\"true\"", saved);
            // The project is reloaded with the subtype, so its active configuration now carries
            // the flavour.
            Assert.IsType<DebuggerLauncherCfg>(Startup.Active.Flavour); // reloaded with the subtype
            Assert.True(QueryStatus(command));
            Assert.Equal("RemoveDB2SQLDebuggingCommandCaption", command.Text);

            Host.UIShell.Answers.Enqueue(DialogResult.Yes);
            command.Invoke();
            saved = File.ReadAllText(project.FileName);
            // Removing takes the flavour's GUID out again, and the project reloads without a
            // flavour.
            Assert.Contains("<ProjectTypeGuids>" + Database + "</ProjectTypeGuids>", saved);
            Assert.Contains("DB2SQLDebuggingEnabled=\"false\"", saved);
            Assert.Null(Startup.Active.Flavour);
            Assert.True(QueryStatus(command));
            Assert.Equal("EnableDB2SQLDebuggingCommandCaption", command.Text);

            Open("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"); // a C# project
            // The command is neither enabled nor visible for a project that is not a database
            // project.
            Assert.False(QueryStatus(command));
        }

        [Fact]
        public void PropertyPageShowsTheSettingsAppliesEditsAndResetsTheConnectionMap()
        {
            HostProject project = Open(Subtype + ";" + Database);
            // A connection for another provider is added to Server Explorer; the session manager
            // list below shows only SAMPLE.
            File.AppendAllText(Environment.GetEnvironmentVariable("VSHOST_CONNECTIONS"), "OTHER, Npgsql, Host=127.0.0.1\n");
            var cfg = (DebuggerLauncherCfg)project.Active.Flavour;
            // The PROD connection is not in Server Explorer, so adding it opens one selection
            // dialog, which maps it and fills the map.
            Assert.Equal(1, ChooseConnection(() => MapOf(cfg).AddConnection("1", "Server=10.0.0.1:50000;Database=PROD;UID=u", "IBM.Data.DB2", 1)));

            PropertyPageFrame.Open(new Guid(CommandConstants.PropPageGuidString), project.Active);
            Form window = Application.OpenForms.Cast<Form>().Last(f => f.Text.StartsWith("Database Properties"));
            Func<string, Control> control = name => window.Controls.Find(name, true)[0];
            try
            {
                Assert.Equal("127.0.0.1", control("txtHostName").Text);
                Assert.Equal("4553", control("sessionManagerPortText").Text);
                Assert.Equal(new object[] { "SAMPLE" }, ((ComboBox)control("sessionManagerConnectionNameCombo")).Items.Cast<object>());
                Assert.True(((CheckBox)control("enableDB2SQLDebugging")).Checked);
                // Reset is enabled because the map holds the connection added above.
                Assert.True(control("resetAssociationsButton").Enabled);

                // Each entry is "control=value", while a bare name presses that button. An empty
                // port is stored as 0, and pressing reset empties the connection map.
                PropertyPageFrame.Apply(new List<string> { "sessionManagerPortText=", "txtHostName=localhost", "enableDB2SQLDebugging=false", "resetAssociationsButton" });
                Assert.Equal(0, cfg.SessionManagerPort);
                Assert.Equal("localhost", cfg.SessionManagerHost);
                Assert.False(cfg.DB2SQLDebuggingEnabled);
                Assert.False(cfg.HasConnectionMap());
                PropertyPageFrame.Apply(new List<string> { "sessionManagerPortText=5000" });
                Assert.Equal(5000, cfg.SessionManagerPort);
                // Entering the default-port value also stores 0, the same as an empty field.
                PropertyPageFrame.Apply(new List<string> { "sessionManagerPortText=" + ResourceIDs.DefaultSessionManagerPortMagicValue });
                Assert.Equal(0, cfg.SessionManagerPort);

                // An accelerator for a window that is no managed control is left to the frame.
                var accelerator = new[] { new Microsoft.VisualStudio.OLE.Interop.MSG { hwnd = (IntPtr)1, message = 0x100 } };
                Assert.Equal(VSConstants.S_FALSE, ((Microsoft.VisualStudio.OLE.Interop.IPropertyPage)control("UnifiedDebuggerProjectPropertyPageTitle")).TranslateAccelerator(accelerator));
            }
            finally
            {
                // The property window is closed even if a check fails, so it does not stay open
                // for later tests.
                window.Close();
            }
        }

        // The user file's part (the connection map) stops at the hidden element name of ConnectionMap.cs:225.
        [Fact]
        public void FlavourSettingsAreSavedInTheProjectFileAndLoadBack()
        {
            HostProject project = Open(Subtype + ";" + Database);
            var cfg = (DebuggerLauncherCfg)project.Active.Flavour;
            // The sample project file names SAMPLE as the session manager connection.
            Assert.Equal("SAMPLE", cfg.SessionManagerConnectionName);
            cfg.SessionManagerPort = 5001;
            cfg.SessionManagerHost = "localhost";
            cfg.DB2SQLDebuggingEnabled = false;
            Host.Solution.SaveSolutionElement(0, (IVsHierarchy)project.Hierarchy, 0);
            // Port and host are saved as adjacent elements in the project file.
            Assert.Contains("<sessionManagerPort Value=\"5001\" /><sessionManagerHostName Value=\"localhost\" />", File.ReadAllText(project.FileName));

            // Reloading reads the settings back from the saved file into a new configuration.
            Assert.Equal(0, Host.Solution.ReloadItem(project.ItemId, 0));
            cfg = (DebuggerLauncherCfg)Startup.Active.Flavour;
            // The port reads back as a ushort, so the expected value is boxed as ushort 5001 for
            // the comparison.
            Assert.Equal(new object[] { "SAMPLE", (ushort)5001, "localhost", false },
                new object[] { cfg.SessionManagerConnectionName, cfg.SessionManagerPort, cfg.SessionManagerHost, cfg.DB2SQLDebuggingEnabled });
        }

        // The configuration of a subtype below this one, which keeps nothing in the project file.
        class InnerCfg : IVsCfg, IVsProjectFlavorCfg, IPersistXMLFragment
        {
            public int get_DisplayName(out string name) { name = "Debug|AnyCPU"; return 0; }
            public int get_IsDebugOnly(out int debugOnly) { debugOnly = 1; return 0; }
            public int get_IsReleaseOnly(out int releaseOnly) { releaseOnly = 0; return 0; }
            public int get_CfgType(ref Guid iidCfg, out IntPtr ppCfg) { ppCfg = IntPtr.Zero; return VSConstants.E_NOINTERFACE; }
            public int Close() { return 0; }
            public int InitNew(ref Guid guidFlavor, uint storage) { return 0; }
            public int IsFragmentDirty(uint storage, out int pfDirty) { pfDirty = 0; return 0; }
            public int Load(ref Guid guidFlavor, uint storage, string pszXMLFragment) { return 0; }
            public int Save(ref Guid guidFlavor, uint storage, out string pbstrXMLFragment, int fClearDirty) { pbstrXMLFragment = null; return 0; }
        }

        [Fact]
        public void FlavourSettingsAreSavedOverASubtypeConfigurationBelow()
        {
            var inner = new InnerCfg();
            // The same inner object serves as both base configurations.
            var cfg = new DebuggerLauncherCfg(inner, inner) { SessionManagerPort = 5002 };
            Guid flavour = new Guid(DebuggerGuids.ProjectFactory);
            string fragment;
            // The flavour's fragment holds its own settings even when the configuration below
            // saves nothing.
            Assert.Equal(0, cfg.Save(ref flavour, (uint)_PersistStorageType.PST_PROJECT_FILE, out fragment, 1));
            cfg.Close();
            Assert.Contains("<sessionManagerPort Value=\"5002\" />", fragment);
        }

        // With SQL debugging on, F5 should launch through ApplicationDebugLaunch; the flavour's enabled check reads a hidden
        // global name (DebuggerLauncherCfg.cs:816-821) and is always off, so both cases reach the base configuration.
        [Fact]
        public void F5WithSqlDebuggingOffLaunchesTheBaseConfigurationsProgram()
        {
            HostProject project = Open(Subtype + ";" + Database);
            var cfg = (DebuggerLauncherCfg)project.Active.Flavour;
            cfg.DB2SQLDebuggingEnabled = false;
            int before = Host.Debugger.Launched.Count;
            // DebugLaunch returns 0; the launch is then pumped for up to 100 × 50 ms until the
            // host is back in design mode.
            Assert.Equal(0, cfg.DebugLaunch(0));
            for (int i = 0; i < 100 && Host.Debugger.Mode != DBGMODE.DBGMODE_Design; i++) SitedPackage.Pump(50);
            Assert.Equal(DBGMODE.DBGMODE_Design, Host.Debugger.Mode);
            // Exactly one new launch is recorded: the base configuration's program under the
            // default managed engine.
            VsDebugTargetInfo launched = Host.Debugger.Launched.Skip(before).Single();
            Assert.Equal("/bin/echo", launched.bstrExe);
            Assert.Equal(VSConstants.CLSID_ComPlusOnlyDebugEngine, launched.clsidCustom);
        }

        // Saving and loading the map with the user file stop at its hidden names (ConnectionMap.cs:225, :182).
        [Fact]
        public void ConnectionMapAsksTheUserOnlyForConnectionsServerExplorerLacks()
        {
            Open(Database);
            ConnectionMap map = new ConnectionMap();
            Connection known, chosen;
            // The sample's own connection string matches a Server Explorer entry, so it is mapped
            // to SAMPLE without any dialog and keeps that entry's password.
            Assert.Equal(0, ChooseConnection(() => map.AddConnection("1", Server.ConnectionString, "IBM.Data.DB2", 1)));
            Assert.True(map.FindConnection("1", out known));
            Assert.Equal(new object[] { "SAMPLE", DebuggerConnectionState.Mapped }, new object[] { known.ConnectionName, known.State });
            Assert.Contains("PWD=db2admin", known.ConnectionString);

            // An unknown server asks the user once; OK picks the first connection in the list.
            Assert.Equal(1, ChooseConnection(() => map.AddConnection("2", "Server=10.0.0.1:50000;Database=PROD;UID=u;PWD=p", "IBM.Data.DB2", 2)));
            // The same connection string under a new key asks nothing more and reuses the earlier
            // choice, so key 3 maps to SAMPLE.
            Assert.Equal(0, ChooseConnection(() => map.AddConnection("3", "Server=10.0.0.1:50000;Database=PROD;UID=u;PWD=p", "IBM.Data.DB2", 3)));
            Assert.True(map.FindConnection("3", out chosen));
            Assert.Equal(new object[] { "SAMPLE", DebuggerConnectionState.Mapped, "IBM.Data.DB2" }, new object[] { chosen.ConnectionName, chosen.State, chosen.ProviderName });
            Assert.Contains("PWD=db2admin", chosen.ConnectionString);
            Assert.False(map.IsEmpty());
        }
    }
}
