namespace IBM.Data.Tools.db2vutlx
{
    public static partial class DBGR
    {
        /// <summary>Given only a number, answers "".</summary>
        public static string _(int id) { return ""; }
    }
}
