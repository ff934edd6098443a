/*
 * Either runs the out-of-process COM server or starts the WPF application as a single instance. A
 * named mutex picks the first process; a later one writes its arguments into a named memory-mapped
 * file, signals a named event and exits. The first instance watches that event from the thread
 * pool, reads the arguments and, on the UI dispatcher, brings its window forward and navigates to
 * them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace NorteNor.OBVIZA.Console
{
    internal static class Program
    {
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        private static extern void KeyboardEvent(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        private static Bootstrapper bootstrapper;
        private static MemoryMappedFile memoryMappedFile;

        [STAThread]
        public static int Main(string[] args)
        {
            // Exactly two arguments, the first equal to -mode:OutOfProc ignoring case, select
            // server mode; this check precedes the mutex, so server processes never count as an
            // instance.
            if (args.Length == 2 && args[0].Equals("-mode:OutOfProc", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    OutOfProcComServer.Run(args[1]);
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            }

            try
            {
                var mutex = new Mutex(false, "7AE940B2-C945-4666-BA5A-F4D481FED978");
                var secondInstanceWait = new EventWaitHandle(false, EventResetMode.AutoReset, "B32F2FEA-2A1B-47CA-BFED-0A404B9D6A8A");

                // A zero timeout makes this a non-blocking test: false means another process owns
                // the mutex, so this one is a second instance.
                if (!mutex.WaitOne(0))
                {
                    WriteArguments(args);

                    // This is the second instance
                    secondInstanceWait.Set();
                    mutex.Dispose();
                    return 0;
                }

                // This is the first instance

                using (DP.Trace.Hdr($"{nameof(Program)}.{nameof(Main)}"))
                {
                    // If the first instance is allowed to close and the second instance waits to call the Set() when the first is closed the second instance will not finish!
                    try
                    {
                        // Created before the wait is registered, since SecondInstanceCall reads
                        // from it; a second instance that finds no map skips writing but still
                        // signals.
                        memoryMappedFile = MemoryMappedFile.CreateNew("7E0A5780-00D1-4AAC-AD24-D5AF0D2B5AE5", 10000);
                        // Infinite timeout and executeOnlyOnce false, so the callback runs on a
                        // pool thread for every signal, not just the first.
                        ThreadPool.RegisterWaitForSingleObject(secondInstanceWait, SecondInstanceCall, null, -1, false);
                        var app = new App();
                        bootstrapper = new Bootstrapper();
                        bootstrapper.Initialize();

                        // The bootstrapper can ask to exit during Initialize, and then the message
                        // loop never starts.
                        if (!bootstrapper.NeedExit)
                            app.Run();

                        // A forced, blocking, compacting full collection and drained finalizers
                        // finish before the finally block frees the shared handles.
                        GC.Collect(2, GCCollectionMode.Forced, true);
                        GC.WaitForPendingFinalizers();
                    }
                    finally
                    {
                        memoryMappedFile?.Dispose();
                        secondInstanceWait.Dispose();
                        mutex.ReleaseMutex();
                        mutex.Dispose();
                    }
                }
                // Exit is raised only after a normal run, once the mutex has been released; the
                // error path does not raise it.
                Exit?.Invoke(null, EventArgs.Empty);
                return 0;
            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
                // Each stack trace line is traced separately, then a readable message is shown
                // with the process name as caption and the HResult becomes the exit code.
                foreach (var s in ex.StackTrace.Split('\n')) DP.Trace.Message(s.Trim());
                MessageBox.Show(ExceptionFormatter.GetDisplayMessage(ex), Process.GetCurrentProcess().ProcessName);
                return ex.HResult;
            }
        }

        public static event EventHandler Exit;

        /// <summary>The second instance's side of the hand-off; kept apart from Main's WPF part.</summary>
        internal static void WriteArguments(string[] args)
        {
            try
            {
                using (var map = MemoryMappedFile.OpenExisting("7E0A5780-00D1-4AAC-AD24-D5AF0D2B5AE5"))
                using (var stream = map.CreateViewStream())
                using (var writer = new BinaryWriter(stream))
                {
                    // Layout is an Int32 count then length-prefixed strings: for args {"a", "bc"}
                    // that is 4 bytes holding 2, then 1,'a', then 2,'b','c', 9 bytes in all.
                    writer.Write(args.Length);
                    foreach (string arg in args)
                    {
                        writer.Write(arg);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // The other instance was closed, rare case;
            }
        }

        /// <summary>The first instance's side of the hand-off: the arguments WriteArguments left in the map.</summary>
        internal static string[] ReadArguments(MemoryMappedFile map)
        {
            string[] args = { };
            using (var stream = map.CreateViewStream())
            {
                // Length is the view's size rather than the number of bytes written, so it does
                // not tell whether arguments are present.
                if (stream.Length > 4)
                {
                    using (var reader = new BinaryReader(stream))
                    {
                        args = new string[reader.ReadInt32()];
                        for (int i = 0; i < args.Length; ++i)
                        {
                            args[i] = reader.ReadString();
                        }
                    }
                }
            }
            return args;
        }

        private static void SecondInstanceCall(object state, bool timeout)
        {
            var args = ReadArguments(memoryMappedFile);

            // Reading happens on the pool thread and the window work is queued to the UI
            // dispatcher; with no current Application the arguments are dropped.
            Application.Current?.Dispatcher.BeginInvoke((Action)(() => SecondInstanceCallInDispatcher(args)));
        }

        private static void SecondInstanceCallInDispatcher(string[] args)
        {
            using (DP.Trace.Hdr($"{nameof(Program)}.{nameof(SecondInstanceCallInDispatcher)}"))
            {
                try
                {
                    if (Application.Current.MainWindow == null) return;
                    try
                    {
                        DP.Trace.Message("KeyboardEvent: press");
                        // Alt is pressed before restoring and activating the window and released
                        // in finally, so it is never left held down.
                        KeyboardEvent(0x12, 0x00, 0x0000, 0x00);    // VK_MENU, down
                        if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                        {
                            SystemCommands.RestoreWindow(Application.Current.MainWindow);
                        }
                        Application.Current.MainWindow.Activate();
                    }
                    finally
                    {
                        DP.Trace.Message("KeyboardEvent: release");
                        KeyboardEvent(0x12, 0x00, 0x0002, 0x00);    // VK_MENU, up
                    }
                    DP.Trace.Message($"args: {String.Join(" ", args)}");
                    // Navigation follows once the window is brought forward; errors are traced and
                    // rethrown on the dispatcher.
                    bootstrapper.NavigateToCmdArgsPage(args);
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);
                    throw;
                }
            }
        }
    }
}
