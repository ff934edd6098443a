using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using NorteNor;
using Xunit;

namespace Security.Tests.Trace
{
    public class DPTraceSourceTests
    {
        [Fact]
        public void TracedMessageIsWrittenToTheTraceFileWhenSettingsTurnTracingOn()
        {
            string tracePath = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid().ToString("N"));
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\NorteNor\Tracing"))
            {
                key.SetValue("DoTrace", 1, RegistryValueKind.DWord);
                key.SetValue("TracePath", tracePath);
                key.SetValue("NewFileAlways", 1, RegistryValueKind.DWord);
            }
            try
            {
                // The settings are reread at most every 30 seconds.
                var watch = Stopwatch.StartNew();
                while (!(DPTraceOptions.Default.IsEnabled && DPTraceOptions.Default.OutputPath == tracePath) && watch.Elapsed < TimeSpan.FromSeconds(35))
                    System.Threading.Thread.Sleep(500);

                var trace = new DPTraceSource(typeof(DPTraceSource).Assembly);
                trace.Message("hello trace");

                string file = Directory.GetFiles(tracePath, "*.NorteNor.Trace.dll*.trc3").Single();
                byte[] data;
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                }
                string text = Encoding.UTF8.GetString(data);
                Assert.StartsWith("trace3\r\n", text);

                // Records follow the header: thread id (4), kind (1), payload length (2), payload.
                int position = text.IndexOf("\r\n.\r\n", StringComparison.Ordinal) + 5;
                var kinds = new StringBuilder();
                while (position + 7 <= data.Length)
                {
                    int length = BitConverter.ToUInt16(data, position + 5);
                    kinds.Append((char)data[position + 4]).Append(length).Append(' ');
                    position += 7 + length;
                }
                Assert.Contains("U" + "hello trace".Length + " ", kinds.ToString());

                // A trace file that cannot be opened does not reach the traced code.
                Directory.CreateDirectory(file.Replace("NorteNor.Trace.dll", "Blocked.dll"));
                new DPTraceSource("Blocked.dll").Message("hello trace");
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\NorteNor\Tracing", false);
            }
        }

        [Fact]
        public void TracingSwitchedOnByATextFlagWritesANumericProductVersion()
        {
            string tracePath = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid().ToString("N"));
            const string product = @"SOFTWARE\NorteNor\Products\Trace Test";
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\NorteNor\Tracing"))
            {
                key.SetValue("DoTrace", "1", RegistryValueKind.String);
                key.SetValue("TracePath", tracePath);
                key.SetValue("NewFileAlways", 1, RegistryValueKind.DWord);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(product))
            {
                key.SetValue("ProductCaption", "Trace Test");
                key.SetValue("Version", 5, RegistryValueKind.DWord);
            }
            try
            {
                // The settings are reread at most every 30 seconds.
                var watch = Stopwatch.StartNew();
                while (!(DPTraceOptions.Default.IsEnabled && DPTraceOptions.Default.OutputPath == tracePath) && watch.Elapsed < TimeSpan.FromSeconds(35))
                    System.Threading.Thread.Sleep(500);

                new DPTraceSource("ProductInfo.dll").Message("hello trace");

                string file = Directory.GetFiles(tracePath, "*.ProductInfo.dll*.trc3").Single();
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    Assert.Contains("Product: Trace Test 5\r\n", reader.ReadToEnd());
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\NorteNor\Tracing", false);
                Registry.LocalMachine.DeleteSubKeyTree(product, false);
            }
        }
    }
}
