// Stand-in for the vendor's Informix provider (IBM.Data.Informix): IfxConnection and IfxConnPool, the same
// PostgreSQL-backed connection and debug-info pool as DB2Connection/DB2ConnPool (see DB2Connection.cs), with a
// pool of their own. Only the members the package calls.
using IBM.Data.DB2;

namespace IBM.Data.Informix
{
    public sealed class IfxConnection : StandInConnection
    {
        public IfxConnection(string connectionString) : base(IfxConnPool.Pool, connectionString) { }
    }

    public sealed class IfxConnPool
    {
        internal static readonly DebugInfoPool Pool = new DebugInfoPool();

        /// <summary>Sets the debug info the next connections carry; "" or null clears it.</summary>
        public static void SetDebugInfo(string debugInfo)
        {
            Pool.DebugInfo = debugInfo;
        }
    }
}
