/*
 * Holds one static trace source, created for this assembly, for shared logging calls.
 */
using System.Windows;
using NorteNor.Interop.Core;
using NorteNor.Interop.RecoveryQuestions;

namespace NorteNor
{
    static class DP
    {
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
