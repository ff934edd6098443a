using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace NorteNor
{
    /// <summary>
    /// Debug-output listener that shows method nesting by indentation instead of the compact record
    /// letters the file listener writes.
    /// </summary>
    public class DPTraceDebugListener : DefaultTraceListener
    {
        public DPTraceDebugListener()
            : base()
        {
        }

        /// <summary>
        /// Every enter raises the indent by one, so each Start must be paired with a Stop or all
        /// later lines stay shifted.
        /// </summary>
        private void WriteEnter(string methodName)
        {
            if (String.IsNullOrEmpty(methodName))
                methodName = "Unknown method";

            WriteLine(">>>>" + methodName);
            IndentLevel++;
        }

        private void WriteExit(string methodName)
        {
            // Lowering the indent before writing puts the exit line at the same depth as its
            // matching enter line.
            IndentLevel--;
            WriteLine("<<<<" + methodName);
        }

        private void WriteMessage(object data)
        {
            if (data != null)
                WriteLine(data.ToString());
        }

        private void WriteError(object error)
        {
            if (error == null)
                return;

            var exception = error as Exception;
            if (exception != null)
            {
                WriteError(exception);
            }
            else
            {
                WriteLine(error.ToString());
            }
        }

        /// <summary>
        /// Writes at most four levels of the exception chain; deeper inner exceptions are dropped.
        /// Levels after the first get a leading dash so the chain reads as a list.
        /// </summary>
        private void WriteError(Exception exception)
        {
            Exception innerException = exception;
            for (int i = 0; ((innerException != null) && (i < 4)); innerException = innerException.InnerException, i++)
            {
                // X2 sets only a minimum width, so a full HRESULT such as 0x80131500 still prints
                // all eight hex digits.
                string srtFormatString = (i == 0) ? "{0}: {1} (0x{2:X2})" : "-{0}: {1} (0x{2:X2})";
                string strException = String.Format(
                    srtFormatString,
                    innerException.GetType().Name,
                    innerException.Message,
                    Marshal.GetHRForException(innerException));
                // The formatted text is a string, so this goes to the object overload and ends in
                // its non-exception branch.
                WriteError(strException);
            }
        }

        /// <summary>
        /// Writes trace data to the listeners in the <see cref="P:System.Diagnostics.TraceListener.Listeners"/> collection using the specified array of objects and event information.
        /// </summary>
        /// <param name="eventCache">A <see cref="T:System.Diagnostics.TraceEventCache"/> object that contains the current process ID, thread ID, and stack trace information.</param>
        /// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
        /// <param name="eventType">One of the <see cref="T:System.Diagnostics.TraceEventType"/> values specifying the type of event that has caused the trace.</param>
        /// <param name="id">A numeric identifier for the event.</param>
        /// <param name="data">The trace data.</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            switch (eventType)
            {
                case TraceEventType.Start:
                    WriteEnter((data != null) ? data.ToString() : String.Empty);
                    break;
                case TraceEventType.Stop:
                    WriteExit((data != null) ? data.ToString() : String.Empty);
                    break;
                case TraceEventType.Error:
                    WriteError(data);
                    break;
                // Critical is written the same way as Error.
                case TraceEventType.Critical:
                    WriteError(data);
                    break;
                default:
                    WriteMessage(data);
                    break;
            }
        }

        /// <summary>
        /// Writes trace data to the listeners in the <see cref="P:System.Diagnostics.TraceListener.Listeners"/> collection using the specified array of objects and event information
        /// </summary>
        /// <param name="eventCache">A <see cref="T:System.Diagnostics.TraceEventCache"/> object that contains the current process ID, thread ID, and stack trace information.</param>
        /// <param name="source">A name used to identify the output, typically the name of the application that generated the trace event.</param>
        /// <param name="eventType">One of the <see cref="T:System.Diagnostics.TraceEventType"/> values specifying the type of event that has caused the trace.</param>
        /// <param name="id">A numeric identifier for the event.</param>
        /// <param name="data">An array of objects to emit as data.</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            // A null or empty array writes nothing; otherwise each item is traced as its own
            // event.
            if ((data == null) || (data.Length == 0))
                return;

            foreach (var item in data)
            {
                TraceData(eventCache, source, eventType, id, item);
            }
        }

        /// <summary>
        /// Without a message only Stop and errors produce output; Start is ignored, so the indent
        /// is not raised and a later Stop still lowers it.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            switch (eventType)
            {
                case TraceEventType.Stop:
                    WriteExit(String.Empty);
                    break;
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    WriteError("Unknown error");
                    break;
                default:
                    break;
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            switch (eventType)
            {
                case TraceEventType.Start:
                    WriteEnter(message);
                    break;
                case TraceEventType.Stop:
                    WriteExit(message);
                    break;
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    WriteError(message);
                    break;
                default:
                    WriteMessage(message);
                    break;
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message, params object[] args)
        {
            switch (eventType)
            {
                case TraceEventType.Start:
                    // String.Format throws when message or args is null or a placeholder has no
                    // argument, so a bad format surfaces to the caller here.
                    WriteEnter(String.Format(message, args));
                    break;
                case TraceEventType.Stop:
                    WriteExit(String.Format(message, args));
                    break;
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    WriteError(String.Format(message, args));
                    break;
                default:
                    WriteMessage(String.Format(message, args));
                    break;
            }
        }
    }
}
