using System;
using System.Globalization;
using Microsoft.Win32;

namespace IBM.Data.Tools.Provider.Package.Common
{
    /// <summary>The user's debugger preferences, read from the user's registry key of this package
    /// (HKCU\Software\&lt;assembly name&gt;, one value per setting). Each reader answers false when its value is
    /// unset or unreadable, and the caller takes its default.</summary>
    public static class LocalRegistry
    {
        public static readonly string KeyName = @"Software\" + typeof(LocalRegistry).Assembly.GetName().Name;

        static bool Read<T>(string name, out T value)
        {
            value = default(T);
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
                {
                    object raw = key == null ? null : key.GetValue(name);
                    if (raw == null) return false;
                    value = (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception) { return false; }
        }

        public static bool GetSessionTimeout(out int seconds) { return Read("SessionTimeout", out seconds); }
        public static bool GetTraceMaxVariableLength(out int length) { return Read("MaxVariableLength", out length); }
        public static bool LogToXMLFile(out bool logXml) { return Read("LogXML", out logXml); }
        public static bool TraceLevel(out ushort level) { return Read("TraceLevel", out level); }
    }
}
