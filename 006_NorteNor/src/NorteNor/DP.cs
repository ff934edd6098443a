/*
 * Holds one shared trace source, built for this assembly, for diagnostic logging.
 */
using NorteNor;

namespace NorteNor
{
    static class DP
    {
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
