/*
 * Gives the assembly one shared trace source, built from the assembly itself and reachable as
 * DP.Trace.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace NorteNor
{
    internal static class DP
    {
        /// <summary>Assembly trace source.</summary>
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
