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
        public static ResourceID EnableDB2SQLDebuggingCommandCaption;
        public static ResourceID RemoveDB2SQLDebuggingCommandCaption;
        public static ResourceID AddFlavorPrompt;
        public static ResourceID AddFlavorTitle;
        public static ResourceID RemoveFlavorTitle;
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
        public static ResourceID VHostDebuggingException;
        public static ResourceID RemoteDebuggingException;
        public static ResourceID NativeDebuggingException;
        public static ResourceID ScriptDebuggingException;
        public static ResourceID SQLServerDebuggingException;
        public static ResourceID ShowDebuggerTaskStatusCaption;
        public static ResourceID DefaultSessionManagerPortMagicValue;
        public static ResourceID InvalidSessionManagerPortValue;
        public static ResourceID SessionManagerConnectionNotSpecifiedInProject;
        public static ResourceID SessionManagerConnectionNotValidInProject;
        public static ResourceID SessionManagerNotSupported;

    }
}
