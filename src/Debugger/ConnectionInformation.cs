/*
 * A plain data holder that pairs a connection's name, connection string and provider with its
 * debugger mapping state, hidden from COM.
 */
using System.Runtime.InteropServices;

namespace IBM.Data.Tools.Debugger
{
  [ComVisible(false)]
  public class ConnectionInformation
  {
    public DebuggerConnectionState State;
    public string ConnectionName;
    public string ConnectionString;
    public string ProviderName;
  }
}
