/*
 * Holds one shared DPTraceSource, built from this assembly, for tracing calls.
 */
namespace NorteNor
{
    internal static class DP
    {
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
