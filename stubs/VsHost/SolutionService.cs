// Stands in for Visual Studio's SVsSolution (members the package calls only): whether a solution is open, a
// temporary solution, virtual projects, solution events, closing and saving elements.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VsHost
{
    sealed class Solution
    {
        public bool IsOpen;
        public string Name = "";
        public readonly List<IVsHierarchy> Projects = new List<IVsHierarchy>();
        readonly Dictionary<uint, IVsSolutionEvents> sinks = new Dictionary<uint, IVsSolutionEvents>();
        uint nextCookie = 1;

        public int GetProperty(int propid, out object value)
        {
            value = null;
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
            if (!IsOpen) return 0;
            Each(s => s.OnBeforeCloseSolution(null));
            foreach (IVsHierarchy p in Projects.ToList()) Each(s => s.OnBeforeCloseProject(p, 0));
            Projects.Clear();
            IsOpen = false;
            Host.Say("solution", "closed '" + Name + "'");
            Each(s => s.OnAfterCloseSolution(null));
            return 0;
        }

        public int SaveSolutionElement(uint options, IVsHierarchy hierarchy, uint docCookie)
        {
            Host.Say("solution", "saved " + (hierarchy == null ? "solution '" + Name + "'" : Caption(hierarchy)) + " options " + (__VSSLNSAVEOPTIONS)options);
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
