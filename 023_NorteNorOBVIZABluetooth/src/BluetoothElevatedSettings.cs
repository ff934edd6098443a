using System;
using System.Runtime.InteropServices;
using NorteNor.Interop.Bluetooth;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Bluetooth
{
    /// <summary>
    /// COM-visible so it can be created through an elevation moniker; the Bluetooth policies are
    /// written in that elevated instance.
    /// </summary>
    [ComVisible(true)]
    [Guid("8C1C3D0E-5D0B-4F3A-9A8E-2B6F4E1D7A31")]
    public class BluetoothElevatedSettings : ElevationMonikerBase, IBluetoothElevatedSettings
    {
        /// <summary>
        /// Static, so policy registration runs once per process however many instances are created.
        /// </summary>
        private static bool isInitialized;

        public BluetoothElevatedSettings()
        {
            if (DPEnvironment.DPApiCore == null)
                DPEnvironment.DPApiCore = new DPApiCore();

            if (!isInitialized)
            {
                DPEnvironment.DPApiCore.RegisterPolicyBluetooth();
                isInitialized = true;
            }
        }

        public void Save(bool isSilentAuthenticationEnabled)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    DPEnvironment.DPApiCore.TrySetPolicyValue(PolicyKeysBluetooth.IsSilentAuthenticationEnabled, isSilentAuthenticationEnabled);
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
                    DPEnvironment.DPApiCore.TryDeletePolicyValue(PolicyKeysBluetooth.IsSilentAuthenticationEnabled);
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
