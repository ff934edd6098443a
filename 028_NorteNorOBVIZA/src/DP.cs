/*
 * Gives this assembly one trace source named after its manifest module.
 */
namespace NorteNor
{
    internal static class DP
    {
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
