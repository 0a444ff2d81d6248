/*
 * Declares the debugger's resource keys as static ResourceID fields, and a static constructor
 * fills them by reflection so each field holds a ResourceID built from its own field name. Callers
 * read the fields directly. C# runs the static constructor before the first access to any static
 * member, so no setup call is needed. Z_CLASS_IN_NAMESPACE is the only method; it formats a
 * private key with a class name and a namespace name. ComVisible(false) keeps the type hidden from
 * COM clients.
 */
using System.Runtime.InteropServices;

namespace IBM.Data.Tools.Debugger
{
    /// <summary>
    /// Contains all the resource IDs that we will be using in Data Debugger
    /// </summary>
    [ComVisible(false)]
    public class ResourceIDs
    {
        //Instantiate the resource ids that we need for this framework
        // (i.e. don't reference the db2 IDs here!)
        public static ResourceID FatalException;
        /// <summary>
        /// None of these declarations has an initializer, so each field is null until the static
        /// constructor runs. That constructor always runs before code outside the class can read a
        /// field, so callers never see the null. For example, ProtocolError ends up holding new
        /// ResourceID("ProtocolError").
        /// </summary>
        public static ResourceID ProtocolError;
        public static ResourceID StartedDaemon;
        public static ResourceID FailedToStartDaemon;
        public static ResourceID StoppedDaemon;
        public static ResourceID FailedToStopDaemon;
        public static ResourceID CommandExecutionTimedout;
        public static ResourceID NoConnectionAvailable;
        public static ResourceID DebuggerAlreadyRunning;
        public static ResourceID ConnectionNotFound;
        public static ResourceID TaskCreationFailed;
        public static ResourceID SchemaNameNotSpecified;
        public static ResourceID SpecificNameNotSpecified;
        public static ResourceID DaemonManagerNotFound;
        public static ResourceID UserPrivilegeError;
        public static ResourceID ManagerCommunicationError;
        public static ResourceID RoutineNotFoundError;
        public static ResourceID RoutineNotSupportedError;
        public static ResourceID ConnectionNotFoundError;
        public static ResourceID ConnectionTimeoutError;
        public static ResourceID ClientNotFoundError;
        public static ResourceID ClientAlreadyExistsError;
        public static ResourceID DebuggerProtocolError;
        public static ResourceID DebuggerProtocolErrorNoToken;
        public static ResourceID DebugProjectCaption;
        public static ResourceID StepIntoExceptionCaption;
        public static ResourceID ExecuteExceptionCaption;
        /// <summary>
        /// The Status* fields are keys that differ only in name, like every other field here.
        /// Nothing in this class links them to each other or puts them in an order.
        /// </summary>
        public static ResourceID StatusStartingDaemon;
        public static ResourceID StatusStartingSession;
        public static ResourceID StatusRunningSession;
        public static ResourceID StatusStoppingSession;
        public static ResourceID StatusStoppingDaemon;
        public static ResourceID StatusNotRunning;
        public static ResourceID AddDebuggerProjectCaption;
        public static ResourceID RemoveDebuggerProjectCaption;
        public static ResourceID SessionManagerAdminTitle;
        public static ResourceID DebuggerTaskStatusTitle;
        /// <summary>
        /// The TaskStatus* keys are set up in the same way as the rest; their order in the source
        /// has no effect on the values they get.
        /// </summary>
        public static ResourceID TaskStatusPending;
        public static ResourceID TaskStatusRunning;
        public static ResourceID TaskStatusCompleted;
        public static ResourceID TaskStatusCancelled;
        public static ResourceID LookingUpSessionManager;
        public static ResourceID PingingSessionManager;
        public static ResourceID StartingSessionManager;
        public static ResourceID EndingSessionManager;
        public static ResourceID SessionManagerConnectionNotValid;
        public static ResourceID SessionManagerConnectionNotSpecified;
        public static ResourceID SessionManagerPasswordNotAvailable;
        /// <summary>
        /// Capitals inside names such as DB2SQL are kept exactly as written, because the field name
        /// is passed unchanged to the ResourceID constructor.
        /// </summary>
        public static ResourceID EnableDB2SQLDebuggingCommandCaption;
        public static ResourceID RemoveDB2SQLDebuggingCommandCaption;
        public static ResourceID AddFlavorPrompt;
        public static ResourceID AddFlavorTitle;
        public static ResourceID RemoveFlavorTitle;
        public static ResourceID RemoveFlavorPrompt;
        public static ResourceID UnifiedDebuggerProjectPropertyPageTitle;
        public static ResourceID SessionManagerConnectionLabel;
        public static ResourceID SessionManagerPortLabel;
        public static ResourceID EnableIBMDebuggingLabel;
        public static ResourceID ConnectionPasswordMissingMessage;
        public static ResourceID TaskStatusWindowPaneExceptionMessage;
        public static ResourceID TaskExecutionFailed;
        public static ResourceID OpeningConnectionMessage;
        public static ResourceID ConnectionAssociationResetDescription;
        public static ResourceID ConnectionAssociationResetLabel;
        public static ResourceID StartingDebugger;
        public static ResourceID StoppingDebugger;
        public static ResourceID TaskStatusCancelButtonLabel;
        public static ResourceID TaskStatusNoTaskDescription;
        public static ResourceID EnablingExternalDebuggingFailed;
        /// <summary>
        /// Each of these *DebuggingException fields is a separate key; none of them is an exception
        /// object.
        /// </summary>
        public static ResourceID VHostDebuggingException;
        public static ResourceID RemoteDebuggingException;
        public static ResourceID NativeDebuggingException;
        public static ResourceID ScriptDebuggingException;
        public static ResourceID SQLServerDebuggingException;
        public static ResourceID ShowDebuggerTaskStatusCaption;
        /// <summary>
        /// This field is a ResourceID built from the string "DefaultSessionManagerPortMagicValue",
        /// like its neighbours. It does not hold a port number itself.
        /// </summary>
        public static ResourceID DefaultSessionManagerPortMagicValue;
        public static ResourceID InvalidSessionManagerPortValue;
        public static ResourceID SessionManagerConnectionNotSpecifiedInProject;
        public static ResourceID SessionManagerConnectionNotValidInProject;
        public static ResourceID SessionManagerNotSupported;

