/*
 * Exposes one trace source, built from this assembly, for shared tracing.
 */
namespace NorteNor
{
    static class DP
    {
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
