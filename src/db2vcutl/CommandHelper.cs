/*
 * Returns the database client's install folder exactly as PlatformUtil.GetPlatformDirectory
 * reports it.
 */
using IBM.Data.Tools.Extension.Common;

namespace IBM.Data.Tools.db2vcutl
{
    public static class CommandHelper
    {
        /// <summary>The database client's install folder.</summary>
        public static string GetDB2Path() { return PlatformUtil.GetPlatformDirectory(); }
    }
}
