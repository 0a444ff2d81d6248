using System.Data.Common;

namespace IBM.Data.Tools.Provider.Common
{
    /// <summary>A command of the provider layer (minimal piece until the provider branch's lands).</summary>
    public class VSCommand
    {
        public DbCommand DbCommandInst { get; set; }
    }
}
