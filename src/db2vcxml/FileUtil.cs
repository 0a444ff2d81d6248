using System;

namespace IBM.Data.Tools.db2vcxml
{
    /// <summary>File locations of the tools.</summary>
    public static class FileUtil
    {
        /// <summary>The user's application-data folder (the custom viewers keep their value files under it).</summary>
        public static string getAppDataLocation()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
    }
}
