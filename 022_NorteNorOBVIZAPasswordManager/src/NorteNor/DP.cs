/*
 * Holds one trace source for the whole assembly, built from the assembly itself.
 */
namespace NorteNor
{
    internal static class DP
    {
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
