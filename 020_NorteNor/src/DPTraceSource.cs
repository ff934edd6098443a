/*
 * A trace source that sends records to a file listener shared by every source built with the same
 * module name; it gets that listener only if the options report tracing enabled when it is
 * constructed. Hdr writes a Start event and returns an IDisposable whose Dispose writes the
 * matching Stop, so a using block brackets a method's trace. Message and Error write Information
 * and Error data under the KindOfEvent ids. Each call checks Options.IsEnabled again, which the
 * options object reloads from the registry at most every 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace NorteNor
{
    /// <summary>
    /// DPTraceSource class
    ///
    /// Trace source that sends method enter/exit, message and error records to a file listener
    /// shared per calling module. Tracing is switched on or off by <see cref="DPTraceOptions"/>.
    /// </summary>
    public class DPTraceSource : TraceSource
    {
        /// <summary>
        /// Process-wide listeners keyed by module name, so sources for one module write through one
        /// listener and one file; GetListenerByName locks on the dictionary.
        /// </summary>
        private static readonly Dictionary<string, DPTraceFileListener> listeners = new Dictionary<string, DPTraceFileListener>();

        private enum KindOfEvent
        {
            Error = 2,
            Data = 8
        }

        public DPTraceOptions Options { get; private set; }

        public DPTraceSource(Assembly assembly)
            : this(assembly.ManifestModule.Name)
        {
        }

        public DPTraceSource(string callingModuleName)
            : this(callingModuleName, DPTraceOptions.Default)
        {
        } 

        internal DPTraceSource(string callingModuleName, DPTraceOptions options)
            : base(string.IsNullOrEmpty(callingModuleName) ? "DPTraceSource" : callingModuleName, options.IsEnabled ? SourceLevels.All : SourceLevels.Off)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            Options = options;
            // Drops any listener the base constructor attached, such as the default one, so that
            // output goes only to the file listener.
            Listeners.Clear();

            if (options.IsEnabled)
            {
                Listeners.Add(GetListenerByName(callingModuleName));
            }
        }

        private class DPTraceHeaderEnd : IDisposable
        {
            private readonly string methodName;
            private readonly TraceSource traceSource;

            public DPTraceHeaderEnd(
                string methodName,
                TraceSource traceSource)
            {
                this.methodName = methodName;
                this.traceSource = traceSource;
            }

            public void Dispose()
            {
                // Uses event id 1, the same as the Start written by Hdr.
                traceSource.TraceEvent(TraceEventType.Stop, 1, methodName);
            }
        }

        public IDisposable Hdr(string header)
        {
            // A null result still works in a using statement, so callers need no check of their
            // own when tracing is off.
            if (!ShouldTrace(TraceEventType.Information)) return null;
            var result = new DPTraceHeaderEnd(header, this);
            TraceEvent(TraceEventType.Start, 1, header);
            return result;
        }

        public IDisposable Hdr(string className, string methodName)
        {
            return Hdr(className + "." + methodName);
        }

        public IDisposable Hdr<T>([CallerMemberName] string methodName = null)
        {
            return Hdr(typeof(T).Name + "." + methodName);
        }
        
        public IDisposable Hdr<T>(T instance, [CallerMemberName] string methodName = null)
        {
            return Hdr(typeof(T).Name + "." + methodName);
        }
        
        public IDisposable HdrWithHash<T>(T instance, [CallerMemberName] string methodName = null)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            // Example: an instance of Foo with hash code 42, called from Bar, yields the header
            // "Foo(42).Bar".
            return Hdr(string.Format("{0}({1}).{2}", typeof (T).Name, instance.GetHashCode(), methodName));
        }

        public void Message(string message)
        {
            if (!ShouldTrace(TraceEventType.Information)) return;
            // The id is (int)KindOfEvent.Data, which is 8.
            TraceData(TraceEventType.Information, (int)KindOfEvent.Data, message);
        }

        public void Message(string format, params object[] args)
        {
            if (format == null) throw new ArgumentNullException("format");
            if (args == null) throw new ArgumentNullException("args");
            Message(string.Format(format, args));
        }

        /// <summary>Traces an error when the condition does not hold.</summary>
        public void Assert(bool condition)
        {
            // A false condition becomes an ordinary Error record with a fixed text.
            if (!condition) Error("Assertion failed.");
        }

        public void Error(string error)
        {
            if (!ShouldTrace(TraceEventType.Error)) return;
            TraceData(TraceEventType.Error, (int) KindOfEvent.Error, error);
        }

        public void Error(Exception exception)
        {
            if (exception == null) throw new ArgumentNullException("exception");
            if (!ShouldTrace(TraceEventType.Error)) return;
            TraceData(TraceEventType.Error, (int)KindOfEvent.Error, exception);
        }

        private bool ShouldTrace(TraceEventType traceEventType)
        {
            // Both gates must pass: the options reloaded from the registry and the level fixed at
            // construction.
            return Options.IsEnabled && Switch.ShouldTrace(traceEventType);
        }

        private static DPTraceFileListener GetListenerByName(string name)
        {
            DPTraceFileListener result;
            lock (listeners)
            {
                // The first call for a name creates the listener; every later call for that name
                // returns the same one.
                if (!listeners.TryGetValue(name, out  result))
                {
                    result = new DPTraceFileListener(name);
                    listeners[name] = result;
                }
            }
            return result;
        }
    }
}
