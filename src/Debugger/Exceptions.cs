/*
 * Defines the exception types the debugger raises, all rooted in DebuggerException and all hidden
 * from COM. Most subclasses take no arguments and pass a fixed ResourceID whose localized text,
 * loaded through LoadString, becomes the message. DebuggerProtocolException derives its message
 * from data: it turns a numeric return code, message code and optional token into text, preferring
 * specific resources for known error codes. The daemon start and stop exceptions also accept a
 * custom message or an inner exception.
 */
using System;
using System.Runtime.InteropServices;
using IBM.Data.Tools.Debugger.Unified;

namespace IBM.Data.Tools.Debugger
{
    /// <summary>
    /// Common base for every debugger exception here, so callers can catch the whole family with
    /// one handler. ComVisible(false) keeps these types out of the COM type library.
    /// </summary>
    [ComVisible(false)]
    public class DebuggerException : ApplicationException
    {
        public DebuggerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Resolves the ResourceID into its localized string with LoadString before handing it to
        /// ApplicationException, so the message is plain text from then on.
        /// </summary>
        public DebuggerException(ResourceID resourceID)
           : base(resourceID.LoadString())
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException for callers that need the underlying
        /// failure.
        /// </summary>
        public DebuggerException(string message, Exception inner)
            : base(message, inner)
        {
        }

    }

    /// <summary>
    /// Like most classes below, adds no members and only fixes the message to one resource, so the
    /// type itself identifies the failure for catch clauses.
    /// </summary>
    [ComVisible(false)]
    public class ConnectionNotFoundException : DebuggerException
    {
        public ConnectionNotFoundException()
            : base(ResourceIDs.ConnectionNotFound)
        {
        }
    }

    [ComVisible(false)]
    public class TaskCreationFailedException : DebuggerException
    {
        public TaskCreationFailedException()
            : base(ResourceIDs.TaskCreationFailed)
        {
        }
    }

    /// <summary>
    /// Unlike its siblings, it has no built-in resource and takes the message text from the caller.
    /// </summary>
    [ComVisible(false)]
    public class TaskExecutionFailedException : DebuggerException
    {
        public TaskExecutionFailedException(string message)
            : base(message)
        {
        }
    }

    [ComVisible(false)]
    public class SchemaNameNotSpecifiedException : DebuggerException
    {
        public SchemaNameNotSpecifiedException()
            : base(ResourceIDs.SchemaNameNotSpecified)
        {
        }
    }

    [ComVisible(false)]
    public class SpecificNameNotSpecifiedException : DebuggerException
    {

        public SpecificNameNotSpecifiedException()
            : base(ResourceIDs.SpecificNameNotSpecified)
        {
        }
    }

    [ComVisible(false)]
    public class DaemonManagerNotFoundException : DebuggerException
    {
        public DaemonManagerNotFoundException()
            : base(ResourceIDs.DaemonManagerNotFound)
        {
        }
    }

    /// <summary>
    /// Carries the raw return code, message code and token alongside a readable message derived
    /// from them.
    /// </summary>
    [ComVisible(false)]
    public class DebuggerProtocolException : DebuggerException
    {
        /// <summary>
        /// Hold the inputs after null is replaced by an empty string; the two-argument constructor
        /// stores an empty token.
        /// </summary>
        private int m_rc;
        private string m_messageCode, m_messageToken;

        /// <summary>
        /// The message is computed in the base-constructor call, before the fields are assigned,
        /// which is why it goes through a static helper that takes the values as arguments.
        /// </summary>
        public DebuggerProtocolException(int rc, string messageCode)
            : base(GetMessageForException(rc, messageCode ?? "", ""))
        {
            this.m_rc = rc;
            this.m_messageCode = messageCode ?? "";
            this.m_messageToken = "";
        }

        public DebuggerProtocolException(int rc, string messageCode, string messageToken)
            : base(GetMessageForException(rc, messageCode ?? "", messageToken ?? ""))
        {
            this.m_rc = rc;
            this.m_messageCode = messageCode ?? "";
            this.m_messageToken = messageToken ?? "";
        }

