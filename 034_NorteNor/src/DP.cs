/*
 * Exposes one shared trace source, created for this assembly, for diagnostics.
 */
using System.Diagnostics;

namespace NorteNor
{
    internal static class DP
    {
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
