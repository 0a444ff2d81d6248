/*
 * Declares the COM-visible contract of a debug session between a debug engine and the router. The
 * engine gets an IRouter from IRouterFactory.CreateRouter, passing a settings string and the
 * IController that will receive reports. It then drives the session through IRouter: session
 * options, routine and variable registration, stepping, breakpoints, variable values and shutdown.
 * Reports come back as IController callbacks: session start and end, stops, call-stack frames,
 * routines, and variable definitions and updates. RoutineType is used in both directions.
 */
using System;
using System.Runtime.InteropServices;

namespace IBM.Data.Tools.db2psmd
{
    /// <summary>The routine debugger's command API that the debug engine calls on the router (CommandComposer).</summary>
    [ComVisible(true)]
    public interface IRouter
    {
        void startCommandBatch();
        void endCommandBatch();
        int SessionTimeout { get; set; }
        int MaxVarReportSize { get; set; }
        bool LogXML { get; set; }
        /// <summary>
        /// RID is the string key of a routine, and the same key comes back in every variable,
        /// breakpoint and value call below. registerVariable ties a variable number VID to a line
        /// of that routine.
        /// </summary>
        void registerRoutine(string RID, string Schema, string Name, string Specific, RoutineType Type);
        void registerVariable(string RID, int Line, string Name, int VID);
        void unregisterRoutine(string RID);
        void unused();
        void startRun();
        void endRun();
        void stepInto();
        void stepOut();
        void stepOver();
        void stepReturn();
        void stepRun();
        void stepRunToLine(string RID, int line);
        void stepBreak();
        /// <summary>
        /// A breakpoint is named by RID plus BID, which is how updateBreakpoint and
        /// removeBreakpoint refer to it later. Line and variable breakpoints differ only in taking
        /// Line or VID.
        /// </summary>
        void addLineBreakPoint(string RID, int BID, bool IsEnabled, int Line, int Nth, PassCountMode Mode);
        void addVariableBreakPoint(string RID, int BID, bool IsEnabled, int VID, int Nth, PassCountMode Mode);
        void updateBreakpoint(string RID, int BID, bool IsEnabled, int Nth, PassCountMode Mode);
        void removeBreakpoint(string RID, int BID);
        /// <summary>
        /// The Large setters add an Offset (and, for bits, a Size) so part of a value can be
        /// written. The Range setters carry only Offset and Size and no value.
        /// </summary>
        void setTextVariableValue(int FID, string RID, int VID, string Value, bool IsNull);
        void setLargeTextVariableValue(int FID, string RID, int VID, string Value, int Offset, bool IsNull);
        void setBitVariableValue(int FID, string RID, int VID, byte[] Value, bool IsNull);
        void setLargeBitVariableValue(int FID, string RID, int VID, byte[] Value, int Offset, int Size, bool IsNull);
        void setLargeBitVariableRange(int FID, string RID, int VID, int Offset, int Size);
        void setLargeTextVariableRange(int FID, string RID, int VID, int Offset, int Size);
        void shutdown(bool force);
        void terminate();
    }

    /// <summary>Creates a router for one debug session (RouterFactory).</summary>
    [ComVisible(true)]
    public interface IRouterFactory
    {
        /// <summary>
        /// The settings arrive as one string, for example the XML of DebuggingSettings.asXML().
        /// processor is the controller the new router reports to.
        /// </summary>
        IRouter CreateRouter(string DebuggingSettings, IController processor, int unused);
    }

    /// <summary>The debug engine's side of a session: the report handler hands each server report on to it.</summary>
    [ComVisible(true)]
    public interface IController
    {
        void atSessionStart();
        void atSessionEnd();
        void atBreak(int level, string fullName, int line, int indicator, string hourMicrosec);
        /// <summary>
        /// The stop reports share level, full routine name, line, indicator and a time string.
        /// atBreakpoint adds an address, and atException adds the SQL message.
        /// </summary>
        void atBreakpoint(int level, string fullName, int address, int line, int indicator, string hourMicrosec);
        void atLine(int level, string fullName, int line, int indicator, string hourMicrosec);
        void atException(int level, string fullName, int line, int indicator, string hourMicrosec, string sqlMessage);
        void clearCallStack();
        void addCallStackFrame(int level, string fullName, int line);
        void addRoutine(string rid, string name, string owner, string specificName, RoutineType type);
        void SessionTimeout();
        /// <summary>
        /// Variables are keyed by varRowId within rid. The update calls name a defined variable the
        /// same way and carry a state value with each change.
        /// </summary>
        void defineBitVariable(int varRowId, string rid, int bytes, string name, string type, int scale, VariableType varType, int segments);
        void defineTextVariable(int varRowId, string rid, int bytes, string name, string type, int scale, VariableType varType, int segments, int segSize);
        void defineLargeBitVariable(int varRowId, string rid, int bytes, string name, string type, int scale, VariableType varType, int segments);
        void defineLargeTextVariable(int varRowId, string rid, int bytes, string name, string type, int scale, VariableType varType, int segments);
        void updateBitVariable(int state, string rid, int varRowId, byte[] value, int bytes);
        void updateTextVariable(int state, string rid, int varRowId, string value);
        void updateLargeBitVariable(int state, string rid, int varRowId, int segSize, int lobBytes, byte[] value);
        void updateLargeTextVariable(int state, string rid, int varRowId, int segSize, int scale, string value);
        void updateVariableToNull(int state, string rid, int varRowId);
        void updateVariableVisibility(int state, string rid, int varRowId, bool visible);
    }

    /// <summary>The kinds of routine; the server reports them by name (SPTYPE).</summary>
    [ComVisible(true)]
    public enum RoutineType { SP, Trigger, Statement, UDF }

    /// <summary>How a breakpoint's pass count applies; handed through by the engine, read by no code here.</summary>
    [ComVisible(true)]
    public enum PassCountMode { }

    /// <summary>The server's variable kinds, read from its reports (@VarType) by name or number; no code names one.</summary>
    [ComVisible(true)]
    public enum VariableType { }
}
