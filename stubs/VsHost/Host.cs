// Stands in for Visual Studio's global service provider (SVsServiceProvider) and local registry of COM classes;
// Server Explorer's data services come from Microsoft.VisualStudio.Data beside the exe.
// Each service is a plain class holding only the members the package calls; ComFace hands it out under the
// service's COM interfaces and reports any other member the package reaches for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace VsHost
{
    static class Host
    {
        static readonly Dictionary<Guid, object> services = new Dictionary<Guid, object>();
        static readonly Dictionary<Guid, Func<object>> classes = new Dictionary<Guid, Func<object>>();
        static readonly Dictionary<Guid, Type> fresh = new Dictionary<Guid, Type>();

        public static readonly ServiceProvider Services = new ServiceProvider();
        public static Form MainWindow;

        public static void Say(string who, string text) { Console.WriteLine("[" + who + "] " + text); }

        // The services, as the host sees them.
        public static Shell Shell;
        public static UIShell UIShell;
        public static Solution Solution;
        public static OutputWindow OutputWindow;
        public static Statusbar Statusbar;
        public static VsDebugger Debugger;
        public static Dte Dte;
        public static Extensibility Extensibility;
        public static Proffer Proffered;
        public static MonitorSelection Selection;
        public static RegisterProjectTypes ProjectTypes;

        public static void Start()
        {
            MainWindow = new Form { Text = "VsHost" };
            AddService(new ActivityLog(), typeof(SVsActivityLog), typeof(IVsActivityLog));
            AddService(Shell = new Shell(), typeof(SVsShell), typeof(IVsShell));
            AddService(new LocalRegistry(), typeof(SLocalRegistry), typeof(ILocalRegistry));
            AddService(ProjectTypes = new RegisterProjectTypes(), typeof(SVsRegisterProjectTypes), typeof(IVsRegisterProjectTypes));
            AddService(new TaskSchedulerService(), typeof(SVsTaskSchedulerService), typeof(IVsTaskSchedulerService), typeof(IVsTaskSchedulerService2));
            AddService(Extensibility = new Extensibility(), typeof(EnvDTE.IVsExtensibility));
            AddService(UIShell = new UIShell(), typeof(SVsUIShell), typeof(IVsUIShell));
            AddService(Solution = new Solution(), typeof(SVsSolution), typeof(IVsSolution));
            AddService(OutputWindow = new OutputWindow(), typeof(SVsOutputWindow), typeof(IVsOutputWindow));
            AddService(Statusbar = new Statusbar(), typeof(SVsStatusbar), typeof(IVsStatusbar));
            AddService(Selection = new MonitorSelection(), typeof(SVsShellMonitorSelection), typeof(IVsMonitorSelection));
            AddService(Debugger = new VsDebugger(), typeof(SVsShellDebugger), typeof(IVsDebugger), typeof(IVsDebugger2));
            AddService(new DebuggableProtocol(), typeof(SVsDebuggableProtocol), typeof(IVsDebuggableProtocol));
            AddService(Proffered = new Proffer(), typeof(SProfferService), typeof(IProfferService));
            AddService(Dte = new Dte(), typeof(SDTE), typeof(EnvDTE._DTE), typeof(EnvDTE.DTE));
            // Server Explorer's data services (Microsoft.VisualStudio.Data beside the exe), made afresh for each
            // request so that they show the connections file as it is then.
            foreach (string name in new[] { "DataExplorerConnectionManager", "DataProviderManager", "DataConnectionFactory" })
            {
                Type type = Type.GetType("Microsoft.VisualStudio.Data." + name + ", Microsoft.VisualStudio.Data", true);
                fresh[type.GUID] = type;
            }
        }

        // Offers 'service' under every key given (a service type such as SVsShell, and its interfaces), as those interfaces.
        static void AddService(object service, params Type[] keys)
        {
            object face = ComFace.Of(service, keys.Where(k => k.IsInterface).ToArray());
            foreach (Type key in keys) services[key.GUID] = face;
        }

        // What VS's local registry knows: CLSID -> creator. The package's [ProvideObject] types come in at load;
        // a class registered by its own installer (e.g. the project-subtype factory) is added here by the caller.
        public static void RegisterClass(Guid clsid, Func<object> create) { classes[clsid] = create; }

        public static bool IsRegistered(Guid clsid) { return classes.ContainsKey(clsid); }

        public static object CreateClass(Guid clsid)
        {
            Func<object> create;
            return classes.TryGetValue(clsid, out create) ? create() : null;
        }

        internal static object Find(Guid key)
        {
            object s;
            Type type;
            if (!services.TryGetValue(key, out s) && fresh.TryGetValue(key, out type)) s = Activator.CreateInstance(type);
            return s;
        }

        // The name of the service interface with this GUID, for what the host prints.
        public static string NameOf(Guid guid)
        {
            Type type = new[] { typeof(IVsShell), typeof(EnvDTE._DTE) }
                .SelectMany(a => a.Assembly.GetExportedTypes()).FirstOrDefault(t => t.IsInterface && t.GUID == guid);
            return type == null ? guid.ToString("B") : type.Name;
        }
    }

    // OLE IServiceProvider the package is sited with.
    sealed class ServiceProvider : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
    {
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            object service = Host.Find(guidService);
            var provider = Host.Proffered.Provider(guidService);
            if (service == null && provider != null) return provider.QueryService(ref guidService, ref riid, out ppvObject);
            if (service == null)
            {
                Host.Say("host", "no service " + Host.NameOf(guidService));
                return unchecked((int)0x80004002); // E_NOINTERFACE
            }
            ppvObject = Marshal.GetIUnknownForObject(service);
            return 0;
        }
    }

    // Hands a plain object out as the given COM interfaces: each call goes to the object's member of the same
    // name and parameter count. A member it lacks answers E_NOTIMPL (HRESULT methods) or throws, and is reported.
    sealed class ComFace : RealProxy, IRemotingTypeInfo
    {
        readonly object target;
        readonly Type[] faces;

        ComFace(object target, Type[] faces) : base(typeof(MarshalByRefObject))
        {
            this.target = target;
            this.faces = faces;
        }

        public static object Of(object target, params Type[] faces) { return new ComFace(target, faces).GetTransparentProxy(); }

        // The plain object behind a face (the object itself if it is none).
        public static object TargetOf(object o)
        {
            var face = RemotingServices.IsTransparentProxy(o) ? RemotingServices.GetRealProxy(o) as ComFace : null;
            return face == null ? o : face.target;
        }

        public string TypeName { get; set; }

        // An interface of the same IID counts as the same interface (the package declares corrected copies).
        public bool CanCastTo(Type t, object o)
        {
            return t.IsInstanceOfType(target)
                || faces.Any(f => t.IsAssignableFrom(f) || (t.IsInterface && t.GUID != Guid.Empty && t.GUID == f.GUID));
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            if (method.DeclaringType == typeof(object) && method.Name == "Equals") // a face is equal to itself
                return new ReturnMessage(TargetOf(args[0]) == target, args, args.Length, call.LogicalCallContext, call);
            MethodInfo impl = method.DeclaringType == typeof(object) ? method
                : target.GetType().GetMethods().FirstOrDefault(m => m.Name == method.Name && m.GetParameters().Length == args.Length);
            if (impl == null)
            {
                Host.Say("host", "not implemented: " + method.DeclaringType.Name + "." + method.Name);
                if (method.ReturnType == typeof(int))
                    return new ReturnMessage(unchecked((int)0x80004001), args, args.Length, call.LogicalCallContext, call);
                return new ReturnMessage(new NotImplementedException(method.DeclaringType.Name + "." + method.Name), call);
            }
            try
            {
                object result = impl.Invoke(target, args);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }
}
