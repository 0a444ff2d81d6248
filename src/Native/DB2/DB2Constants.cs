/*
 * Holds one shared string constant, the colon.
 */
namespace IBM.Data.Tools.Native.DB2
{
    public static class DB2Constants
    {
        public const string COLON = ":";
    }
}
