/*
 * Shared trace source, created from this assembly, used for logging.
 */
using System.Reflection;

namespace NorteNor
{
    internal static class DP
    {
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
