/*
 * Checks parts of the package that need no server. The process-wide DebugOutput registry must fan
 * each message out to every registered sink until that sink is removed. Exceptions must pick their
 * message by error code and by whether a token is given. A task status must give its text, and the
 * XML sanitizer must rewrite control characters.
 */
using System.Collections.Generic;
using IBM.Data.Tools.Debugger;
using IBM.Data.Tools.Debugger.Unified;
using Xunit;

// The package keeps process-wide state (debug outputs, the package instance, the server stand-in): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Debugger.Tests
{
    public class FoundationTests
    {
        /// <summary>
        /// Keeps every message it is handed, in order, so a test can see which messages reached
        /// this output.
        /// </summary>
        class Sink : IDebugOutput
        {
            public readonly List<string> Messages = new List<string>();
            public void outputDebugString(string message) { Messages.Add(message); }
        }

        [Fact]
        public void DebugOutputReachesEveryRegisteredOutputUntilRemoved()
        {
            Sink first = new Sink(), second = new Sink();
            DebugOutput.AddDebugOutput(first);
            DebugOutput.AddDebugOutput(second);
            DebugOutput.OutputDebugString("one");
            DebugOutput.RemoveDebugOutput(first);
            DebugOutput.OutputDebugString("two");
            DebugOutput.RemoveDebugOutput(second);
            // "two" is sent after first is removed, so only second, which is still registered,
            // gets it.
            Assert.Equal(new[] { "one" }, first.Messages);
            Assert.Equal(new[] { "one", "two" }, second.Messages);
        }

        [Fact]
        public void ExceptionsCarryTheirResourceMessage()
        {
            Assert.Equal("NoConnectionAvailable", new NoConnectionAvailableException().Message);
            Assert.Equal("RoutineNotFoundError", new DebuggerProtocolException((int)ErrorCode.RTN_NOT_FOUND, "c").Message);
            Assert.Equal("UserPrivilegeError", new DebuggerProtocolException((int)ErrorCode.USER_PRIVILEGE, "c", "t").Message);
            // RTN_NOT_FOUND and USER_PRIVILEGE have messages of their own. Any other code, -999
            // here, falls back to a general message, and whether a token is passed decides which
            // of the two general messages is used.
            Assert.Equal("DebuggerProtocolError", new DebuggerProtocolException(-999, "c", "t").Message);
            Assert.Equal("DebuggerProtocolErrorNoToken", new DebuggerProtocolException(-999, "c").Message);
        }

        [Fact]
        public void TaskStatusReadsItsDescriptionThroughItsResourceId()
        {
            Assert.Equal("TaskStatusRunning", TaskStatus.Running.ToString());
        }

        [Fact]
        public void XmlSanitizerMapsControlCharacters()
        {
            Assert.Equal("a\tb\r\nc d\ne", XmlSanitizer.sanitizeXml("a\tb\r\nc\u0001d\u0085e"));
        }
    }
}
