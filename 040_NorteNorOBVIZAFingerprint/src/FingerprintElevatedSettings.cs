/*
 * Performs the fingerprint policy writes behind IFingerprintElevatedSettings, the interface the
 * admin screen calls through its elevated instance. The constructor makes sure a DPApiCore exists
 * and registers the fingerprint policies when no instance has done so yet. Save sets the three
 * policies, RestoreDefaults deletes them and CleanupReader cleans the reader; each one traces and
 * rethrows any error.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using NorteNor.Interop.Core;
using NorteNor.Interop.Fingerprint;
using LansaTo;
using System.Security;


namespace NorteNor.OBVIZA.Fingerprint {
  [ComVisible(true)]
  [Guid("47290518-44BA-4B7D-863B-4ADEE06A3917")]
  public class FingerprintElevatedSettings : ElevationMonikerBase, IFingerprintElevatedSettings {
    /// <summary>
    /// Static, so it is shared across instances and registration is skipped once any instance has
    /// done it.
    /// </summary>
    private static bool IsInitialized;

    public FingerprintElevatedSettings() {
      if (DPEnvironment.DPApiCore == null) {
        DPEnvironment.DPApiCore = new DPApiCore();
      }

      if (!IsInitialized) {
        PolicyRegistrationExtension.RegisterPolicyFingerprint(DPEnvironment.DPApiCore);
        IsInitialized = true;
      }
    }

    public void Save(int minimumEnrolledFingers, int maximumEnrolledFingers, int falseAcceptRateLevel) {
      using (DP.Trace.Hdr<FingerprintElevatedSettings>(this, nameof(Save))) {
        try {
          // The level arrives over the interface as an int and is cast back to
          // FalseAcceptRateLevel before being stored.
          DPEnvironment.DPApiCore.TrySetPolicyValue("060182B1-D616-48B8-B44B-97BC84A6EEFD", (FalseAcceptRateLevel)falseAcceptRateLevel);

          DPEnvironment.DPApiCore.TrySetPolicyValue("D8332693-1D40-4712-9ACA-145B35DE1A61", maximumEnrolledFingers);

          DPEnvironment.DPApiCore.TrySetPolicyValue("60186104-3EC2-4DA0-A0F5-7EC4E89AB935", minimumEnrolledFingers);
        }
        catch (Exception e) {
          DP.Trace.Error(e);

          // Rethrown after tracing so the caller's own handler still sees the failure.
          throw;
        }
      }
    }

    public void RestoreDefaults() {
      using (DP.Trace.Hdr<FingerprintElevatedSettings>(this, nameof(RestoreDefaults))) {
        try {

          // Removes the stored values; the admin screen re-reads each policy afterwards.
          DPEnvironment.DPApiCore.TryDeletePolicyValue("060182B1-D616-48B8-B44B-97BC84A6EEFD");
          DPEnvironment.DPApiCore.TryDeletePolicyValue("D8332693-1D40-4712-9ACA-145B35DE1A61");
          DPEnvironment.DPApiCore.TryDeletePolicyValue("60186104-3EC2-4DA0-A0F5-7EC4E89AB935");
        }
        catch (Exception e) {
          DP.Trace.Error(e);

          throw;
        }
      }
    }

    public void CleanupReader() {
      using (DP.Trace.Hdr<FingerprintElevatedSettings>(this, nameof(CleanupReader))) {
        try {
          IFingerprintSettings fingerprintSettings = new FingerprintSettings();
          fingerprintSettings.CleanupReader();
        }
        catch (Exception e) {
          DP.Trace.Error(e);

          throw;
        }
      }
    }
  }
}
