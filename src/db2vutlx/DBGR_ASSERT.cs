/*
 * Numeric trace ids for the command manager's trace calls: a file id and one id for each traced
 * method, numbered 1 to 10. They are plain constants, and DBGR._ answers "" for any of them.
 */
namespace IBM.Data.Tools.db2vutlx
{
    public static partial class DBGR
    {
        public const int FILE_ID = 1;
    }

    /// <summary>Trace line ids of the unified client's command manager.</summary>
    public static class DBGR_ASSERT
    {
        /// <summary>
        /// Values are consecutive, 1 through 10, and none repeats, so each id names exactly one
        /// method.
        /// </summary>
        public const int L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__ = 1;
        public const int L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__Initialize__ = 2;
        public const int L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__get_hasMoreReports___ = 3;
        public const int L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__get_ActiveSession___ = 4;
        public const int L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__connect___ = 5;
        public const int L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__getReport___ = 6;
        public const int L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__send___ = 7;
        public const int L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__initSession___ = 8;
        public const int L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__killSession___ = 9;
        public const int L_ID__CommandManagerUD_cs__CommandManager__DebuggingSettings__close___ = 10;
    }
}
