using System;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.Face
{
    /// <summary>
    /// The face tests share the DPFPApi stand-in's single core, the Winbio stand-in's environment
    /// and the engine's registry values with other collections, so they run alone.
    /// </summary>
    [CollectionDefinition("Face", DisableParallelization = true)]
    public class FaceCollection { }

    /// <summary>
    /// The camera and Windows Hello as the Winbio stand-in reads them (face units, the SIDs whose
    /// face is enrolled, the captures in turn), on Windows 10 as the registry tells it; all is put
    /// back on Dispose.
    /// </summary>
    internal sealed class FaceDevice : IDisposable
    {
        private const string VersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private readonly object version;

        public FaceDevice(int units, string enrolled = null, string samples = null)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(VersionKey))
            {
                version = key.GetValue("CurrentMajorVersionNumber");
                key.SetValue("CurrentMajorVersionNumber", 10, RegistryValueKind.DWord);
            }
            Environment.SetEnvironmentVariable("WINBIO_FACE_UNITS", units.ToString());
            Environment.SetEnvironmentVariable("WINBIO_FACE_ENROLLED", enrolled);
            Environment.SetEnvironmentVariable("WINBIO_FACE_SAMPLES", samples);
        }

        public void Dispose()
        {
            foreach (var name in new[] { "WINBIO_FACE_UNITS", "WINBIO_FACE_ENROLLED", "WINBIO_FACE_SAMPLES" })
                Environment.SetEnvironmentVariable(name, null);
            using (var key = Registry.LocalMachine.CreateSubKey(VersionKey))
            {
                if (version == null) key.DeleteValue("CurrentMajorVersionNumber", false);
                else key.SetValue("CurrentMajorVersionNumber", version);
            }
        }
    }
}
