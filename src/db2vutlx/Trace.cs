/*
 * Gives the package's many tracer names one shared sink. Each method of each tracer class only
 * picks a kind label, such as "entry", "exit", "text", "data", "error" or "assert". It then passes
 * its arguments to the static MethodTrace.Write, which joins them into one line for
 * System.Diagnostics.Trace. The tracer classes derive from MethodTrace, directly or through
 * Db2vutlxTrace, while VsaiDB2Trace and Debug call Write statically. Tracers keep no state;
 * constructing one with arguments writes an "entry" line, and with none writes nothing. The enums
 * and constants here are only names and values for callers to pass, and Write reads none of them.
 */
using System;

namespace IBM.Data.Tools.db2vutlx
{
    /// <summary>The package's one trace writer: every tracer name below hands its records on to <see cref="Write"/>,
    /// which writes them to System.Diagnostics.Trace.</summary>
    public class MethodTrace
    {
        /// <summary>
        /// Members are printed by name when passed as arguments, so Area.Database becomes
        /// "Database".
        /// </summary>
        public enum Area { i, METHODENTRY, Database, DBGR_TRACEAREAID, EXT_TD_CODES_CLIENT_DEBUGGER, Debugger, DebugAddin, DEBUGGER, debuggerService }

        /// <summary>
        /// Worked case: Write("exit", 5, null, "x") gives "exit: 5  x", with two spaces, because
        /// Convert.ToString turns null into "" and the join still adds its separators; a null parts
        /// array gives "exit: ".
        /// </summary>
        public static void Write(string kind, params object[] parts)
        {
            // Fully qualified because, in this namespace, Trace names the Trace class below, which
            // has no WriteLine method. Numbers go through Convert.ToString and so take the current
            // culture's format.
            System.Diagnostics.Trace.WriteLine(kind + ": " + string.Join(" ", Array.ConvertAll(parts ?? new object[0], p => Convert.ToString(p))));
        }

        /// <summary>
        /// Called with no arguments, entry is an empty array and nothing is written. A lone null
        /// argument binds to the array itself, so entry is null and reading Length throws
        /// NullReferenceException.
        /// </summary>
        public MethodTrace(params object[] entry) { if (entry.Length > 0) Write("entry", entry); }
        public void Record(params object[] args) { Write("trace", args); }
        public void Text(params object[] args) { Write("text", args); }
        /// <summary>
        /// Writes an "entry" line, the same kind the constructor writes.
        /// </summary>
        public void SRC_FileName1(params object[] args) { Write("entry", args); }
        public void SRC_MsgL_InNN(params object[] args) { Write("text", args); }
        public void SRC_MsgL_InNS(params object[] args) { Write("text", args); }
        public void SRC_MsgL_InNB(params object[] args) { Write("text", args); }
        public void SRC_MsgL_OutB(params object[] args) { Write("exit", args); }
        public void SRC_MsgL_Obj(params object[] args) { Write("data", args); }
        public void SRC_MsgL_Call(params object[] args) { Write("text", args); }
        /// <summary>
        /// Only writes an "assert" line; it neither checks a condition nor stops the caller.
        /// </summary>
        public void SRC_DBG_PreCondX(params object[] args) { Write("assert", args); }
        public void SRC_Msg_1L_4SD_NR(params object[] args) { Write("error", args); }
        /// <summary>
        /// The only method here that writes the "report" kind.
        /// </summary>
        public void report(params object[] args) { Write("report", args); }
        public void unwind(params object[] args) { Write("exit", args); }
        public void _meth(params object[] args) { Write("entry", args); }
        public void _exit(params object[] args) { Write("exit", args); }
        public void _assert(params object[] args) { Write("assert", args); }
        public void _text(params object[] args) { Write("text", args); }
        public void _error(params object[] args) { Write("error", args); }
    }

    /// <summary>
    /// Adds only a constructor; every method is MethodTrace's.
    /// </summary>
    public class TraceTool : MethodTrace { public TraceTool(params object[] entry) : base(entry) { } }

    public enum Tc { tcDebugger }
    /// <summary>
    /// Same kind labels as MethodTrace, plus "stmt" from Stmt.
    /// </summary>
    public class Trace : MethodTrace
    {
        public enum TraceArea { Debugger }
        public Trace(params object[] entry) : base(entry) { }
        public void Stmt(params object[] args) { Write("stmt", args); }
        public void Exit(params object[] args) { Write("exit", args); }
        public void Entry(params object[] args) { Write("entry", args); }
        public void Assert(params object[] args) { Write("assert", args); }
        /// <summary>
        /// Writes an "error" line and doesn't throw.
        /// </summary>
        public void Exception(params object[] args) { Write("error", args); }
    }

