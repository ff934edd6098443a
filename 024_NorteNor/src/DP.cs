/*
 * Holds the one trace source, built from this assembly, that the Bluetooth classes log through
 * with Hdr, Message and Error.
 */
namespace NorteNor
{
    static class DP
    {
        public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
    }
}
