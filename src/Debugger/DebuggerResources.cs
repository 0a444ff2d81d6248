using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;


namespace IBM.Data.Tools.Debugger
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode()]
    internal class DebuggerResources
    {

        static ResourceManager resourceMan;

        static CultureInfo resourceCulture;

        internal DebuggerResources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager("", typeof(DebuggerResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string _124
        {
            get
            {
                return ResourceManager.GetString("", resourceCulture);
            }
        }
    }
}
