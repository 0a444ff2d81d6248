// Stands in for Visual Studio's shell services: SVsActivityLog, SVsShell, SLocalRegistry, SVsRegisterProjectTypes,
// SVsTaskSchedulerService and EnvDTE's IVsExtensibility (members the package and the MPF Package class call only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;

namespace VsHost
{
    /// <summary>
    /// Shell state lives only in memory: a package can load only after Install was given its type,
    /// and activity-log entries are only listed and printed. Where a member does less than Visual
    /// Studio does, a comment says so.
    /// </summary>
    sealed class ActivityLog
    {
        public readonly List<string> Entries = new List<string>();

        public int LogEntry(uint actType, string source, string description)
        {
            Entries.Add(source + ": " + description);
            Host.Say("activitylog", (__ACTIVITYLOG_ENTRYTYPE)actType + " " + source + ": " + description);
            return 0;
        }
    }

    sealed class Shell
    {
        readonly Dictionary<int, object> properties = new Dictionary<int, object>
        {
            { (int)__VSSPROPID.VSSPROPID_IsInCommandLineMode, false },
            { (int)__VSSPROPID.VSSPROPID_Zombie, false },
            { (int)__VSSPROPID6.VSSPROPID_ShutdownStarted, false },
        };
        readonly Dictionary<uint, IVsShellPropertyEvents> sinks = new Dictionary<uint, IVsShellPropertyEvents>();
        readonly Dictionary<Guid, Type> installed = new Dictionary<Guid, Type>();
        readonly Dictionary<Guid, IVsPackage> loaded = new Dictionary<Guid, IVsPackage>();
        uint nextCookie = 1;

        // A package VS knows of (its pkgdef): loaded on demand by LoadPackage.
        public void Install(Type packageType) { installed[packageType.GUID] = packageType; }

        public int GetProperty(int propid, out object value)
        {
            // Only the three properties seeded above are known, and any other id gives
            // E_INVALIDARG, where Visual Studio's shell answers many more __VSSPROPID values.
            return properties.TryGetValue(propid, out value) ? 0 : unchecked((int)0x80070057); // E_INVALIDARG
        }

        public int SetProperty(int propid, object value)
        {
            properties[propid] = value;
            foreach (IVsShellPropertyEvents sink in sinks.Values.ToList()) sink.OnShellPropertyChange(propid, value);
            return 0;
        }

        public int AdviseShellPropertyChanges(IVsShellPropertyEvents sink, out uint cookie)
        {
            sinks[cookie = nextCookie++] = sink;
            return 0;
        }

        public int UnadviseShellPropertyChanges(uint cookie) { return sinks.Remove(cookie) ? 0 : unchecked((int)0x80070057); }

        public int IsPackageLoaded(ref Guid guid, out IVsPackage package)
        {
            return loaded.TryGetValue(guid, out package) ? 0 : 1;
        }

        public int LoadPackage(ref Guid guid, out IVsPackage package)
        {
            Type type;
            if (loaded.TryGetValue(guid, out package)) return 0;
            // A package is found only among the types passed to Install, and its COM classes are
            // registered from the type's attributes and exported types, not read from the registry
            // as in Visual Studio.
            if (!installed.TryGetValue(guid, out type))
            {
                Host.Say("shell", "LoadPackage " + guid.ToString("B") + ": no such package installed");
                return unchecked((int)0x80004005); // E_FAIL
            }
            Host.Say("shell", "loading package " + type.FullName);
            foreach (var o in type.GetCustomAttributes<Microsoft.VisualStudio.Shell.ProvideObjectAttribute>())
            {
                Type objectType = o.ObjectType;
                Host.RegisterClass(objectType.GUID, () => Activator.CreateInstance(objectType));
            }
            foreach (var f in type.GetCustomAttributes<Microsoft.VisualStudio.Shell.ProvideProjectFactoryAttribute>())
            {
                Type factoryType = f.FactoryType;
                Host.RegisterClass(factoryType.GUID, () => Activator.CreateInstance(factoryType));
            }
            // What regasm registered for the package's assembly: its public COM-visible classes (e.g. the custom viewer).
            foreach (Type c in type.Assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null
                && t.GetCustomAttribute<ComVisibleAttribute>()?.Value == true && t.GetCustomAttribute<GuidAttribute>() != null))
                if (!Host.IsRegistered(c.GUID)) Host.RegisterClass(c.GUID, () => Activator.CreateInstance(c));
            package = (IVsPackage)Activator.CreateInstance(type);
            loaded[guid] = package;
            int hr = package.SetSite(Host.Services);
            if (hr < 0) loaded.Remove(guid);
            return hr;
        }

