// Stands in for WPF's PresentationFramework.dll (4.0.0.0, public key token 31bf3856ad364e35), which Mono does not ship.
// Microsoft.VisualStudio.Shell.15.0 references it: ThreadHelper asks Application.Current (null outside a WPF app,
// so the shell helpers fall back to the calling thread's dispatcher), and its assemblies and types carry these attributes.
// The key file is the public key `sn -e` takes from Mono's WindowsBase.dll; the assembly is delay-signed with it.
using System.Windows.Threading;

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        public static Application Current { get { return null; } }
    }

    public enum ResourceDictionaryLocation { None = 0, SourceAssembly = 1, ExternalAssembly = 2 }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
        {
            ThemeDictionaryLocation = themeDictionaryLocation;
            GenericDictionaryLocation = genericDictionaryLocation;
        }
        public ResourceDictionaryLocation ThemeDictionaryLocation { get; }
        public ResourceDictionaryLocation GenericDictionaryLocation { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StyleTypedPropertyAttribute : Attribute
    {
        public string Property { get; set; }
        public Type StyleTargetType { get; set; }
    }
}
