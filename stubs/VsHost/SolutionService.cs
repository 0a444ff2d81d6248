// Stands in for Visual Studio's SVsSolution (members the package calls only): whether a solution is open, a
// temporary solution, virtual projects, projects opened from their files, solution events, closing, saving and
// reloading elements (the solution as the projects' parent hierarchy, IVsPersistHierarchyItem2).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VsHost
{
    /// <summary>
    /// The solution lives only in memory: no solution file is read or written, and the project
    /// list, event sinks and selection change directly as projects open, reload and close.
    /// </summary>
    sealed class Solution
    {
        public bool IsOpen;
        public string Name = "";
        public readonly List<IVsHierarchy> Projects = new List<IVsHierarchy>();
        readonly Dictionary<uint, IVsSolutionEvents> sinks = new Dictionary<uint, IVsSolutionEvents>();
        uint nextCookie = 1;
        uint nextItem = 1;
        object hierarchyFace;

        // The solution node: the parent hierarchy of its projects.
        public object HierarchyFace { get { return hierarchyFace ?? (hierarchyFace = ComFace.Of(this, typeof(IVsHierarchy), typeof(IVsPersistHierarchyItem2))); } }

        // File > Open > Project: a solution holding it is opened first if none is; the project becomes the selection.
        public HostProject OpenProject(string file)
        {
            if (!IsOpen) CreateSolution(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file)), System.IO.Path.GetFileNameWithoutExtension(file), 0);
            HostProject project = Projects.Select(Project).FirstOrDefault(p => p != null && p.FileName == System.IO.Path.GetFullPath(file));
            if (project == null)
            {
                project = new HostProject(file, nextItem++);
                Projects.Add((IVsHierarchy)project.Hierarchy);
                Each(s => s.OnAfterOpenProject((IVsHierarchy)project.Hierarchy, 0));
            }
            Host.Selection.Hierarchy = (IVsHierarchy)project.Hierarchy;
            Host.Selection.ItemId = VSConstants.VSITEMID_ROOT;
            return project;
        }

        public HostProject Project(IVsHierarchy hierarchy) { return ComFace.TargetOf(hierarchy) as HostProject; }

        // The project shown first in Solution Explorer (and its startup project).
        public HostProject StartupProject { get { return Projects.Select(Project).FirstOrDefault(p => p != null); } }

        // The project is unloaded and opened again from its file.
        public int ReloadItem(uint itemid, uint reserved)
        {
            HostProject old = Projects.Select(Project).FirstOrDefault(p => p != null && p.ItemId == itemid);
            if (old == null) return VSConstants.E_INVALIDARG;
            Each(s => s.OnBeforeUnloadProject((IVsHierarchy)old.Hierarchy, null));
            old.Close();
            var project = new HostProject(old.FileName, itemid);
            Projects[Projects.IndexOf((IVsHierarchy)old.Hierarchy)] = (IVsHierarchy)project.Hierarchy;
            if (Host.Selection.Hierarchy == old.Hierarchy) Host.Selection.Hierarchy = (IVsHierarchy)project.Hierarchy;
            Host.Say("solution", "reloaded " + project.Name);
            Each(s => s.OnAfterLoadProject(null, (IVsHierarchy)project.Hierarchy));
            return 0;
        }

        public int GetProperty(int propid, out object value)
        {
            value = null;
            // Only VSPROPID_IsSolutionOpen is answered, and every other property gives E_NOTIMPL,
            // unlike Visual Studio's solution, which supplies many __VSPROPID values.
            if (propid != (int)__VSPROPID.VSPROPID_IsSolutionOpen) return VSConstants.E_NOTIMPL;
            value = IsOpen;
            return 0;
        }

        public int CreateSolution(string location, string name, uint flags)
        {
            if (IsOpen) CloseSolutionElement(0, null, 0);
            IsOpen = true;
            Name = name;
            Host.Say("solution", "created '" + name + "' at '" + location + "' flags " + (__VSCREATESOLUTIONFLAGS)flags);
            Each(s => s.OnAfterOpenSolution(null, 1));
            return 0;
        }

        public int AddVirtualProject(IVsHierarchy hierarchy, uint flags)
        {
            if (!IsOpen) return VSConstants.E_UNEXPECTED;
            Projects.Add(hierarchy);
            Host.Say("solution", "virtual project added: " + Caption(hierarchy));
            Each(s => s.OnAfterOpenProject(hierarchy, 1));
            return 0;
        }

        public int RemoveVirtualProject(IVsHierarchy hierarchy, uint flags)
        {
            if (!Projects.Contains(hierarchy)) return VSConstants.E_INVALIDARG;
            Each(s => s.OnBeforeCloseProject(hierarchy, 1));
            Project(hierarchy)?.Close();
            Projects.Remove(hierarchy);
            Host.Say("solution", "virtual project removed: " + Caption(hierarchy));
            return 0;
        }

        public int AdviseSolutionEvents(IVsSolutionEvents sink, out uint cookie)
        {
            sinks[cookie = nextCookie++] = sink;
            return 0;
        }

        public int UnadviseSolutionEvents(uint cookie) { return sinks.Remove(cookie) ? 0 : VSConstants.E_INVALIDARG; }

        // No hierarchy = the whole solution.
        public int CloseSolutionElement(uint options, IVsHierarchy hierarchy, uint docCookie)
        {
            if (hierarchy != null) return RemoveVirtualProject(hierarchy, 0);
            // The options and docCookie are ignored, so the solution closes without any save
            // prompt whatever the options ask, unlike Visual Studio.
            if (!IsOpen) return 0;
            Each(s => s.OnBeforeCloseSolution(null));
            foreach (IVsHierarchy p in Projects.ToList()) Each(s => s.OnBeforeCloseProject(p, 0));
            foreach (HostProject p in Projects.Select(Project).Where(p => p != null)) p.Close();
            if (Host.Selection.Hierarchy != null && Project(Host.Selection.Hierarchy) != null) Host.Selection.Hierarchy = null;
            Projects.Clear();
            IsOpen = false;
            Host.Say("solution", "closed '" + Name + "'");
            Each(s => s.OnAfterCloseSolution(null));
            return 0;
        }

        public int SaveSolutionElement(uint options, IVsHierarchy hierarchy, uint docCookie)
        {
            // Apart from being logged, the options change nothing, and the solution file itself is
            // never written, unlike Visual Studio. Only projects of this host's own are saved.
            Host.Say("solution", "saved " + (hierarchy == null ? "solution '" + Name + "'" : Caption(hierarchy)) + " options " + (__VSSLNSAVEOPTIONS)options);
            foreach (HostProject p in (hierarchy == null ? Projects : new List<IVsHierarchy> { hierarchy }).Select(Project).Where(p => p != null))
                try
                {
                    p.Save();
                }
                catch (Exception e) // a flavour's failure reaches the caller as the HRESULT it became at the COM boundary
                {
                    Host.Say("solution", "saving " + p.Name + " failed: " + e.Message);
                    return System.Runtime.InteropServices.Marshal.GetHRForException(e);
                }
            return 0;
        }

        void Each(Func<IVsSolutionEvents, int> call)
        {
            foreach (IVsSolutionEvents sink in sinks.Values.ToList()) call(sink);
        }

        static string Caption(IVsHierarchy hierarchy)
        {
            object caption;
            return hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_Caption, out caption) == 0 ? caption + "" : hierarchy.GetType().Name;
        }
    }
}
