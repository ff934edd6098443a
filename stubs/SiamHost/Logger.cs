// Stand-in for the WMI host framework's logger (com.hp.siam.Logger / LogLevel), outside code that
// can't be had: the members the providers call, writing through System.Diagnostics.Trace.
using System.Diagnostics;

namespace com.hp.siam
{
    /// <summary>
    /// info, trace and debug are the three levels a scope writes its markers at; the other
    /// spellings the providers use share their values.
    /// </summary>
    public enum LogLevel
    {
        info,
        trace,
        debug,
        information = info,
        Api = info,
        Progress = info,
        Trace = trace,
        Life = trace,
        verbose = trace,
        Debug = debug,
    }

    public class Logger
    {
        public static Logger Instance { get; } = new Logger();

        public void information(string format, params object[] args) { Write("information", format, args); }
        public void verbose(string format, params object[] args) { Write("verbose", format, args); }
        public void warning(string format, params object[] args) { Write("warning", format, args); }
        public void error(string format, params object[] args) { Write("error", format, args); }
        public void tracein(string format, params object[] args) { Write("tracein", format, args); }
        public void traceout(string format, params object[] args) { Write("traceout", format, args); }

        // A message without arguments is written as it is, so braces in it need no escaping.
        private static void Write(string level, string format, object[] args)
        {
            Trace.WriteLine(args == null || args.Length == 0 ? format : string.Format(format, args), level);
        }
    }
}
