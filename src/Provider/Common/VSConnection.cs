using System.Data.Common;

namespace IBM.Data.Tools.Provider.Common
{
    /// <summary>A connection of the provider layer.</summary>
    public class VSConnection
    {
        public DbConnection DbConnectionInst { get; set; }
    }
}
