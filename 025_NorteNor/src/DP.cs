/*
 * Shares one trace source, created for this assembly, for logging.
 */
namespace NorteNor
{
    internal static class DP
    {
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