    public class Tracer : MethodTrace
    {
        public enum Component { Debugger, DB2PSMD_TRACE }
        public Tracer(params object[] entry) : base(entry) { }
        public void enter(params object[] args) { Write("entry", args); }
        public void WriteLine(params object[] args) { Write("text", args); }
        /// <summary>
        /// Exit and exit can both exist because C# names are case-sensitive; both write "exit".
        /// </summary>
        public void Exit(params object[] args) { Write("exit", args); }
        public void exit(params object[] args) { Write("exit", args); }
        public void data(params object[] args) { Write("data", args); }
        public void catching(params object[] args) { Write("error", args); }
        /// <summary>
        /// point writes the "assert" kind.
        /// </summary>
        public void point(params object[] args) { Write("assert", args); }
        public void functionEntry(params object[] args) { Write("entry", args); }
        public void functionExit(params object[] args) { Write("exit", args); }
        public void dataIndent(params object[] args) { Write("data", args); }
        public void functionText(params object[] args) { Write("text", args); }
    }

    public class TraceRouter : MethodTrace
    {
        public enum Component { Debugger }
        public TraceRouter(params object[] entry) : base(entry) { }
        public void Entry(params object[] args) { Write("entry", args); }
        public void Info(params object[] args) { Write("info", args); }
        public void Error(params object[] args) { Write("error", args); }
        public void Data(params object[] args) { Write("data", args); }
        public void Exit(params object[] args) { Write("exit", args); }
    }

    public class DebugTrace : MethodTrace
    {
        /// <summary>
        /// Plain values for callers to pass; no method of DebugTrace reads them.
        /// </summary>
        public const long TRC_COMPONENT_DEBUGGER = 9;
        public const int COMMON_TRACE_POINT_START = 1;
        public const int COMMON_ERROR_GENERAL = -1;
        public DebugTrace(params object[] entry) : base(entry) { }
        /// <summary>
        /// ParamEnter writes a "data" line, not an "entry" line.
        /// </summary>
        public void ParamEnter(params object[] args) { Write("data", args); }
        public void Exit(params object[] args) { Write("exit", args); }
    }

    public enum TraceComponent { Debugger }
    public enum DB2DebugTraceComponent { Debugger }
    public class DB2Trace : MethodTrace
    {
        public enum componentTrace { DEBUGGER }
        public DB2Trace(params object[] entry) : base(entry) { }
        public void traceMsg(params object[] args) { Write("text", args); }
        public void traceError(params object[] args) { Write("error", args); }
        public void traceExit(params object[] args) { Write("exit", args); }
        public void logMethodExit(params object[] args) { Write("exit", args); }
        public void logMessage(params object[] args) { Write("text", args); }
        public void logData(params object[] args) { Write("data", args); }
        public void logDetail(params object[] args) { Write("text", args); }
    }

    public enum VsaiTraceComponent { Debugger }
    public class VsaiTracePoint : MethodTrace
    {
        public VsaiTracePoint(params object[] entry) : base(entry) { }
        /// <summary>
        /// An instance method named Trace, writing the "trace" kind, like MethodTrace.Record.
        /// </summary>
        public void Trace(params object[] args) { Write("trace", args); }
        /// <summary>
        /// Despite the name, TraceInfo writes the "text" kind, unlike AutoLog.TraceInfo, which
        /// writes "info".
        /// </summary>
        public void TraceInfo(params object[] args) { Write("text", args); }
    }
    /// <summary>
    /// Static, so there is no constructor entry line; each method writes one line straight through
    /// MethodTrace.Write.
    /// </summary>
    public static class VsaiDB2Trace
    {
        /// <summary>
        /// Passed as arguments and printed by name: TraceEntry(MethodNames.Run) writes "entry:
        /// Run".
        /// </summary>
        public enum MethodNames { AdviseDebugEvents, ExecuteCommandDebug, LaunchDebugger, OnModeChange, Run, RunProcedureDialog, RunScript, SetDataSet, ShowResultsInDataGrid, StartDebugger, TaskAdded, TaskCompleted, TaskManagerShuttingDown, TaskMessageAdded, TaskRemovePending, TaskRemoved, TaskResultSetAdded }
        public enum DataNames { EXCEPTION }
        public enum TraceScope { DEBUGGER }
        public static void TraceEntry(params object[] args) { MethodTrace.Write("entry", args); }
        public static void TraceData(params object[] args) { MethodTrace.Write("data", args); }
        public static void TraceExit(params object[] args) { MethodTrace.Write("exit", args); }
        public static void FncEntry(params object[] args) { MethodTrace.Write("entry", args); }
        public static void FncData(params object[] args) { MethodTrace.Write("data", args); }
        /// <summary>
        /// FncRetcode writes the "exit" kind, the same as TraceExit.
        /// </summary>
        public static void FncRetcode(params object[] args) { MethodTrace.Write("exit", args); }
    }

