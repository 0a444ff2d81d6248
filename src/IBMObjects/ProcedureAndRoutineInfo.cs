using System;

namespace IBM.Data.Tools.IBMObjects
{
    /// <summary>A routine's debug mode as the unified debugger reads it.</summary>
    public enum DebugModeOptions { Disallow, Standard }

    /// <summary>Reads a routine property from its catalog text.</summary>
    public class ProcedureAndRoutineInfo
    {
        /// <summary>The debug mode the text names (case-insensitive); Disallow when it names none.</summary>
        public DebugModeOptions getPropertyValue(string text)
        {
            DebugModeOptions mode;
            return Enum.TryParse(text, true, out mode) && Enum.IsDefined(typeof(DebugModeOptions), mode) ? mode : DebugModeOptions.Disallow;
        }
    }

    public static class RoutineProperties
    {
        /// <summary>A routine's debug mode as the DB2 v8 debugger reads it.</summary>
        public enum DebugModeOptions { Disallow, Allow }
    }

    public class DebugModeConverter
    {
        /// <summary>The debug mode the text names (case-insensitive); Disallow when it names none.</summary>
        public RoutineProperties.DebugModeOptions ToDebugMode(string text)
        {
            RoutineProperties.DebugModeOptions mode;
            return Enum.TryParse(text, true, out mode) && Enum.IsDefined(typeof(RoutineProperties.DebugModeOptions), mode) ? mode : RoutineProperties.DebugModeOptions.Disallow;
        }
    }
}
