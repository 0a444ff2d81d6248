/*
 * A fixed set of named connection states. The static constructor creates Mapped, Unmapped and
 * Unknown, and each private constructor call registers its instance in s_states. FromString finds
 * a state by its description and falls back to Unknown when none matches, so states can be
 * compared by reference.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IBM.Data.Tools.Debugger
{
  [ComVisible(false)]
  public sealed class DebuggerConnectionState
  {
    private DebuggerConnectionState(string description)
    {
      this.description = description;

      // s_states has no initializer, so the first state constructed creates the list.
      if (s_states == null)
        s_states = new List<DebuggerConnectionState>();
      s_states.Add(this);
    }

    public override string ToString()
    {
      return description;
    }

    internal static DebuggerConnectionState FromString(string stateString)
    {
      // The comparison is exact and case-sensitive, so "mapped" or null yields Unknown.
      DebuggerConnectionState retVal = Unknown;
      foreach (DebuggerConnectionState state in s_states)
      {
        if (state.description == stateString)
        {
          retVal = state;
          break;
        }
      }
      return retVal;
    }

    static DebuggerConnectionState()
    {
      Mapped = new DebuggerConnectionState("Mapped");
      Unmapped = new DebuggerConnectionState("Unmapped");
      Unknown = new DebuggerConnectionState("Unknown");
    }

    private string description;
    public static DebuggerConnectionState Mapped;
    public static DebuggerConnectionState Unmapped;
    public static DebuggerConnectionState Unknown;
    private static List<DebuggerConnectionState> s_states;
  }
}
