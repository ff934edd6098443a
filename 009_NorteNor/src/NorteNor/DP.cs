namespace NorteNor {
    /// <summary> Trace source definition. </summary>
    internal static class DP {
        /// <summary> Logging trace for this library. </summary>
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
