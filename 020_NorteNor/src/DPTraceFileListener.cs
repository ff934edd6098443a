using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace NorteNor
{
    /// <summary>
    /// File listener writing one record per event; the first byte of each message is the record
    /// kind: '&gt;' enter, '&lt;' exit, 'U' message, 'E' error.
    /// </summary>
    public sealed class DPTraceFileListener : TextWriterTraceListener
    {
        /// <summary>
        /// Static lock, so all listeners in the process take turns writing, not only calls on one
        /// instance.
        /// </summary>
        private static readonly object writeLock = new object();

        private readonly DPTraceOptions options;
        private bool writerCreated;

        public DPTraceFileListener(string callingModuleName)
            : this(callingModuleName, DPTraceOptions.Default)
        {
        }

        internal DPTraceFileListener(string callingModuleName, DPTraceOptions options)
        {
            if (callingModuleName == null)
                throw new ArgumentNullException("callingModuleName");

            if (options == null)
                throw new ArgumentNullException("options");

            this.options = options;
            Name = callingModuleName;
        }

        /// <summary>
        /// Opens the file lazily on the first write, so no file appears while tracing is disabled
        /// or has no output path. The enabled check runs on every write because the options reread
        /// the registry.
        /// </summary>
        private bool EnsureWriter()
        {
            if (!options.IsEnabled || string.IsNullOrEmpty(options.OutputPath))
                return false;

            if (writerCreated)
                return true;

            // The file name is fixed when the writer is created; later changes to the output path
            // do not move an already open file.
            Writer = new System.IO.StreamWriter(new DPTraceFileStream(options.GetTraceFileName(Name), options.OverwriteExistFile));
            writerCreated = true;
            return true;
        }

        /// <summary>
        /// Writes a message to this instance's Writer.
        /// </summary>
        /// <param name="message">A message to write.</param>
        public override void Write(string message)
        {
            // Empty messages are skipped; the stream below treats a zero-length write as nothing
            // to record.
            if (String.IsNullOrEmpty(message))
                return;

            lock (writeLock)
            {
                try
                {
                    if (!EnsureWriter())
                        return;

                    base.Write(message);
                    // Flushing after every record keeps the trace complete if the process ends
                    // abruptly, at the cost of one write per record.
                    Flush();
                }
                catch
                {
                    //We should never throw on this object layer.
                }
            }
        }

        /// <summary>
        /// Writes a message to this instance's Writer followed by a line terminator.
        /// </summary>
        /// <param name="message">A message to write.</param>
        public override void WriteLine(string message)
        {
            // No line terminator is added: each write becomes its own length-prefixed record, so
            // record boundaries replace line breaks.
            Write(message);
        }

        private void WriteEnter(
            string methodName)
        {
            if (String.IsNullOrEmpty(methodName))
                methodName = "Unknown method";

            Write(">" + methodName);
        }

        /// <summary>
        /// An exit record carries no method name; the reader pairs it with the most recent open
        /// enter.
        /// </summary>
        private void WriteExit()
        {
            Write("<");
        }

        private void WriteMessage(object data)
        {
            WriteMessage(data != null ? data.ToString() : String.Empty);
        }

        private void WriteMessage(string message)
        {
            Write("U" + message);
        }

        private void WriteError(object error)
        {
            var exception = error as Exception;
            if (exception != null)
            {
                WriteError(exception);
            }
            else
            {
                // A null error still writes an "E " record with empty text, unlike the debug
                // listener, which skips it.
                WriteError((error != null) ? error.ToString() : String.Empty);
            }
        }

        private void WriteError(string error)
        {
            Write("E " + error);
        }

        private void WriteError(Exception exception)
        {
            Exception innerException = exception;
            // At most four levels of the chain are written, each as its own error record.
            for (int i = 0; ((innerException != null) && (i < 4)); innerException = innerException.InnerException, i++)
            {
                string strFormatString = (i == 0) ? "{0}: {1} (0x{2:X2})" : "-{0}: {1} (0x{2:X2})";
                string strException = String.Format(
                    strFormatString,
                    innerException.GetType().Name,
                    innerException.Message,
                    Marshal.GetHRForException(innerException));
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
                    // Exit names are dropped here, so only the kind byte '<' is recorded.
                    WriteExit();
                    break;
                case TraceEventType.Critical:
                case TraceEventType.Error:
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
            if ((data == null) || (data.Length == 0))
                return;

            foreach (var item in data)
            {
                TraceData(eventCache, source, eventType, id, item);
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            switch (eventType)
            {
                case TraceEventType.Stop:
                    WriteExit();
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
                    WriteExit();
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
                    WriteEnter(String.Format(message, args));
                    break;
                case TraceEventType.Stop:
                    WriteExit();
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