        /// <summary>
        /// A second block follows the same pattern. The blank line above only groups the source;
        /// the reflection loop takes fields from both blocks alike.
        /// </summary>
        public static ResourceID BeginGroupTraceGeneric;
        public static ResourceID Caret_Return;
        public static ResourceID Colon;
        public static ResourceID DaemonCommandErrorPrefix;
        public static ResourceID DaemonDiedUnexpectedly;
        public static ResourceID DaemonStartedLinePrefix;
        public static ResourceID DaemonTimeoutInStart;
        public static ResourceID Daemon_Host;
        /// <summary>
        /// Upper-case names with underscores must keep their exact spelling and case, because the
        /// name string itself becomes the ResourceID's argument. Renaming a field changes that
        /// argument.
        /// </summary>
        public static ResourceID E_APPENDED_DESCRIPTION;
        public static ResourceID E_CANNOT_START_SESSION_MANAGER;
        public static ResourceID E_CANNOT_START_SESSION_MANAGER_REMOTELY;
        public static ResourceID E_DEBUGGER_COMMAND_TIMEOUT;
        public static ResourceID E_NO_CONNECTION_AVAILABLE;
        public static ResourceID E_PING_SESSION_MANAGER;
        public static ResourceID E_SESSION_MANAGER_HOST_MISMATCH;
        public static ResourceID E_SESSION_MANAGER_START_TIMEOUT;
        public static ResourceID FailedExceptionPrefix;
        public static ResourceID FailedToLocateDB2Java;
        public static ResourceID FailedToLocateSessionManager;
        public static ResourceID Settings_DefaultDaemonHost;
        public static ResourceID Settings_LocalHost;
        public static ResourceID Title_Errors;
        /// <summary>
        /// The long Trace_ names become their ResourceID arguments word for word, for example
        /// "Trace_RemoteDaemonManager_Stop". Two fields whose names differ only in case would still
        /// produce two distinct arguments.
        /// </summary>
        public static ResourceID Trace_RemoteDaemonManager_BuildEndSessionManagerCommand;
        public static ResourceID Trace_RemoteDaemonManager_BuildLookupSessionManagerCommand;
        public static ResourceID Trace_RemoteDaemonManager_BuildPingSessionManagerCommand;
        public static ResourceID Trace_RemoteDaemonManager_BuildRunSessionManagerCommand;
        public static ResourceID Trace_RemoteDaemonManager_CloseConnection;
        public static ResourceID Trace_RemoteDaemonManager_CloseConnection_Closed;
        public static ResourceID Trace_RemoteDaemonManager_CloseConnection_Closing;
        public static ResourceID Trace_RemoteDaemonManager_CloseConnection_Closing2;
        public static ResourceID Trace_RemoteDaemonManager_CreateCommand;
        public static ResourceID Trace_RemoteDaemonManager_CreateConnection;
        public static ResourceID Trace_RemoteDaemonManager_EndSessionManager;
        public static ResourceID Trace_RemoteDaemonManager_ExecuteCommandAndWait;
        public static ResourceID Trace_RemoteDaemonManager_ExecuteCommandAndWait_Executing;
        public static ResourceID Trace_RemoteDaemonManager_LookupSessionManager;
        public static ResourceID Trace_RemoteDaemonManager_LookupSessionManagerCommand;
        public static ResourceID Trace_RemoteDaemonManager_LookupSessionManager_Port;
        public static ResourceID Trace_RemoteDaemonManager_LookupSessionManager_Result;
        public static ResourceID Trace_RemoteDaemonManager_LookupSessionManager_Succeeded;
        public static ResourceID Trace_RemoteDaemonManager_OpenConnectionAndBeginTransaction;
        public static ResourceID Trace_RemoteDaemonManager_OpenConnectionAndBeginTransaction_CheckingConnection;
        public static ResourceID Trace_RemoteDaemonManager_OpenConnectionAndBeginTransaction_CreatingConnection;
        public static ResourceID Trace_RemoteDaemonManager_PingSessionManager;
        public static ResourceID Trace_RemoteDaemonManager_PingSessionManager_Input;
        public static ResourceID Trace_RemoteDaemonManager_RemoteDaemonManager_contructor;
        public static ResourceID Trace_RemoteDaemonManager_RollbackAndClose;
        public static ResourceID Trace_RemoteDaemonManager_RollbackAndClose_rolling;
        public static ResourceID Trace_RemoteDaemonManager_RunSessionManager;
        public static ResourceID Trace_RemoteDaemonManager_RunSessionManagerThread;
        public static ResourceID Trace_RemoteDaemonManager_RunSessionManagerThread_Aborting;
        public static ResourceID Trace_RemoteDaemonManager_RunSessionManagerThread_Failed;
        public static ResourceID Trace_RemoteDaemonManager_RunSessionManagerThread_OpeningConnection;
        public static ResourceID Trace_RemoteDaemonManager_RunSessionManagerThread_PingFailed;
        public static ResourceID Trace_RemoteDaemonManager_RunSessionManagerThread_Pinging;
        public static ResourceID Trace_RemoteDaemonManager_RunSessionManagerThread_Started;
        public static ResourceID Trace_RemoteDaemonManager_RunSessionManagerThread_Waiting;
        public static ResourceID Trace_RemoteDaemonManager_Start;
        public static ResourceID Trace_RemoteDaemonManager_StartSessionManager;
        public static ResourceID Trace_RemoteDaemonManager_StartSessionManagerThread;
        public static ResourceID Trace_RemoteDaemonManager_StartSessionManager_Failed;
        public static ResourceID Trace_RemoteDaemonManager_StartSessionManager_NotRunning;
        public static ResourceID Trace_RemoteDaemonManager_StartSessionManager_Started;
        public static ResourceID Trace_RemoteDaemonManager_StartSessionManager_Starting;
        public static ResourceID Trace_RemoteDaemonManager_StartSessionManager_Succeeded;
        public static ResourceID Trace_RemoteDaemonManager_StartSessionManager_Unexpected;
        public static ResourceID Trace_RemoteDaemonManager_Stop;
        public static ResourceID Trace_RemoteDaemonManager_closeConnection;
        /// <summary>
        /// This is the last public key. To add a key, declare another static ResourceID field; the
        /// static constructor finds it without any list to update.
        /// </summary>
        public static ResourceID Z_IBM_DEBUGGER_CONNECTION;

