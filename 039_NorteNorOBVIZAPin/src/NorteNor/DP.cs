namespace NorteNor
{
    internal static class DP
    {
        /// <summary>
        /// Single trace source for the whole assembly, shared by every class here.
        /// </summary>
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
