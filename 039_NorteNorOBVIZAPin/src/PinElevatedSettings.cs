using System;
using System.Runtime.InteropServices;
using NorteNor.Interop.Core;
using NorteNor.Interop.Pin;

namespace NorteNor.OBVIZA.Pin
{
    /// <summary>
    /// COM-visible so it can be created through an elevation moniker; the PIN length policies are
    /// written in that elevated instance.
    /// </summary>
    [ComVisible(true)]
    [Guid("55199313-FE58-4684-980D-9920FF1DBD6A")]
    public class PinElevatedSettings : ElevationMonikerBase, IPinElevatedSettings
    {
        /// <summary>
        /// Static, so policy registration runs once per process however many instances are created.
        /// </summary>
        private static bool isInitialized;

        public PinElevatedSettings()
        {
            if (DPEnvironment.DPApiCore == null)
            {
                DPEnvironment.DPApiCore = new DPApiCore();
            }

            if (!isInitialized)
            {
                PolicyRegistrationExtension.RegisterPolicyPin(DPEnvironment.DPApiCore);
                isInitialized = true;
            }
        }

        /// <summary>
        /// Values are written as received; the settings page checks min ≤ max before calling.
        /// </summary>
        public void Save(int minLength, int maxLength)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    DPEnvironment.DPApiCore.TrySetPolicyValue(PolicyKeysPin.MaximumLength, maxLength);
                    DPEnvironment.DPApiCore.TrySetPolicyValue(PolicyKeysPin.MinimumLength, minLength);
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);
                    throw;
                }
            }
        }

        public void RestoreDefaults()
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    DPEnvironment.DPApiCore.TryDeletePolicyValue(PolicyKeysPin.MaximumLength);
                    DPEnvironment.DPApiCore.TryDeletePolicyValue(PolicyKeysPin.MinimumLength);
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
