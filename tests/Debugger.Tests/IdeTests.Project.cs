/*
 * Checks that the virtual debug project joins the solution when it is first requested, with a
 * temporary solution created if none is open. It must leave when that solution closes and join the
 * next solution created. The test also pins where claiming and opening a routine document stop, by
 * requiring the ArgumentNullException's stack trace to name each method.
 */
using System;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.Debugger;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using VsHost;
using Xunit;

namespace Debugger.Tests
{
    public partial class IdeTests
    {
        [Fact]
        public void VirtualProjectJoinsTheSolutionWhenFirstNeededAndFollowsItsClosingAndOpening()
        {
            SitedPackage.Load();
            if (Host.Solution.IsOpen) Host.Solution.CloseSolutionElement(0, null, 0);
            var project = HostService<IDebugProject>() as IVsProject;
            Assert.True(Host.Solution.IsOpen); // a temporary solution holds it
            Assert.Contains((IVsHierarchy)project, Host.Solution.Projects);

            // The claim and the open stop at hidden format strings (DebugProject.cs:199 and :264).
            string routine = new Moniker(Moniker.SPType, "DEPT_STATS", "DB2ADMIN", "DEPT_STATS", ConnectionString, "IBM.Data.DB2", "DB2ADMIN", "").ToString();
            int found; uint item; Guid view = VSConstants.LOGVIEWID_Debugging; IVsWindowFrame frame;
            // Only the throw and the method named in its stack trace are checked; found, item and
            // frame are never read.
            Assert.Contains("IsDocumentInProject", Assert.Throws<ArgumentNullException>(() => project.IsDocumentInProject(routine, out found, new VSDOCUMENTPRIORITY[1], out item)).StackTrace);
            Assert.Contains("OpenItem", Assert.Throws<ArgumentNullException>(() => project.OpenItem(1, ref view, IntPtr.Zero, out frame)).StackTrace);

            Host.Solution.CloseSolutionElement(0, null, 0);
            // The project must follow the solution's closing and opening without being requested
            // again.
            Assert.DoesNotContain((IVsHierarchy)project, Host.Solution.Projects);
            Host.Solution.CreateSolution("/tmp", "other", 0);
            Assert.Contains((IVsHierarchy)project, Host.Solution.Projects);
        }
    }
}