        /// <summary>
        /// Maps the return code to text in a fixed order. Eight known ErrorCode values each get
        /// their own resource, and anything else falls back to a generic protocol message built
        /// from the code, message code and token. For example, an rc that matches none of the
        /// eight, with code "C1" and an empty token, is formatted with the no-token resource and
        /// the values {rc, "C1"}. With token "T", the three-value resource is used instead.
        /// </summary>
        private static string GetMessageForException(int rc, string messageCode, string messageToken)
        {
            string exceptionMessage = "";
            try
            {
                // Casting an int to an enum does not check that the value is a defined member, so
                // unknown codes fail every comparison and reach the fallbacks.
                ErrorCode errorCode = (ErrorCode)rc;

                if (errorCode == ErrorCode.CLI_NOT_FOUND)
                {
                    exceptionMessage = ResourceIDs.ClientNotFoundError.ToString();
                }
                else if (errorCode == ErrorCode.CLIENT_ALREADY_EXISTS)
                {
                    exceptionMessage = ResourceIDs.ClientAlreadyExistsError.ToString();
                }
                else if (errorCode == ErrorCode.CON_TIMEOUT)
                {
                    exceptionMessage = ResourceIDs.ConnectionTimeoutError.ToString();
                }
                else if (errorCode == ErrorCode.CON_NOT_FOUND)
                {
                    exceptionMessage = ResourceIDs.ConnectionNotFound.ToString();
                }
                else if (errorCode == ErrorCode.RTN_NOT_SUPPORTED)
                {
                    exceptionMessage = ResourceIDs.RoutineNotSupportedError.ToString();
                }
                else if (errorCode == ErrorCode.RTN_NOT_FOUND)
                {
                    exceptionMessage = ResourceIDs.RoutineNotFoundError.ToString();
                }
                else if (errorCode == ErrorCode.MGR_COMMUNICATION)
                {
                    exceptionMessage = ResourceIDs.ManagerCommunicationError.ToString();
                }
                else if (errorCode == ErrorCode.USER_PRIVILEGE)
                {
                    exceptionMessage = ResourceIDs.UserPrivilegeError.ToString();
                }
                else if (messageToken != "")
                {
                    exceptionMessage = ResourceIDs.DebuggerProtocolError.FormatString(new string[] { rc.ToString(), messageCode ?? "", messageToken ?? "" });
                }
                else
                {
                    exceptionMessage = ResourceIDs.DebuggerProtocolErrorNoToken.FormatString(new string[] { rc.ToString(), messageCode ?? "" });
                }
            }
            catch { }

            return exceptionMessage;
        }
    }

    /// <summary>
    /// Offers four constructor shapes, letting callers keep the default failure text or supply
    /// their own, with or without the underlying exception.
    /// </summary>
    [ComVisible(false)]
    public class DaemonStartException : DebuggerException
    {
        public DaemonStartException()
            : base(ResourceIDs.FailedToStartDaemon)
        {
        }

        /// <summary>
        /// The ResourceID is cast to string because the base class has no constructor that takes a
        /// ResourceID together with an inner exception.
        /// </summary>
        public DaemonStartException(Exception inner)
            : base((string)ResourceIDs.FailedToStartDaemon, inner)
        {
        }

        public DaemonStartException(string message)
            : base(message)
        {
        }

        public DaemonStartException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Mirrors DaemonStartException, with the stop-failure resource as its default message.
    /// </summary>
    [ComVisible(false)]
    public class DaemonStopException : DebuggerException
    {
        public DaemonStopException()
            : base(ResourceIDs.FailedToStopDaemon)
        {
        }

        /// <summary>
        /// Same string cast as the start exception, needed to pair the resource text with the inner
        /// exception.
        /// </summary>
        public DaemonStopException(Exception inner)
            : base((string)ResourceIDs.FailedToStopDaemon, inner)
        {
        }

        public DaemonStopException(string message)
            : base(message)
        {
        }

        public DaemonStopException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    [ComVisible(false)]
    public class ProtocolException : DebuggerException
    {
        public ProtocolException()
            : base(ResourceIDs.ProtocolError)
        {
        }
    }

    [ComVisible(false)]
    public class CommandExecutionException : DebuggerException
    {
        /// <summary>
        /// Its fixed message is the command-execution timeout resource.
        /// </summary>
        public CommandExecutionException()
            : base(ResourceIDs.CommandExecutionTimedout)
        {
        }
    }

