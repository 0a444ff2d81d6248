/*
 * Acts as the project factory by creating a native COM object registered under the same CLSID as
 * this class. It forwards every IVsProjectFactory and IVsAggregatableProjectFactoryCorrected call
 * to that object. The constructor creates the object through the shell's local registry, hands it
 * the DebuggerPackage and caches the two interfaces. Dispose releases those runtime wrappers.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;

namespace IBM.Data.Tools.Debugger
{
    // Allows us to contain the project factory.
    [ComVisible(false)]
    [Guid(DebuggerGuids.ProjectFactory)]
    public class ProjectFactoryWrapper : 
        IVsProjectFactory,
        IVsAggregatableProjectFactoryCorrected,
        IDisposable
    {
        /// <summary>
        /// Both fields come from casts of the same wrapped COM object in the constructor.
        /// </summary>
        IVsProjectFactory internalFactory;
        IVsAggregatableProjectFactoryCorrected internalAggregatableFactory;

        public ProjectFactoryWrapper(DebuggerPackage pkg)
        {
            // The same GUID as the class attribute, looked up in the shell's local registry to
            // create the native factory.
            Guid clsid = new Guid(DebuggerGuids.ProjectFactory);
            Guid riid = VSConstants.IID_IUnknown;
            uint ctx = (uint)CLSCTX.CLSCTX_INPROC_SERVER;
            IntPtr ptr = IntPtr.Zero;

            // Ask the native QI to create the project and query for needed interfaces.
            ILocalRegistryCorrected reg = (ILocalRegistryCorrected)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SLocalRegistry));
            // Without the local registry service no factory can be created, so construction fails
            // immediately.
            if (reg == null) throw new InvalidOperationException();
            // Requests IUnknown in-process; a failing HRESULT becomes an exception instead of
            // continuing with a zero ptr.
            ErrorHandler.ThrowOnFailure(reg.CreateInstance(clsid, IntPtr.Zero, ref riid, ctx, out ptr));

            

            // Get the project factory.
            object ptrObject = Marshal.GetObjectForIUnknown(ptr);
            // The native object must implement IDebugProjectFactoryInit for the Init call below to
            // succeed.
            IDebugProjectFactoryInit init = ptrObject as IDebugProjectFactoryInit;

            // Give the factory a reference to the surrounding DebuggerPackage.
            init.Init(pkg);
            

            // Retreive the interfaces we expect the factory to implement.
            internalAggregatableFactory = ptrObject as IVsAggregatableProjectFactoryCorrected;
            // The forwarding methods call through these fields without checks, so the object must
            // implement both interfaces.
            internalFactory = ptrObject as IVsProjectFactory;

            // The runtime wrapper holds its own reference, so the reference returned by
            // CreateInstance is released here.
            Marshal.Release(ptr);
        }

        /// <summary>
        /// Each member forwards its arguments unchanged and returns the inner factory's HRESULT.
        /// </summary>
        public int GetAggregateProjectType(string fileName, out string projectTypeGuid)
        {
            return internalAggregatableFactory.GetAggregateProjectType(fileName, out projectTypeGuid);
        }

        public int PreCreateForOuter(IntPtr outerProjectIUnknown, out IntPtr projectIUnknown)
        {
            return internalAggregatableFactory.PreCreateForOuter(outerProjectIUnknown, out projectIUnknown);
        }

        public int CanCreateProject(string pszFilename, uint grfCreateFlags, out int pfCanCreate)
        {
            return internalFactory.CanCreateProject(pszFilename, grfCreateFlags, out pfCanCreate);
        }

        public int Close()
        {
            return internalFactory.Close();
        }

        public int CreateProject(string pszFilename, string pszLocation, string pszName, uint grfCreateFlags, ref Guid iidProject, out IntPtr ppvProject, out int pfCanceled)
        {
            return internalFactory.CreateProject(pszFilename, pszLocation, pszName, grfCreateFlags, ref iidProject, out ppvProject, out pfCanceled);
        }

        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            return internalFactory.SetSite(psp);
        }

        /// <summary>
        /// Releases the runtime wrappers and clears the fields. A second Dispose then does nothing,
        /// and any forwarding call after Dispose fails on the null field.
        /// </summary>
        public void Dispose()
        {
            if (internalFactory != null)
            {
                if (Marshal.IsComObject(internalFactory))
                    Marshal.ReleaseComObject(internalFactory);
                internalFactory = null;
            }

            if (internalAggregatableFactory != null)
            {
                if (Marshal.IsComObject(internalAggregatableFactory))
                    Marshal.ReleaseComObject(internalAggregatableFactory);
                internalAggregatableFactory = null;
            }
        }
    }
}
