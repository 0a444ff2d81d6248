/*
 * Gives the debugger typed, read-only access to its localized strings. A single ResourceManager
 * over this class's own assembly is created on first use and kept in a static field. Every string
 * property asks that manager for one key and passes the shared Culture, so changing Culture
 * changes what all later lookups return. No string is cached here, and each property read does a
 * fresh lookup.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;


namespace IBM.Data.Tools.Debugger
{
    /// <summary>
    /// All members are static, so the class serves as a set of lookups, and its internal
    /// constructor creates and sets nothing.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode()]
    internal class DebuggerResources
    {

        /// <summary>
        /// Null until the first read of ResourceManager or of any string property, then reused for
        /// every lookup.
        /// </summary>
        static ResourceManager resourceMan;

        /// <summary>
        /// Null until Culture is set. A null culture passed to GetString makes the manager use the
        /// current thread's UI culture, so by default lookups follow the UI language.
        /// </summary>
        static CultureInfo resourceCulture;

        internal DebuggerResources()
        {
        }

        /// <summary>
        /// Exposed so code in this assembly can look up keys that have no typed property here,
        /// using the same manager instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                // The manager is built only on the first read, and later reads return that same
                // instance.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // Resources are searched for in the assembly that contains this class, and the
                    // manager loads a resource set from it for each culture as that culture is
                    // needed.
                    ResourceManager temp = new ResourceManager("", typeof(DebuggerResources).Assembly);
                    // The field is assigned only after construction succeeds, so a constructor
                    // that throws leaves it null and the next read tries again.
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The field is static, so setting this affects every later lookup of every property, on
        /// all threads. It does not change the thread's own culture.
        /// </summary>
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

        /// <summary>
        /// Reads its text through the same shared manager and culture as the other properties.
        /// GetString returns null when the resource set has no such key.
        /// </summary>
        internal static string _124
        {
            get
            {
                return ResourceManager.GetString("", resourceCulture);
            }
        }

        // The virtual debug project's texts (DebugProject.cs), looked up by their names as _124 is.
        internal static string DebugProject_01 { get { return ResourceManager.GetString("DebugProject_01", resourceCulture); } }
        /// <summary>
        /// Renaming one of these properties does not rename the key string it passes, so the two
        /// must change together or the property returns null.
        /// </summary>
        internal static string DebugProject_03 { get { return ResourceManager.GetString("DebugProject_03", resourceCulture); } }
        internal static string DebugProject_04 { get { return ResourceManager.GetString("DebugProject_04", resourceCulture); } }
        internal static string DebugProject_05 { get { return ResourceManager.GetString("DebugProject_05", resourceCulture); } }
        internal static string DebugProject_06 { get { return ResourceManager.GetString("DebugProject_06", resourceCulture); } }
        internal static string DebugProject_07 { get { return ResourceManager.GetString("DebugProject_07", resourceCulture); } }
        internal static string DebugProject_09 { get { return ResourceManager.GetString("DebugProject_09", resourceCulture); } }
        internal static string DebugProject_10 { get { return ResourceManager.GetString("DebugProject_10", resourceCulture); } }
        internal static string DebugProject_11 { get { return ResourceManager.GetString("DebugProject_11", resourceCulture); } }
        internal static string DebugProject_12 { get { return ResourceManager.GetString("DebugProject_12", resourceCulture); } }
        internal static string DebugProject_13 { get { return ResourceManager.GetString("DebugProject_13", resourceCulture); } }
        internal static string DebugProject_14 { get { return ResourceManager.GetString("DebugProject_14", resourceCulture); } }
        internal static string DebugProject_15 { get { return ResourceManager.GetString("DebugProject_15", resourceCulture); } }
        internal static string DebugProject_16 { get { return ResourceManager.GetString("DebugProject_16", resourceCulture); } }
        internal static string DebugProject_17 { get { return ResourceManager.GetString("DebugProject_17", resourceCulture); } }
        internal static string DebugProject_18 { get { return ResourceManager.GetString("DebugProject_18", resourceCulture); } }
        internal static string DebugProject_19 { get { return ResourceManager.GetString("DebugProject_19", resourceCulture); } }
        internal static string DebugProject_20 { get { return ResourceManager.GetString("DebugProject_20", resourceCulture); } }
        internal static string DebugProject_21 { get { return ResourceManager.GetString("DebugProject_21", resourceCulture); } }
        internal static string DebugProject_22 { get { return ResourceManager.GetString("DebugProject_22", resourceCulture); } }
        internal static string DebugProject_23 { get { return ResourceManager.GetString("DebugProject_23", resourceCulture); } }
        internal static string DebugProject_24 { get { return ResourceManager.GetString("DebugProject_24", resourceCulture); } }
        internal static string DebugProject_25 { get { return ResourceManager.GetString("DebugProject_25", resourceCulture); } }
        internal static string DebugProject_26 { get { return ResourceManager.GetString("DebugProject_26", resourceCulture); } }
        internal static string DebugProject_27 { get { return ResourceManager.GetString("DebugProject_27", resourceCulture); } }
        /// <summary>
        /// Each read calls GetString again, so the value reflects Culture at the moment of the
        /// read, not at the class's first use.
        /// </summary>
        internal static string DebugProject_29 { get { return ResourceManager.GetString("DebugProject_29", resourceCulture); } }
        internal static string DebugProject_30 { get { return ResourceManager.GetString("DebugProject_30", resourceCulture); } }
        internal static string DebugProject_31 { get { return ResourceManager.GetString("DebugProject_31", resourceCulture); } }
        internal static string DebugProject_33 { get { return ResourceManager.GetString("DebugProject_33", resourceCulture); } }
        internal static string DebugProject_34 { get { return ResourceManager.GetString("DebugProject_34", resourceCulture); } }
        internal static string DebugProject_35 { get { return ResourceManager.GetString("DebugProject_35", resourceCulture); } }
        internal static string DebugProject_36 { get { return ResourceManager.GetString("DebugProject_36", resourceCulture); } }
        internal static string DebugProject_37 { get { return ResourceManager.GetString("DebugProject_37", resourceCulture); } }
        internal static string DebugProject_39 { get { return ResourceManager.GetString("DebugProject_39", resourceCulture); } }
        internal static string DebugProject_45 { get { return ResourceManager.GetString("DebugProject_45", resourceCulture); } }
        internal static string DebugProject_46 { get { return ResourceManager.GetString("DebugProject_46", resourceCulture); } }
        internal static string DebugProject_47 { get { return ResourceManager.GetString("DebugProject_47", resourceCulture); } }
        internal static string DebugProject_48 { get { return ResourceManager.GetString("DebugProject_48", resourceCulture); } }
        internal static string DebugProject_49 { get { return ResourceManager.GetString("DebugProject_49", resourceCulture); } }
        internal static string DebugProject_50 { get { return ResourceManager.GetString("DebugProject_50", resourceCulture); } }
        internal static string DebugProject_51 { get { return ResourceManager.GetString("DebugProject_51", resourceCulture); } }
        internal static string DebugProject_CS { get { return ResourceManager.GetString("DebugProject_CS", resourceCulture); } }
    }
}
