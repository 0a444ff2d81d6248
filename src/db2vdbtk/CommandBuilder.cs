/*
 * Builds, but doesn't execute, DB2Command objects for the four SYSPROC.PSM_* session procedures.
 * Call copies the connection set by setConnection into each command as it is built. So
 * setConnection must come first, and a later change doesn't reach commands already built. Each
 * command lists the procedure's parameters in the order given, then RETURN; every value but
 * RETURN's is left for the caller to fill before executing.
 */
using System.Data;
using IBM.Data.DB2;
using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.db2vdbtk
{
    /// <summary>
    /// Builds the calls of the routine debugger's four session procedures (SYSPROC.PSM_*),
    /// parameters named by CPs. Out values are bound by position; the return status is RETURN.
    /// </summary>
    public class CommandBuilder
    {
        private DB2Connection m_connection;

        public void setConnection(DB2Connection connection) { m_connection = connection; }

        private DB2Command Call(string procedure, params DB2Parameter[] parameters)
        {
            DB2Command command = new DB2Command("SYSPROC." + procedure) { CommandType = CommandType.StoredProcedure, Connection = m_connection };
            command.Parameters.AddRange(parameters);
            // Appended after all procedure parameters, so the status is always the last parameter,
            // whatever the procedure.
            command.Parameters.Add(new DB2Parameter { ParameterName = CPs.RETURN, DB2Type = DB2Type.Integer, Direction = ParameterDirection.ReturnValue, Value = 0 });
            return command;
        }

        private static DB2Parameter Parameter(string name, DB2Type type, ParameterDirection direction)
        {
            return new DB2Parameter { ParameterName = name, DB2Type = type, Direction = direction };
        }

        /// <summary>
        /// The session key goes first in every procedure and is bound as a Double.
        /// </summary>
        private static DB2Parameter Key() { return Parameter(CPs.InPIPShmKey, DB2Type.Double, ParameterDirection.Input); }

        public DB2Command getInitSessionCommand() { return Call("PSM_INIT_SESSION", Key()); }

        public DB2Command getKillSessionCommand() { return Call("PSM_KILL_SESSION", Key()); }

        public DB2Command getSendCommand()
        {
            return Call("PSM_SEND", Key(), Parameter(CPs.InPIXmlData, DB2Type.Clob, ParameterDirection.Input),
                        Parameter(CPs.InPIBinData, DB2Type.Blob, ParameterDirection.Input));
        }

        public DB2Command getReportCommand()
        {
            // After the key, only the timeout is an input; the XML data, binary data and message
            // code come back as outputs.
            return Call("PSM_GET_REPORT", Key(), Parameter(CPs.InPIPTimeOut, DB2Type.Integer, ParameterDirection.Input),
                        Parameter(CPs.OUTPXmlData, DB2Type.Clob, ParameterDirection.Output), Parameter(CPs.OUTPBinData, DB2Type.Blob, ParameterDirection.Output),
                        Parameter(CPs.OUTPIRcMessages, DB2Type.Integer, ParameterDirection.Output));
        }
    }

    public static class CommandBuilderFactory
    {
        /// <summary>The command set of the settings' server; every platform here has the same procedures.</summary>
        public static CommandBuilder getCommandBuilder(DebuggingSettings settings) { return new CommandBuilder(); }
    }
}
