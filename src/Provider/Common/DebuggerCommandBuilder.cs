/*
 * Every builder method goes through Call, which makes a stored-procedure command named
 * SYSPROC.<procedure> on the held connection and attaches a ready-made parameter array. Client
 * puts the HOST, PORT and REQUEST inputs ahead of each client procedure's own parameters. The
 * session-manager methods list their parameters directly. No values are set here; the caller fills
 * them by name before running the command.
 */
using System.Data;
using System.Data.Common;
using IBM.Data.DB2;

namespace IBM.Data.Tools.Provider.Common
{
    /// <summary>
    /// Builds the calls of the server's debugger procedures (schema SYSPROC): the
    /// unified debugger's client session and the session manager. Each command is a stored-procedure call whose
    /// parameters the caller fills by name.
    /// </summary>
    public class DebuggerCommandBuilder
    {
        /// <summary>
        /// Set once by the constructor; every command is created on this connection.
        /// </summary>
        private VSConnection m_connection;

        internal DebuggerCommandBuilder(VSConnection connection) { m_connection = connection; }

        private VSCommand Call(string procedure, params DbParameter[] parameters)
        {
            // VSConnection.CreateCommand opens the connection if it is closed, so building a
            // command already connects.
            VSCommand command = m_connection.CreateCommand("SYSPROC." + procedure, CommandType.StoredProcedure);
            // AddRange keeps the array order, so the three fixed client parameters come before the
            // extra ones.
            command.DbCommandInst.Parameters.AddRange(parameters);
            return command;
        }

        private static DbParameter Parameter(string name, DB2Type type, ParameterDirection direction)
        {
            // Each call makes a new DB2Parameter with no value, so commands never share parameter
            // objects.
            return new DB2Parameter { ParameterName = name, DB2Type = type, Direction = direction };
        }

        private static DbParameter In(string name, DB2Type type) { return Parameter(name, type, ParameterDirection.Input); }

        private static DbParameter Out(string name, DB2Type type) { return Parameter(name, type, ParameterDirection.Output); }

        private VSCommand Client(string procedure, params DbParameter[] more)
        {
            // Three fixed slots plus the extras; RECV_CLIENT_REPORTS passes three extras, which
            // gives six parameters at indexes 0 to 5.
            DbParameter[] parameters = new DbParameter[3 + more.Length];
            parameters[0] = In(VSParameterConst.HOST, DB2Type.VarChar);
            parameters[1] = In(VSParameterConst.PORT, DB2Type.Integer);
            parameters[2] = In(VSParameterConst.REQUEST, DB2Type.Blob);
            // The extras are copied in starting at index 3, right after REQUEST.
            more.CopyTo(parameters, 3);
            return Call(procedure, parameters);
        }

        public VSCommand GetInitializeClientCommand()
        {
            return Client("INITIALIZE_CLIENT", Out(VSParameterConst.REPLY, DB2Type.Blob));
        }

        public VSCommand GetRecvClientReportsCommand()
        {
            // The final order is HOST, PORT and REQUEST as inputs, then REPLY, XML_DATA and
            // BIN_DATA as outputs.
            return Client("RECV_CLIENT_REPORTS", Out(VSParameterConst.REPLY, DB2Type.Blob),
                          Out(VSParameterConst.XML_DATA, DB2Type.Blob), Out(VSParameterConst.BIN_DATA, DB2Type.Blob));
        }

        public VSCommand GetSendClientCommandsCommand()
        {
            // Here XML_DATA and BIN_DATA are inputs sent to the server, and REPLY comes last as
            // the only output.
            return Client("SEND_CLIENT_COMMANDS", In(VSParameterConst.XML_DATA, DB2Type.Blob),
                          In(VSParameterConst.BIN_DATA, DB2Type.Blob), Out(VSParameterConst.REPLY, DB2Type.Blob));
        }

        public VSCommand GetSendClientRequestsCommand()
        {
            return Client("SEND_CLIENT_REQUESTS", Out(VSParameterConst.REPLY, DB2Type.Blob));
        }

        public VSCommand GetTerminateClientCommand()
        {
            return Client("TERMINATE_CLIENT", Out(VSParameterConst.REPLY, DB2Type.Blob));
        }

        public VSCommand GetRunSessionManagerCommand()
        {
            // Session-manager calls skip the HOST/PORT/REQUEST prefix, and their parameter names
            // are lowercase literals rather than VSParameterConst names.
            return Call("RUN_SESSION_MANAGER", In("port", DB2Type.Integer), In("timeout", DB2Type.Integer), Out("result", DB2Type.Blob));
        }

        public VSCommand GetPingSessionManagerCommand()
        {
            return Call("PING_SESSION_MANAGER", In("groupname", DB2Type.VarChar), In("username", DB2Type.Integer), Out("result", DB2Type.Blob));
        }

        public VSCommand GetLookupSessionManagerCommand()
        {
            // Has only outputs: after it runs, the caller reads groupname and username from the
            // parameters.
            return Call("LOOKUP_SESSION_MANAGER", Out("groupname", DB2Type.VarChar), Out("username", DB2Type.Integer));
        }

        public VSCommand GetEndSessionManagerCommand()
        {
            return Call("END_SESSION_MANAGER", In("groupname", DB2Type.VarChar), In("username", DB2Type.VarChar), Out("result", DB2Type.Blob));
        }
    }
}
