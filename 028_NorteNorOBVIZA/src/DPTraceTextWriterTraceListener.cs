namespace NorteNor.OBVIZA
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using static System.Diagnostics.Process;
    using static System.Environment;

    /// <summary>
    /// Writes data formatted into the stream associated with the <see cref="DPTraceTextWriterTraceListener"/> class.
    /// The output file name is constructed as {Process base name}.{CallingModuleName}.x64(optional).{Windows session ID}.txt
    /// </summary>
    /// <remarks>
    /// NorteNor trace logging leaves trace output text file open until the program exits and allows 
    /// the file to be changed manually while the program is running.
    /// </remarks>
    internal class DPTraceTextWriterTraceListener : TextWriterTraceListener
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DPTraceTextWriterTraceListener"/> class with 
        /// <paramref name="callingModuleName"/> identifying the module running in the current process.
        /// </summary>
        /// <param name="callingModuleName">The name of the calling module</param>
        public DPTraceTextWriterTraceListener(string callingModuleName) :
            this(callingModuleName, NorteNor.DPTraceOptions.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DPTraceTextWriterTraceListener"/> class with 
        /// <paramref name="callingModuleName"/> identifying the module running in the current process
        /// andd <paramref name="options"/> configuring trace output layout.
        /// </summary>
        /// <param name="callingModuleName">The name of the calling module</param>
        /// <param name="options">The trace output configuration.</param>
        public DPTraceTextWriterTraceListener(string callingModuleName, DPTraceOptions options) :
            base(new FileStream(GetTraceFileName(callingModuleName, options.OutputPath),
                FileMode.Create, FileAccess.Write, FileShare.ReadWrite, 1000))
        {
        }

        /// <summary>
        /// Performs actual updating of the text writer with trace data and implements
        ///  auto-flush mechanism.
        /// </summary>
        /// <param name="data">The data</param>
        private void WriteMessage(object data)
        {
            if (data == null) return;

            // The start time is captured once. Later stamps add stopwatch time to it, so they keep
            // increasing even if the system clock changes.
            if (this.stopwatch == null)
            {
                this.startTime = DateTime.Now;
                this.stopwatch = new Stopwatch();
                this.stopwatch.Start();
            }

            // Five fractional digits, e.g. "2000-01-01 12:00:00.12345: text".
            WriteLine($"{this.startTime + this.stopwatch.Elapsed:yyyy-MM-dd HH:mm:ss.fffff}: {data}");
            // Each line is flushed at once, so the file holds everything written so far even if
            // the process ends abruptly.
            Flush();
        }

        /// <summary>
        /// Gets tracing result file name.
        /// </summary>
        /// <param name="callingModuleName">Name of calling module</param>
        /// <param name="outputPath">Folder of the trace file</param>
        /// <returns>
        /// File path, i.e. {process name}.{calling module name}[.x64].{session ID}.txt in <paramref name="outputPath"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="callingModuleName"/> is null.
        /// </exception>
        private static string GetTraceFileName(string callingModuleName, string outputPath)
        {
            if (callingModuleName == null) throw new ArgumentNullException(nameof(callingModuleName));

            // The session ID keeps the files of different Windows sessions of the same program
            // apart.
            ProcessIdToSessionId((uint)GetCurrentProcess().Id, out uint sessionId);

            var x64 = Is64BitProcess ? ".x64" : "";
            var processName = GetCurrentProcess().ProcessName;
            // Example: process "App", module "PluginsLoading", 64-bit, session 1 gives
            // "App.PluginsLoading.x64.1.txt". FileMode.Create truncates that file at every start.
            return Path.Combine(outputPath, $"{processName}.{callingModuleName}{x64}.{sessionId}.txt");
        }


        #region Interop
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId);
        #endregion

        #region TraceListener
        /// <summary>
        /// Flushes the output buffer, and then closes the <see cref="T:System.IO.StreamWriter" /> object and the attached stream.
        /// </summary>
        public override void Close()
        {
            // Clearing the stopwatch makes the next write restart timing from a fresh start time.
            if (this.stopwatch != null)
            {
                this.stopwatch.Stop();
                this.stopwatch = default(Stopwatch);
            }
            base.Close();
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            WriteMessage(data);
        }
        
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            // Each element becomes its own line. Null elements are skipped by WriteMessage.
            if (data == null || data.Length == 0) return;
                
            foreach (var d in data) TraceData(eventCache, source, eventType, id, d);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Only Information events are written. Every other level is dropped.
            if (eventType == TraceEventType.Information) WriteMessage(message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message, params object[] args)
        {
            if (eventType == TraceEventType.Information) WriteMessage(string.Format(message, args));
        }
        #endregion

        #region Local
        /// <summary>
        /// Creation time stamp. Calculated when first message is written.
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// Stopwatch started when first message is written.
        /// </summary>
        private Stopwatch stopwatch;
        #endregion
    }
}
