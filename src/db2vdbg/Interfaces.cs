/*
 * Declares the COM-visible contracts through which the debug engine gets routines, routine
 * monikers and variable monikers. They also link a routine to the local source file and line range
 * that hold it. The RID table helpers answer a UInt32 status and hand their results back through
 * out parameters.
 */
using System;
using System.Runtime.InteropServices;
using IBM.Data.Tools.db2psmd;

namespace IBM.Data.Tools.db2vdbg
{
    /// <summary>A routine as the debug engine sees it.</summary>
    [ComVisible(true)]
    public interface IRoutine
    {
        string RID { get; }
        string Name { get; }
        string Schema { get; }
        string Specific { get; }
        RoutineType RoutineType { get; }
        string SpecificSchema { get; }
        string Version { get; }
    }

    [ComVisible(true)]
    public interface IRoutineFactory
    {
        IRoutine CreateRoutine(string RID, string specific, string name, string schema, RoutineType type);
    }

    /// <summary>A routine moniker; ToString() gives its string form.</summary>
    [ComVisible(true)]
    public interface IMoniker2
    {
        string ConnectionString { get; set; }
        string Name { get; set; }
        string ProviderName { get; set; }
        RoutineType RoutineType { get; set; }
        string Schema { get; set; }
        string SpecificName { get; set; }
        string SpecificSchema { get; set; }
        string Version { get; set; }
    }

    [ComVisible(true)]
    public interface IMonikerFactory
    {
        /// <summary>
        /// Argument order here puts SpecificSchema and Version before ConnectionString, unlike
        /// Moniker's constructor in db2vcxml.
        /// </summary>
        IMoniker2 CreateMoniker(RoutineType type, string Name, string Schema, string SpecificName, string SpecificSchema,
                                string Version, string ConnectionString, string ProviderName);
        IMoniker2 CreateMonikerFromString(string monikerString);
    }

    /// <summary>A variable moniker: the routine moniker's properties, the variable's name and the routine moniker's string.</summary>
    [ComVisible(true)]
    public interface IVariableMoniker2 : IMoniker2
    {
        string VariableName { get; set; }
        /// <summary>
        /// Read-only, unlike the routine properties inherited from IMoniker2.
        /// </summary>
        string Moniker { get; }
    }

    [ComVisible(true)]
    public interface IVariableMonikerFactory
    {
        /// <summary>
        /// Same order as IMonikerFactory.CreateMoniker, with VariableName added last.
        /// </summary>
        IVariableMoniker2 CreateMoniker(RoutineType type, string Name, string Schema, string SpecificName, string SpecificSchema,
                                        string Version, string ConnectionString, string ProviderName, string VariableName);
        IVariableMoniker2 CreateMonikerFromString(string monikerString);
    }

    [ComVisible(true)]
    public interface IRIDTableHelper
    {
        /// <summary>
        /// Finds a routine's source by connection name, schema and specific name; StartLine and
        /// EndLine bound its lines in FileName.
        /// </summary>
        UInt32 GetFileNameAndLineRangeByRoutine(String ConnectionName, String Schema, String Specific,
                                                out String FileName, out UInt32 StartLine, out UInt32 EndLine);
        /// <summary>
        /// The reverse lookup: from a source file to its routine.
        /// </summary>
        UInt32 LookupRoutineByFileName(String FileName, out IRoutine Routine);
    }

    [ComVisible(true)]
    public interface IRIDTableHelper2
    {
        UInt32 GetFileNameAndLineRangeByRoutine(String ConnectionName, String Schema, String Name, String Specific,
                                                out String FileName, out UInt32 StartLine, out UInt32 EndLine);
        /// <summary>
        /// The overloads differ by arity: this one takes a connection string and provider name in
        /// place of the connection name, eight parameters against seven.
        /// </summary>
        UInt32 GetFileNameAndLineRangeByRoutine(String ConnectionString, String ProviderName, String Schema, String Name, String Specific,
                                                out String FileName, out UInt32 StartLine, out UInt32 EndLine);
    }
}
