using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace NorteNor
{
    /// <summary>
    /// TraceOptions class
    /// 
    /// This class will read flags in the registry to determine whether or not the current *process* will be tracing.
    /// If so it will determine the path to use to store the trace and get the the trace will be overwrite or append to file.
    /// This class makes a readonly check. It didn't write any keys to the registry.
    /// </summary>
    public class DPTraceOptions
    {
        /// <summary>
        /// Lazily created shared instance; every source and listener that does not get its own
        /// options uses it.
        /// </summary>
        private static readonly Lazy<DPTraceOptions> _default = new Lazy<DPTraceOptions>(() => new DPTraceOptions());

        private bool _isEnabled;
        private string _outputPath;
        private bool _overwriteExistFile;
        private DateTime loadDateTime;

        public static DPTraceOptions Default
        {
            get { return _default.Value; }
        }

        public bool IsEnabled
        {
            get
            {
                EnsureOptionsLoaded();
                return _isEnabled;
            }
            internal set { _isEnabled = value; }
        }

        public string OutputPath
        {
            get
            {
                EnsureOptionsLoaded();
                return _outputPath;
            }
            internal set { _outputPath = value; }
        }

        public bool OverwriteExistFile
        {
            get
            {
                EnsureOptionsLoaded();
                return _overwriteExistFile;
            }
            internal set { _overwriteExistFile = value; }
        }

        internal DPTraceOptions()
        {
            EnsureOptionsLoaded();
        }

        private void EnsureOptionsLoaded()
        {
            // The registry is reread at most every 30 seconds, so switching tracing on or off
            // takes effect without a restart. The first call always loads, because loadDateTime
            // starts at DateTime.MinValue.
            if (DateTime.Now - loadDateTime <= TimeSpan.FromSeconds(30))
                return;

            loadDateTime = DateTime.Now;

            //First try to load from current view
            if (TryLoadOptions(RegistryView.Default))
                return;

            //In x64 there are 2 hives in registry of options.
            //In Local Machine("HKLM") hive: "key registry_View.Registry64" is for x64 applications.
            //In Local Machine("HKLM") hive: "key registry_View.Registry32" is for x32 applications.
            if (Environment.Is64BitOperatingSystem)
            {
                // If the default view has no key, the other registry view is tried, so one setting
                // serves both 32-bit and 64-bit processes.
                if (TryLoadOptions(Environment.Is64BitProcess ? RegistryView.Registry32 : RegistryView.Registry64))
                    return;
            }

            // With no key in either view, tracing is off and the path is empty.
            IsEnabled = false;
            OutputPath = string.Empty;
            OverwriteExistFile = false;
        }

        /// <summary>
        /// Composes trace filename.
        /// </summary>
        /// <param name="callingModuleName"></param>
        /// <returns></returns>
        internal string GetTraceFileName(string callingModuleName)
        {
            if (callingModuleName == null)
                throw new ArgumentNullException("callingModuleName");

            if (String.IsNullOrEmpty(OutputPath))
                throw new InvalidOperationException("OutputPath is empty");

            if (!Directory.Exists(OutputPath))
            {
                Directory.CreateDirectory(OutputPath);
            }

            uint sessionId;
            ProcessIdToSessionId((uint)Process.GetCurrentProcess().Id, out sessionId);

            string strProcessWith = Environment.Is64BitProcess ? ".x64" : "";
            string strProcessName = Process.GetCurrentProcess().ProcessName;
            // For example, process "app", module "Core.dll", 64-bit, session 1 gives
            // "app.Core.dll.x64.1.trc3". The session id keeps users of different sessions apart,
            // so processes with the same name in one session share the file.
            return Path.Combine(OutputPath, string.Format("{0}.{1}{2}.{3}.trc3", strProcessName, callingModuleName, strProcessWith, sessionId));
        }

        private bool TryLoadOptions(RegistryView view)
        {
            using (var localMachineHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            {
                using (var rkTraceKey = localMachineHive.OpenSubKey(@"SOFTWARE\NorteNor\Tracing", false))
                {
                    if (rkTraceKey == null)
                        return false;

                    // DoTrace may be stored as a DWORD, a QWORD or a numeric string.
                    IsEnabled = ReadFlag(rkTraceKey, "DoTrace");
                    OutputPath = rkTraceKey.GetValue("TracePath", null) as string;
                    OverwriteExistFile = ReadFlag(rkTraceKey, "NewFileAlways");
                    return true;
                }
            }
        }

        private static bool ReadFlag(RegistryKey key, string name)
        {
            object value = key.GetValue(name, 0);
            long number;
            if (value is int)
                return (int)value != 0;
            if (value is long)
                return (long)value != 0;
            return long.TryParse(value as string, out number) && number != 0;
        }

        [DllImport("kernel32.dll", SetLastError = false)]
        static extern bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId);
    }
}
