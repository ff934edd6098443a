/*
 * Provides one shared trace source, built from this assembly, for internal use.
 */
namespace NorteNor {
    using System.Diagnostics;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.CompilerServices;

    internal static class DP {
        /// <summary>
        /// Created once when DP is first used, then shared by every caller.
        /// </summary>
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
