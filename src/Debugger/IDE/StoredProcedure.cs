using IBM.Data.Tools.Provider.Common;

namespace IBM.Data.Tools.Debugger.IDE
{
    /// <summary>Checks that a connection's server has what debugging needs, offering to add what it lacks.</summary>
    public interface ICheckDebugSupport
    {
        void CheckDebugSupport(VSConnection connection);
    }

    /// <summary>A helper procedure the debugger needs on the server: its catalog name and schema and the statement
    /// that creates it.</summary>
    internal class StoredProcedure
    {
        /// <summary>The schema the server keeps the debugger's procedures in.</summary>
        internal const string DebuggerSchema = "SYSPROC";

        private readonly string m_prelude;

        internal StoredProcedure(string name, string prelude, string createStatement)
        {
            CatalogName = name.ToUpperInvariant();
            m_prelude = prelude;
            CreateStatement = createStatement;
        }

        internal string CatalogName { get; private set; }

        internal string CatalogSchema { get { return DebuggerSchema; } }

        internal string CreateStatement { get; private set; }

        /// <summary>As the list of missing procedures shows it.</summary>
        public override string ToString() { return CatalogSchema + "." + CatalogName; }
    }
}