    public enum Traces { Debugger }
    public class CodeLogging : MethodTrace
    {
        public CodeLogging(params object[] entry) : base(entry) { }
        public void TraceInformation(params object[] args) { Write("text", args); }
        public void TraceError(params object[] args) { Write("error", args); }
        public void Assert(params object[] args) { Write("assert", args); }
        public void Exit(params object[] args) { Write("exit", args); }
    }

    public static class LogSettings { public enum Component { Debugger } }
    /// <summary>
    /// Logger writes only "data", "exit" and "error" lines, besides the constructor's entry line.
    /// </summary>
    public class Logger : MethodTrace
    {
        public Logger(params object[] entry) : base(entry) { }
        public void FunctionData(params object[] args) { Write("data", args); }
        public void FunctionExit(params object[] args) { Write("exit", args); }
        public void FunctionError(params object[] args) { Write("error", args); }
    }

    public static class TraceLog { public enum Component { Debugger } }
    public class AutoLog : MethodTrace
    {
        public AutoLog(params object[] entry) : base(entry) { }
        public void TraceInfo(params object[] args) { Write("info", args); }
        public void TraceError(params object[] args) { Write("error", args); }
        public void TraceExit(params object[] args) { Write("exit", args); }
    }

    public class Db2vutlxTrace : MethodTrace
    {
        public enum Category { Db2 }
        public Db2vutlxTrace(params object[] entry) : base(entry) { }
        public void WriteEntry(params object[] args) { Write("entry", args); }
        public void WriteExit(params object[] args) { Write("exit", args); }
        public void WriteInfo(params object[] args) { Write("info", args); }
        public void WriteError(params object[] args) { Write("error", args); }
    }
    /// <summary>
    /// Inherits everything from Db2vutlxTrace and adds only a constructor.
    /// </summary>
    public class Db2vutlxMethodTrace : Db2vutlxTrace { public Db2vutlxMethodTrace(params object[] entry) : base(entry) { } }
}

namespace IBM.Data.Tools.Debugger.Helper
{
    /// <summary>The package's tracer under this name hands on to <see cref="IBM.Data.Tools.db2vutlx.MethodTrace"/>.</summary>
    public static class Db2vUtlxWrapper
    {
        /// <summary>
        /// Declares no constructor, so only the implicit parameterless one exists. It calls
        /// MethodTrace's constructor with an empty array, so creating it writes nothing, and it
        /// can't take entry arguments.
        /// </summary>
        public class Trace : IBM.Data.Tools.db2vutlx.MethodTrace
        {
            public enum ArgType { Char }
        }
    }
}

namespace IBM.Data.Tools.Task.Common
{
    public enum DiagLevels { Process }
    /// <summary>
    /// getTraceString ignores its id and answers the text unchanged.
    /// </summary>
    public class EtwTrace : IBM.Data.Tools.db2vutlx.MethodTrace
    {
        public EtwTrace(params object[] entry) : base(entry) { }
        /// <summary>Answers the string it is given.</summary>
        public static string getTraceString(string text, int id) { return text; }
        public void echo(params object[] args) { Write("text", args); }
        public void exit(params object[] args) { Write("exit", args); }
    }
}

namespace IBM.Data.Tools.Debugger
{
    /// <summary>
    /// The text becomes the one element of Write's parts, so null text writes "debug: ".
    /// </summary>
    public static class Debug { public static void Write(string text) { IBM.Data.Tools.db2vutlx.MethodTrace.Write("debug", text); } }

    /// <summary>
    /// Only declares flags; MethodTrace.Write reads none of them, so setting them changes no
    /// output.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DB2TraceFunctionAttribute : Attribute
    {
        public bool TraceDebugger { get; set; }
        public bool TraceVerboseDebugger { get; set; }
        public bool TraceErrorDebugger { get; set; }
        public bool TraceWarnDebugger { get; set; }
    }
}
