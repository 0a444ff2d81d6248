/*
 * Checks that DebugSessionService reports a newly opened debuggee connection to its listener. The
 * reported debug info starts with the string the service was given, and the connection string is
 * passed on unchanged.
 */
using System.Collections.Concurrent;
using System.Threading;
using IBM.Data.DB2;
using IBM.Data.Tools.Debugger.IDE;
using Xunit;

namespace Debugger.Tests
{
    /// <summary>The IDE services (issue 9) against the server stand-in.</summary>
    public partial class IdeTests
    {
        const string ConnectionString = Server.ConnectionString;

        class Listener : IConnectionListener
        {
            /// <summary>
            /// The report may come on another thread; the blocking collection lets the test wait up
            /// to 10 seconds for it.
            /// </summary>
            public readonly BlockingCollection<string[]> Connections = new BlockingCollection<string[]>();
            public void NewConnection(string debugInfo, string connectionString) { Connections.Add(new[] { debugInfo, connectionString }); }
        }

        [Fact]
        public void DebugSessionServiceHandsANewDebuggeeConnectionToItsListener()
        {
            Listener listener = new Listener();
            DebugSessionService service = DebugSessionService.getService();
            service.ConnectionListener = listener;
            service.DebugInfoString = "M1,T2";
            try
            {
                using (DB2Connection debuggee = new DB2Connection(ConnectionString))
                    debuggee.Open();
                string[] connection;
                Assert.True(listener.Connections.TryTake(out connection, 10000));
                Assert.StartsWith("M1,T2,C", connection[0]);
                Assert.Equal(ConnectionString, connection[1]);
            }
            finally
            {
                // The service from getService is shared process-wide, so it is reset here and
                // later tests find no listener and no debug info.
                service.DebugInfoString = "";
                service.ConnectionListener = null;
            }
        }
    }
}
