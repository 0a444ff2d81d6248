/*
 * Declares the callbacks the report handler uses to pass server events to the debug engine. They
 * cover the session's start, end and timeout, stops at lines, breakpoints and exceptions,
 * call-stack and routine reports, failures, and variable definitions and values. ComVisible(false)
 * keeps the interface out of COM.
 */
using System.Runtime.InteropServices;
using IBM.Data.Tools.db2psmd;

namespace IBM.Data.Tools.Debugger.Unified.Client
{
    /// <summary>The debug engine's side of a unified-debugger session: the report handler tells it what the server
    /// reported. Implemented by the debug engine, outside this package.</summary>
    [ComVisible(false)]
    public interface IController
    {
        void atSessionStart();
        void atSessionEnd();
        void atLine(int line);
        void atBreakpoint(int breakpointId);
        void atException(HandlerType handlerType);
        void atBreak();
        void SessionTimeout();
        void clearCallStack(string id1, string id2);
        void addCallStackFrame(string id1, string id2, int line, string file, int charPosition);
        void addRoutine(string schemaName, string specificName, string packageSchema, string exeVersion, string packageName,
            RoutineType routineType, string sourceStatement);
        void failure(string stmtNumber, string passThru, string uOffset, string rollback, string sqlMessage,
            RoutineType routineType, string uid);
        void defineVariable(string name, string shortName, string type, int parentIndex, VariableType variableType,
            int enumIndex, int length, bool addSelect);
        /// <summary>
        /// The value comes as raw bytes, and maxLength travels alongside it, so decoding is left to
        /// the implementer.
        /// </summary>
        void updateVariable(string name, bool devExp, int maxLength, int parentIndex, byte[] value);
        void updateVariableVisibility(string name, bool hidden);
        void addDiagnosticVariable(string name, string query);
    }
}