        // VS loads the package that registered a project type when a project of that type opens.
        public bool LoadPackageForProjectType(Guid projectType)
        {
            foreach (Type type in installed.Values.Where(t => t.GetCustomAttributes<Microsoft.VisualStudio.Shell.ProvideProjectFactoryAttribute>().Any(f => f.FactoryType.GUID == projectType)))
            {
                Guid guid = type.GUID;
                IVsPackage package;
                return LoadPackage(ref guid, out package) == 0;
            }
            return false;
        }

        // A managed package's strings are its own resources (UseManagedResourcesOnly), keyed by the resource number.
        public int LoadPackageString(ref Guid guid, uint resid, out string text)
        {
            Type type;
            text = null;
            if (!installed.TryGetValue(guid, out type)) return unchecked((int)0x80004005);
            Assembly assembly = type.Assembly;
            foreach (string name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".resources")))
            {
                text = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly).GetString(resid.ToString());
                if (text != null) return 0;
            }
            Host.Say("shell", "LoadPackageString " + resid + ": not in the package's resources");
            return unchecked((int)0x80004005);
        }
    }

    // Services a package offers to everybody (AddService with promote): queries for them go to the package.
    sealed class Proffer
    {
        readonly Dictionary<uint, KeyValuePair<Guid, Microsoft.VisualStudio.OLE.Interop.IServiceProvider>> proffered =
            new Dictionary<uint, KeyValuePair<Guid, Microsoft.VisualStudio.OLE.Interop.IServiceProvider>>();
        uint nextCookie = 1;

        public int ProfferService(ref Guid service, Microsoft.VisualStudio.OLE.Interop.IServiceProvider provider, out uint cookie)
        {
            proffered[cookie = nextCookie++] = new KeyValuePair<Guid, Microsoft.VisualStudio.OLE.Interop.IServiceProvider>(service, provider);
            Host.Say("proffer", "service offered " + Host.NameOf(service));
            return 0;
        }

        public int RevokeService(uint cookie)
        {
            if (!proffered.ContainsKey(cookie)) return unchecked((int)0x80070057);
            Host.Say("proffer", "service revoked " + Host.NameOf(proffered[cookie].Key));
            proffered.Remove(cookie);
            return 0;
        }

        public Microsoft.VisualStudio.OLE.Interop.IServiceProvider Provider(Guid service)
        {
            return proffered.Values.Where(p => p.Key == service).Select(p => p.Value).FirstOrDefault();
        }
    }

    sealed class LocalRegistry
    {
        public int CreateInstance(Guid clsid, object outer, ref Guid riid, uint flags, out IntPtr ppv)
        {
            // The outer, riid and flags arguments are ignored, and on success ppv is the object's
            // IUnknown pointer. Visual Studio's ILocalRegistry.CreateInstance hands back the
            // interface that riid names and honours aggregation.
            ppv = IntPtr.Zero;
            object o = Host.CreateClass(clsid);
            if (o == null)
            {
                Host.Say("localregistry", "class not registered " + clsid.ToString("B"));
                return unchecked((int)0x80040154); // REGDB_E_CLASSNOTREG
            }
            ppv = Marshal.GetIUnknownForObject(o);
            return 0;
        }
    }

    sealed class RegisterProjectTypes
    {
        public readonly Dictionary<uint, KeyValuePair<Guid, IVsProjectFactory>> Factories = new Dictionary<uint, KeyValuePair<Guid, IVsProjectFactory>>();
        uint nextCookie = 1;

        public int RegisterProjectType(ref Guid projectType, IVsProjectFactory factory, out uint cookie)
        {
            Factories[cookie = nextCookie++] = new KeyValuePair<Guid, IVsProjectFactory>(projectType, factory);
            Host.Say("projecttypes", "registered " + projectType.ToString("B"));
            return 0;
        }

        public IVsProjectFactory Find(Guid projectType)
        {
            return Factories.Values.Where(f => f.Key == projectType).Select(f => f.Value).FirstOrDefault();
        }

        public int UnregisterProjectType(uint cookie)
        {
            KeyValuePair<Guid, IVsProjectFactory> entry;
            if (!Factories.TryGetValue(cookie, out entry)) return unchecked((int)0x80070057);
            Factories.Remove(cookie);
            Host.Say("projecttypes", "unregistered " + entry.Key.ToString("B"));
            return 0;
        }
    }

    sealed class TaskSchedulerService
    {
        // Made on the host's main (UI) thread, whose WinForms synchronization context runs the UI work.
        readonly JoinableTaskContext context = new JoinableTaskContext(Thread.CurrentThread, SynchronizationContext.Current);

        public object GetAsyncTaskContext() { return context; }
    }

    sealed class Extensibility
    {
        public int Depth; // > 0 while the host is inside an automation call

        public int IsInAutomationFunction() { return Depth > 0 ? 1 : 0; }
    }
}
