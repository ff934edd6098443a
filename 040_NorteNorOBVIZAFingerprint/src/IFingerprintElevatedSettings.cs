/*
 * Exposes to COM the operations that save enrolled-finger limits and a false-accept-rate level,
 * restore defaults, and clean up the reader.
 */
using System.Runtime.InteropServices;

namespace NorteNor.OBVIZA.Fingerprint
{
    [ComVisible(true)]
    [Guid("9ABFCECC-7D59-4623-A47B-FFB07F8B4C51")]
    public interface IFingerprintElevatedSettings
    {
        void Save(int minimumEnrolledFingers, int maximumEnrolledFingers, int falseAcceptRateLevel);

        void RestoreDefaults();

        void CleanupReader();
    }
}