        /// <summary>
        /// Returns a string, not a ResourceID. It formats the private Z_CLASS_IN_NAMESPACE_FORMAT
        /// key with the two names. Because this is a static member, calling it first triggers the
        /// static constructor, so that field has been set by the time it is read.
        /// </summary>
        public static string Z_CLASS_IN_NAMESPACE(string className, string namespaceName)
        {
            // FormatString receives the class name first and the namespace name second. Swapping
            // the two array entries would hand it the values in reverse order.
            return Z_CLASS_IN_NAMESPACE_FORMAT.FormatString(new object[] { className, namespaceName });
        }
        /// <summary>
        /// This field is private, so it is only set because the reflection call includes
        /// BindingFlags.NonPublic. Without that flag it would stay null, and Z_CLASS_IN_NAMESPACE
        /// would throw a NullReferenceException when it dereferences it. It being declared after
        /// the method that uses it makes no difference.
        /// </summary>
        private static ResourceID Z_CLASS_IN_NAMESPACE_FORMAT;

        // Every field is a ResourceID named after itself.
        static ResourceIDs()
        {
            // Only static fields are requested, so SetValue gets null as its target. The type
            // check is an exact match: a field declared with a type derived from ResourceID, or of
            // any other type, would be skipped and left at its default. GetFields does not promise
            // any order, but the order does not matter here, because each assignment depends only
            // on its own field's name.
            foreach (System.Reflection.FieldInfo field in typeof(ResourceIDs).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (field.FieldType == typeof(ResourceID))
                    field.SetValue(null, new ResourceID(field.Name));
        }

    }
}
