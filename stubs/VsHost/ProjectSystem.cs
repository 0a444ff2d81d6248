// Stands in for Visual Studio's project system: a project opened from an MSBuild-style project file (and the
// user file beside it) as a hierarchy, its automation object (EnvDTE Project: globals, configurations and their
// properties, Save), its configurations (IVsCfg, IVsDebuggableProjectCfg, IVsCfgBrowseObject) and the aggregation
// of the project subtypes its ProjectTypeGuids name (IVsAggregatableProjectFactory/-Project, project-flavour
// configurations persisted through IPersistXMLFragment). Members the package calls only; each answers from the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VsHost
{
    // VS's IVsAggregatableProject; declared here with the IID the package's own declaration uses.
    [ComImport, Guid("ffb2e715-7312-4b93-83d7-d37bcc561c90"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IVsAggregatableProject
    {
        [PreserveSig] int SetInnerProject(IntPtr inner);
        [PreserveSig] int InitializeForOuter([MarshalAs(UnmanagedType.LPWStr)] string file, [MarshalAs(UnmanagedType.LPWStr)] string location, [MarshalAs(UnmanagedType.LPWStr)] string name, uint flags, ref Guid iid, out IntPtr project, out int canceled);
        [PreserveSig] int OnAggregationComplete();
        [PreserveSig] int GetAggregateProjectTypeGuids([MarshalAs(UnmanagedType.BStr)] out string guids);
        [PreserveSig] int SetAggregateProjectTypeGuids([MarshalAs(UnmanagedType.LPWStr)] string guids);
    }

    static class Com
    {
        public static readonly Guid IID_IVsAggregatableProjectFactory = new Guid("44569501-2ad0-4966-9bac-12b799a1ced6");
        public static readonly Guid IID_IVsAggregatableProject = typeof(IVsAggregatableProject).GUID;

        // QueryInterface by IID, then the call: the object may implement its own declaration of the interface.
        public static int Call(object o, Guid iid, string method, params object[] args)
        {
            Type face = o.GetType().GetInterfaces().FirstOrDefault(i => i.GUID == iid);
            if (face == null) throw new InvalidCastException(o.GetType().FullName + " does not implement " + iid.ToString("B"));
            try
            {
                return (int)face.GetMethod(method).Invoke(o, args);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }

    sealed class HostProject
    {
        public readonly string FileName;
        public readonly uint ItemId; // in the solution
        public readonly object Hierarchy, Automation;
        public readonly List<HostConfig> Configs = new List<HostConfig>();
        readonly XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
        readonly XmlDocument user = new XmlDocument { PreserveWhitespace = true };
        readonly List<Guid> flavourTypes = new List<Guid>();
        readonly List<object> flavours = new List<object>(); // innermost first
        internal readonly Dictionary<string, object> Globals = new Dictionary<string, object>();
        internal readonly HashSet<string> Persisted = new HashSet<string>();
        string typeGuids;

        public HostProject(string fileName, uint itemId)
        {
            FileName = Path.GetFullPath(fileName);
            ItemId = itemId;
            doc.Load(FileName);
            if (File.Exists(UserFile)) user.Load(UserFile);
            else user.LoadXml("<Project>\n  <ProjectExtensions>\n    <VisualStudio>\n    </VisualStudio>\n  </ProjectExtensions>\n</Project>");
            Hierarchy = ComFace.Of(this, typeof(IVsHierarchy), typeof(IVsAggregatableProject));
            Automation = ComFace.Of(new DteProject(this), typeof(EnvDTE.Project));
            typeGuids = Property(null, "ProjectTypeGuids") ?? "";
            foreach (XmlAttribute a in Extensions(doc, "UserProperties").SelectMany(e => e.Attributes.Cast<XmlAttribute>()))
            {
                Globals[a.Name] = a.Value;
                Persisted.Add(a.Name);
            }
            foreach (XmlElement group in Elements(doc, "PropertyGroup").Where(g => ConfigName(g) != null))
                Configs.Add(new HostConfig(this, ConfigName(group), group));
            Host.Say("project", "opened " + Name + " (" + FileName + ") types " + typeGuids + ", configurations " + string.Join(", ", Configs.Select(c => c.Name)));
            Aggregate();
            foreach (HostConfig cfg in Configs) LoadFlavourCfg(cfg);
        }

        public string Name { get { return Path.GetFileNameWithoutExtension(FileName); } }
        public string UserFile { get { return FileName + ".user"; } }
        /// <summary>
        /// In this stub the active configuration is always the first configuration group in the
        /// project file. In Visual Studio it is the one chosen in the Configuration Manager.
        /// </summary>
        public HostConfig Active { get { return Configs[0]; } }

        // ProjectTypeGuids lists the subtypes outermost first; the last GUID is the base project type.
        Guid[] TypeGuids { get { return typeGuids.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(g => new Guid(g)).ToArray(); } }

        // As VS does for each subtype, innermost first: PreCreateForOuter, SetInnerProject, InitializeForOuter, OnAggregationComplete.
        void Aggregate()
        {
            object inner = Hierarchy;
            foreach (Guid type in Enumerable.Reverse(TypeGuids).Skip(1))
            {
                IVsProjectFactory factory = Host.ProjectTypes.Find(type);
                if (factory == null && Host.Shell.LoadPackageForProjectType(type)) factory = Host.ProjectTypes.Find(type);
                if (factory == null) throw new InvalidOperationException("project type " + type.ToString("B") + " is not installed");
                var args = new object[] { Marshal.GetIUnknownForObject(Hierarchy), IntPtr.Zero };
                ErrorHandler.ThrowOnFailure(Com.Call(factory, Com.IID_IVsAggregatableProjectFactory, "PreCreateForOuter", args));
                object flavour = Marshal.GetObjectForIUnknown((IntPtr)args[1]);
                ErrorHandler.ThrowOnFailure(Com.Call(flavour, Com.IID_IVsAggregatableProject, "SetInnerProject", Marshal.GetIUnknownForObject(inner)));
                Guid iid = VSConstants.IID_IUnknown;
                args = new object[] { FileName, Path.GetDirectoryName(FileName), Name, (uint)__VSCREATEPROJFLAGS.CPF_OPENFILE, iid, IntPtr.Zero, 0 };
                ErrorHandler.ThrowOnFailure(Com.Call(flavour, Com.IID_IVsAggregatableProject, "InitializeForOuter", args));
                ErrorHandler.ThrowOnFailure(Com.Call(flavour, Com.IID_IVsAggregatableProject, "OnAggregationComplete"));
                Host.Say("project", "subtype " + type.ToString("B") + " aggregated: " + flavour.GetType().FullName);
                flavourTypes.Insert(0, type);
                flavours.Add(flavour);
                inner = flavour;
            }
        }

        // The outermost subtype hands each configuration its flavour configuration, which loads its settings.
        void LoadFlavourCfg(HostConfig cfg)
        {
            var provider = flavours.LastOrDefault() as IVsProjectFlavorCfgProvider;
            if (provider == null) return;
            IVsProjectFlavorCfg flavourCfg;
            ErrorHandler.ThrowOnFailure(provider.CreateProjectFlavorCfg((IVsCfg)cfg.Face, out flavourCfg));
            cfg.Flavour = flavourCfg;
            var persist = flavourCfg as IPersistXMLFragment;
            if (persist == null) return;
            foreach (var storage in new[] { Tuple.Create(doc, _PersistStorageType.PST_PROJECT_FILE), Tuple.Create(user, _PersistStorageType.PST_USER_FILE) })
                foreach (XmlElement e in Extensions(storage.Item1, "FlavorProperties").Where(e => e.GetAttribute("Configuration") == cfg.Name))
                {
                    Guid guid = new Guid(e.GetAttribute("GUID"));
                    ErrorHandler.ThrowOnFailure(persist.Load(ref guid, (uint)storage.Item2, e.InnerXml));
                    Host.Say("project", cfg.Name + ": flavour settings loaded from the " + (storage.Item1 == doc ? "project" : "user") + " file");
                }
        }

        // File > Save: the flavours' settings, the persisted globals and the type GUIDs go into the project file;
        // then, by itself, the user file gets the flavours' per-user settings.
        public void Save()
        {
            foreach (HostConfig cfg in Configs.Where(c => c.Flavour is IPersistXMLFragment))
                foreach (Guid type in flavourTypes) SaveFragment(cfg, type, doc, _PersistStorageType.PST_PROJECT_FILE);
            XmlElement props = Extensions(doc, "UserProperties").FirstOrDefault();
            if (props == null && Persisted.Count > 0) props = (XmlElement)VisualStudio(doc).AppendChild(doc.CreateElement("UserProperties"));
            props?.Attributes.RemoveAll();
            foreach (string name in Persisted) props.SetAttribute(name, Globals[name] + "");
            SetProperty(null, "ProjectTypeGuids", typeGuids);
            doc.Save(FileName);
            Host.Say("project", "saved " + FileName);
            foreach (HostConfig cfg in Configs.Where(c => c.Flavour is IPersistXMLFragment))
                foreach (Guid type in flavourTypes) SaveFragment(cfg, type, user, _PersistStorageType.PST_USER_FILE);
            user.Save(UserFile);
            Host.Say("project", "saved " + Path.GetFileName(UserFile));
        }

        void SaveFragment(HostConfig cfg, Guid type, XmlDocument file, _PersistStorageType storage)
        {
            string fragment;
            int dirty;
            ((IPersistXMLFragment)cfg.Flavour).IsFragmentDirty((uint)storage, out dirty);
            ErrorHandler.ThrowOnFailure(((IPersistXMLFragment)cfg.Flavour).Save(ref type, (uint)storage, out fragment, 1));
            XmlElement e = Extensions(file, "FlavorProperties").FirstOrDefault(x => new Guid(x.GetAttribute("GUID")) == type && x.GetAttribute("Configuration") == cfg.Name);
            if (string.IsNullOrEmpty(fragment))
            {
                e?.ParentNode.RemoveChild(e);
                return;
            }
            if (e == null)
            {
                e = (XmlElement)VisualStudio(file).AppendChild(file.CreateElement("FlavorProperties"));
                e.SetAttribute("GUID", type.ToString("B"));
                e.SetAttribute("Configuration", cfg.Name);
            }
            e.InnerXml = fragment;
            Host.Say("project", cfg.Name + ": " + storage + (dirty != 0 ? " (changed)" : "") + " " + fragment);
        }

        // Before unload or close: each flavour configuration is closed, as VS does.
        public void Close()
        {
            foreach (HostConfig cfg in Configs.Where(c => c.Flavour != null)) cfg.Flavour.Close();
            Host.Say("project", "closed " + Name);
        }

        // IVsHierarchy (root only)
        public int GetProperty(uint itemid, int propid, out object value)
        {
            value = null;
            switch ((__VSHPROPID)propid)
            {
                case __VSHPROPID.VSHPROPID_ExtObject: value = Automation; break;
                case __VSHPROPID.VSHPROPID_Name:
                case __VSHPROPID.VSHPROPID_Caption: value = Name; break;
                case __VSHPROPID.VSHPROPID_ParentHierarchy: value = Host.Solution.HierarchyFace; break;
                case __VSHPROPID.VSHPROPID_ParentHierarchyItemid: value = (int)ItemId; break;
                case __VSHPROPID.VSHPROPID_ProjectDir: value = Path.GetDirectoryName(FileName); break;
                default: return VSConstants.DISP_E_MEMBERNOTFOUND;
            }
            // Only the root item answers, and only for these few properties. A real project
            // hierarchy also answers for its child items and for many more properties.
            return itemid == VSConstants.VSITEMID_ROOT ? 0 : VSConstants.E_INVALIDARG;
        }

        public int GetGuidProperty(uint itemid, int propid, out Guid guid)
        {
            guid = Guid.Empty;
            if (itemid != VSConstants.VSITEMID_ROOT || propid != (int)__VSHPROPID.VSHPROPID_TypeGuid) return VSConstants.DISP_E_MEMBERNOTFOUND;
            guid = TypeGuids.Last();
            return 0;
        }

        // IVsAggregatableProject of the base project
        public int GetAggregateProjectTypeGuids(out string guids)
        {
            guids = typeGuids;
            return 0;
        }

        public int SetAggregateProjectTypeGuids(string guids)
        {
            Host.Say("project", "type GUIDs " + typeGuids + " -> " + guids);
            typeGuids = guids;
            return 0;
        }

        // MSBuild properties: of the unconditioned groups (config == null) or of a configuration's group.
        internal string Property(HostConfig config, string name)
        {
            // A value is the raw text of the last group that sets it, with no MSBuild evaluation.
            // $(...) references stay unexpanded, and no conditioned group is read except the
            // configuration's own. In a real project, MSBuild evaluates the properties first.
            XmlElement e = Groups(config).Select(g => Child(g, name)).LastOrDefault(x => x != null);
            return e == null ? null : e.InnerText;
        }

        internal void SetProperty(HostConfig config, string name, string value)
        {
            XmlElement group = Groups(config).Last();
            (Child(group, name) ?? (XmlElement)group.AppendChild(doc.CreateElement(name, group.NamespaceURI))).InnerText = value;
        }

        internal IEnumerable<string> PropertyNames(HostConfig config)
        {
            return Groups(config).SelectMany(g => g.ChildNodes.OfType<XmlElement>()).Select(e => e.LocalName).Distinct();
        }

        IEnumerable<XmlElement> Groups(HostConfig config)
        {
            return config != null ? new[] { config.Group } : Elements(doc, "PropertyGroup").Where(g => g.GetAttribute("Condition") == "");
        }

        static XmlElement Child(XmlElement parent, string name)
        {
            return parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name);
        }

        static IEnumerable<XmlElement> Elements(XmlDocument file, string name)
        {
            return file.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == name);
        }

        static XmlElement VisualStudio(XmlDocument file)
        {
            XmlElement ext = Elements(file, "ProjectExtensions").FirstOrDefault()
                ?? (XmlElement)file.DocumentElement.AppendChild(file.CreateElement("ProjectExtensions", file.DocumentElement.NamespaceURI));
            return Child(ext, "VisualStudio") ?? (XmlElement)ext.AppendChild(file.CreateElement("VisualStudio", ext.NamespaceURI));
        }

        static IEnumerable<XmlElement> Extensions(XmlDocument file, string name)
        {
            return VisualStudio(file).ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == name).ToList();
        }

        // " '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' " -> "Debug|AnyCPU"
        static string ConfigName(XmlElement group)
        {
            Match m = Regex.Match(group.GetAttribute("Condition"), @"\$\(Configuration\)\|\$\(Platform\)'\s*==\s*'([^']*)'");
            return m.Success ? m.Groups[1].Value : null;
        }
    }

    // A configuration of the base project (IVsCfg, IVsDebuggableProjectCfg, IVsCfgBrowseObject).
    sealed class HostConfig
    {
        readonly HostProject project;
        public readonly string Name;
        public readonly XmlElement Group;
        public readonly object Face;
        public IVsProjectFlavorCfg Flavour;

        public HostConfig(HostProject project, string name, XmlElement group)
        {
            this.project = project;
            Name = name;
            Group = group;
            Face = ComFace.Of(this, typeof(IVsDebuggableProjectCfg), typeof(IVsCfg), typeof(IVsCfgBrowseObject));
        }

        public int get_DisplayName(out string name) { name = Name; return 0; }
        public int get_IsDebugOnly(out int debugOnly) { debugOnly = Name.StartsWith("Debug") ? 1 : 0; return 0; }
        public int get_IsReleaseOnly(out int releaseOnly) { releaseOnly = Name.StartsWith("Release") ? 1 : 0; return 0; }

        public int GetProjectItem(out IVsHierarchy hierarchy, out uint itemid)
        {
            hierarchy = (IVsHierarchy)project.Hierarchy;
            itemid = VSConstants.VSITEMID_ROOT;
            return 0;
        }

        public int GetCfg(out IVsCfg cfg) { cfg = (IVsCfg)Face; return 0; }

        public int QueryDebugLaunch(uint flags, out int canLaunch) { canLaunch = 1; return 0; }

        // The base project's F5: start the program its start action names, under the CLR debug engine.
        public int DebugLaunch(uint flags)
        {
            string dir = Path.GetDirectoryName(project.FileName);
            string output = Path.Combine(dir, (Prop("OutputPath") ?? "").Replace('\\', '/'));
            string exe = Prop("StartAction") == "Program" ? Prop("StartProgram")
                : Path.Combine(output, (project.Property(null, "AssemblyName") ?? project.Name) + ".exe");
            string cwd = Prop("StartWorkingDirectory");
            return Host.Debugger.Launch(new[] { new VsDebugTargetInfo
            {
                dlo = DEBUG_LAUNCH_OPERATION.DLO_CreateProcess,
                grfLaunch = flags,
                bstrExe = exe,
                bstrArg = Prop("StartArguments"),
                bstrCurDir = string.IsNullOrEmpty(cwd) ? output : Path.Combine(dir, cwd),
                clsidCustom = VSConstants.CLSID_ComPlusOnlyDebugEngine,
            } });
        }

        string Prop(string name) { return project.Property(this, name); }
    }

    // EnvDTE's Project, Globals, ConfigurationManager, Configuration, Properties and Property over the project file.
    sealed class DteProject
    {
        readonly HostProject project;
        public DteProject(HostProject project) { this.project = project; }

        public string Name { get { return project.Name; } }
        public string FullName { get { return project.FileName; } }
        public string FileName { get { return project.FileName; } }
        public EnvDTE.Globals Globals { get { return (EnvDTE.Globals)ComFace.Of(new DteGlobals(project), typeof(EnvDTE.Globals)); } }
        public EnvDTE.ConfigurationManager ConfigurationManager { get { return (EnvDTE.ConfigurationManager)ComFace.Of(this, typeof(EnvDTE.ConfigurationManager)); } }
        public EnvDTE.Configuration ActiveConfiguration { get { return (EnvDTE.Configuration)ComFace.Of(new DteConfiguration(project, project.Active), typeof(EnvDTE.Configuration)); } }
        public EnvDTE.Properties Properties { get { return DteProperties.Of(project, null); } }

        /// <summary>
        /// The file name is ignored, and the project is saved back to the file it was loaded from.
        /// EnvDTE's Project.Save, given a name, saves the project under that name.
        /// </summary>
        public void Save(string fileName) { project.Save(); }

        sealed class DteConfiguration
        {
            readonly HostProject project;
            readonly HostConfig cfg;
            public DteConfiguration(HostProject project, HostConfig cfg) { this.project = project; this.cfg = cfg; }
            public string ConfigurationName { get { return cfg.Name.Split('|')[0]; } }
            public string PlatformName { get { return cfg.Name.Split('|').Last(); } }
            public EnvDTE.Properties Properties { get { return DteProperties.Of(project, cfg); } }
        }
    }

    sealed class DteGlobals
    {
        readonly HostProject project;
        public DteGlobals(HostProject project) { this.project = project; }

        public object get_VariableValue(string name) { object v; return project.Globals.TryGetValue(name, out v) ? v : null; }
        public void set_VariableValue(string name, object value) { project.Globals[name] = value; Host.Say("project", "global " + name + " = " + value); }
        public bool get_VariableExists(string name) { return project.Globals.ContainsKey(name); }
        public bool get_VariablePersists(string name) { return project.Persisted.Contains(name); }

        public void set_VariablePersists(string name, bool persists)
        {
            if (persists) project.Persisted.Add(name);
            else project.Persisted.Remove(name);
        }
    }

    sealed class DteProperties
    {
        readonly HostProject project;
        readonly HostConfig config;
        DteProperties(HostProject project, HostConfig config) { this.project = project; this.config = config; }

        public static EnvDTE.Properties Of(HostProject project, HostConfig config)
        {
            return (EnvDTE.Properties)ComFace.Of(new DteProperties(project, config), typeof(EnvDTE.Properties));
        }

        public int Count { get { return project.PropertyNames(config).Count(); } }

        // Like VS: a name the project does not have is a bad index.
        public EnvDTE.Property Item(object index)
        {
            string name = index as string;
            // Only a property name works as an index here. EnvDTE's Properties.Item also accepts a
            // 1-based number.
            if (name == null || !project.PropertyNames(config).Contains(name))
                throw new COMException("Invalid index.", unchecked((int)0x8002000B)); // DISP_E_BADINDEX
            return (EnvDTE.Property)ComFace.Of(new DteProperty(project, config, name), typeof(EnvDTE.Property));
        }
    }

    sealed class DteProperty
    {
        readonly HostProject project;
        readonly HostConfig config;
        readonly string name;
        public DteProperty(HostProject project, HostConfig config, string name) { this.project = project; this.config = config; this.name = name; }

        public string Name { get { return name; } }

        // Typed as the automation model hands them out: booleans and numbers, else the text.
        public object Value
        {
            get
            {
                string text = project.Property(config, name);
                bool b;
                int i;
                if (bool.TryParse(text, out b)) return b;
                if (int.TryParse(text, out i)) return i;
                return text;
            }
            set
            {
                project.SetProperty(config, name, value is bool ? value.ToString().ToLowerInvariant() : value + "");
                Host.Say("project", (config == null ? "" : config.Name + ": ") + name + " = " + value);
            }
        }
    }
}
