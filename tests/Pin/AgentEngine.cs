using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.Pin
{
    /// <summary>
    /// The PIN tests share the DPFPApi stand-in's single core and the engine's registry value with
    /// other collections, so they run alone.
    /// </summary>
    [CollectionDefinition("Pin", DisableParallelization = true)]
    public class PinCollection { }

    /// <summary>
    /// Points HKLM\SOFTWARE\Intel\Intel Authenticate\Engine : ImagePath at the agent engine's
    /// stand-in (or at the given path) and puts the previous value back; keys it made are removed.
    /// </summary>
    internal sealed class AgentEngine : IDisposable
    {
        public const string Key = @"SOFTWARE\Intel\Intel Authenticate\Engine";
        public static readonly string Library = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libAgentEngine.so");
        private readonly object previous;
        private readonly bool hadIntel = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Intel") != null;

        public AgentEngine(string imagePath = null)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(Key))
            {
                previous = key.GetValue("ImagePath");
                if (imagePath == null) key.DeleteValue("ImagePath", false);
                else key.SetValue("ImagePath", imagePath);
            }
        }

        public void Dispose()
        {
            if (!hadIntel)
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Intel", false);
                return;
            }
            using (var key = Registry.LocalMachine.CreateSubKey(Key))
            {
                if (previous == null) key.DeleteValue("ImagePath", false);
                else key.SetValue("ImagePath", previous);
            }
        }
    }
}
