

// ReSharper disable once CheckNamespace
namespace NorteNor
{
    // ReSharper disable once UseNameofExpression
    internal static class DP
    {
        // ReSharper disable once InconsistentNaming
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof (DP).Assembly);
    }
}
