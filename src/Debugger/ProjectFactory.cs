/*
 * Supplies the project-subtype factory and the flavour object it builds for aggregated Visual
 * Studio projects. The factory takes part only through aggregation: CanCreateProject always
 * answers no and CreateProject returns E_NOTIMPL, while PreCreateForOuter hands out a new
 * ProjectFlavor. That flavour gets the inner project through SetInnerProject, sends the aggregate
 * type-GUID list to it, and wraps each configuration in a DebuggerLauncherCfg. Init must run first
 * so the factory holds the package.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace IBM.Data.Tools.Debugger
{
    /// <summary>
    /// The project-subtype factory that ProjectFactoryWrapper creates through the local registry: for a project whose
    /// type GUIDs name the subtype, it gives the flavour that hands each configuration a DebuggerLauncherCfg.
    /// </summary>
    [ComVisible(true)]
    [Guid(DebuggerGuids.ProjectFactory)]
    public class ProjectFactory : IDebugProjectFactoryInit, IVsProjectFactory, IVsAggregatableProjectFactoryCorrected
    {
        private IDebugPackage m_package;

        /// <summary>
        /// Called through IDebugProjectFactoryInit after the factory is created; a repeated call
        /// replaces the stored package.
        /// </summary>
        public void Init(IDebugPackage package)
        {
            m_package = package;
        }

        public int CanCreateProject(string pszFilename, uint grfCreateFlags, out int pfCanCreate)
        {
            // A subtype only flavours the projects of its base project type.
            pfCanCreate = 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Fails with E_NOTIMPL and a zero pointer, so a request to create a project on its own
        /// produces nothing; projects come only through PreCreateForOuter.
        /// </summary>
        public int CreateProject(string pszFilename, string pszLocation, string pszName, uint grfCreateFlags, ref Guid iidProject, out IntPtr ppvProject, out int pfCanceled)
        {
            ppvProject = IntPtr.Zero;
            pfCanceled = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            return VSConstants.S_OK;
        }

        public int Close()
        {
            return VSConstants.S_OK;
        }

        public int GetAggregateProjectType(string fileName, out string projectTypeGuid)
        {
            projectTypeGuid = null;
            return VSConstants.E_NOTIMPL;
        }

        public int PreCreateForOuter(IntPtr outerProjectIUnknown, out IntPtr projectIUnknown)
        {
            // Each aggregated project gets its own flavour, returned as an AddRef'd IUnknown that
            // the caller owns; the outer project's pointer is not kept.
            projectIUnknown = Marshal.GetIUnknownForObject(new ProjectFlavor());
            return VSConstants.S_OK;
        }

        /// <summary>The subtype's part of an aggregated project.</summary>
        private class ProjectFlavor : IVsAggregatableProjectCorrected, IVsProjectFlavorCfgProvider
        {
            /// <summary>
            /// Set by SetInnerProject; the GUID accessors and CreateProjectFlavorCfg all go through
            /// it, so calling them before SetInnerProject dereferences null.
            /// </summary>
            private object m_inner;

            public int SetInnerProject(IntPtr punkInnerIUnknown)
            {
                m_inner = Marshal.GetObjectForIUnknown(punkInnerIUnknown);
                return VSConstants.S_OK;
            }

            public int InitializeForOuter(string pszFilename, string pszLocation, string pszName, uint grfCreateFlags, ref Guid iidProject, out IntPtr ppvProject, out int pfCanceled)
            {
                pfCanceled = 0;
                // Returns this flavour's own IUnknown as the created project.
                ppvProject = Marshal.GetIUnknownForObject(this);
                return VSConstants.S_OK;
            }

            public int OnAggregationComplete()
            {
                return VSConstants.S_OK;
            }

            public int GetAggregateProjectTypeGuids(out string pbstrProjTypeGuids)
            {
                // The flavour keeps no GUID list of its own; both accessors delegate to the inner
                // project, and the cast throws InvalidCastException if it lacks
                // IVsAggregatableProjectCorrected.
                return ((IVsAggregatableProjectCorrected)m_inner).GetAggregateProjectTypeGuids(out pbstrProjTypeGuids);
            }

            public int SetAggregateProjectTypeGuids(string lpstrProjTypeGuids)
            {
                return ((IVsAggregatableProjectCorrected)m_inner).SetAggregateProjectTypeGuids(lpstrProjTypeGuids);
            }

            public int CreateProjectFlavorCfg(IVsCfg pBaseProjectCfg, out IVsProjectFlavorCfg ppFlavorCfg)
            {
                IVsProjectFlavorCfg innerCfg = null;
                // If the inner project provides no flavour configurations, innerCfg stays null and
                // the launcher configuration wraps only the base configuration.
                IVsProjectFlavorCfgProvider innerProvider = m_inner as IVsProjectFlavorCfgProvider;
                if (innerProvider != null)
                    ErrorHandler.ThrowOnFailure(innerProvider.CreateProjectFlavorCfg(pBaseProjectCfg, out innerCfg));
                ppFlavorCfg = new DebuggerLauncherCfg(pBaseProjectCfg, innerCfg);
                return VSConstants.S_OK;
            }
        }
    }
}
