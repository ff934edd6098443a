/*
 * Holds the assembly-wide trace source that the classes use as DP.Trace.
 */
namespace NorteNor {
  internal static class DP {
    public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
  }
}
