/*
 * Provides one shared trace source, built from this assembly, used for all tracing and error
 * logging.
 */
namespace NorteNor
{
    internal static class DP
    {
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