    [ComVisible(false)]
    public class NoConnectionAvailableException : DebuggerException
    {
        public NoConnectionAvailableException()
            : base(ResourceIDs.NoConnectionAvailable)
        {
        }
    }

    [ComVisible(false)]
    public class DebuggerAlreadyRunningException : DebuggerException
    {
        public DebuggerAlreadyRunningException()
            : base(ResourceIDs.DebuggerAlreadyRunning)
        {
        }
    }

    /// <summary>
    /// The four session-manager connection exceptions differ only in their resource, so callers
    /// distinguish these cases by type rather than by parsing the message.
    /// </summary>
    [ComVisible(false)]
    public class SessionManagerConnectionNotSpecified : DebuggerException
    {
        public SessionManagerConnectionNotSpecified()
            : base(ResourceIDs.SessionManagerConnectionNotSpecified)
        {
        }
    }

    [ComVisible(false)]
    public class SessionManagerConnectionNotValidInProject : DebuggerException
    {
        public SessionManagerConnectionNotValidInProject()
            : base(ResourceIDs.SessionManagerConnectionNotValidInProject)
        {
        }
    }

    [ComVisible(false)]
    public class SessionManagerConnectionNotSpecifiedInProject : DebuggerException
    {
        public SessionManagerConnectionNotSpecifiedInProject()
            : base(ResourceIDs.SessionManagerConnectionNotSpecifiedInProject)
        {
        }
    }

    [ComVisible(false)]
    public class SessionManagerConnectionNotValid : DebuggerException
    {
        public SessionManagerConnectionNotValid()
            : base(ResourceIDs.SessionManagerConnectionNotValid)
        {
        }
    }


    [ComVisible(false)]
    public class SessionManagerPasswordNotAvailable : DebuggerException
    {
        public SessionManagerPasswordNotAvailable()
            : base(ResourceIDs.SessionManagerPasswordNotAvailable)
        {
        }
    }


    [ComVisible(false)]
    public class TaskStatusWindowPaneException : DebuggerException
    {
        public TaskStatusWindowPaneException()
            : base(ResourceIDs.TaskStatusWindowPaneExceptionMessage)
        {
        }
    }

    [ComVisible(false)]
    public class EnablingExternalDebuggingFailedException : DebuggerException
    {
        public EnablingExternalDebuggingFailedException()
            : base(ResourceIDs.EnablingExternalDebuggingFailed)
        {
        }
    }

    /// <summary>
    /// The five debugging-mode classes from here on (VHost, script, native, SQL Server and remote)
    /// each carry only their own resource message.
    /// </summary>
    [ComVisible(false)]
    public class VHostDebuggingException : DebuggerException
    {
        public VHostDebuggingException()
            : base(ResourceIDs.VHostDebuggingException)
        {
        }
    }

    [ComVisible(false)]
    public class ScriptDebuggingException : DebuggerException
    {
        public ScriptDebuggingException()
            : base(ResourceIDs.ScriptDebuggingException)
        {
        }
    }

    [ComVisible(false)]
    public class NativeDebuggingException : DebuggerException
    {
        public NativeDebuggingException()
            : base(ResourceIDs.NativeDebuggingException)
        {
        }
    }

    [ComVisible(false)]
    public class SQLServerDebuggingException : DebuggerException
    {
        public SQLServerDebuggingException()
            : base(ResourceIDs.SQLServerDebuggingException)
        {
        }
    }

    [ComVisible(false)]
    public class RemoteDebuggingException : DebuggerException
    {
        public RemoteDebuggingException()
            : base(ResourceIDs.RemoteDebuggingException)
        {
        }
    }

    /// <summary>
    /// Thrown with fixed text only; the port value itself is not included in the message.
    /// </summary>
    [ComVisible(false)]
    public class InvalidSessionPortValueException : DebuggerException
    {
        public InvalidSessionPortValueException()
            : base(ResourceIDs.InvalidSessionManagerPortValue)
        {
        }
    }

    /// <summary>
    /// Like the rest, a parameterless type whose message is a single resource string.
    /// </summary>
    [ComVisible(false)]
    public class SessionManagerNotSupportedException : DebuggerException
    {
        public SessionManagerNotSupportedException()
            : base(ResourceIDs.SessionManagerNotSupported)
        {
        }
    }  
}
