/*
 * COM-visible contract with a fixed interface GUID; SettingsViewModel calls it through an elevated
 * instance to save the silent authentication flag or to restore defaults.
 */
using System;
using System.Runtime.InteropServices;
using NorteNor.Interop.Bluetooth;

namespace NorteNor.OBVIZA.Bluetooth
{
    [ComVisible(true)]
    [Guid("CDFE4A5A-8DA6-4BFE-A2B2-4818AE1DBC2F")]
    public interface IBluetoothElevatedSettings
    {
        void Save(bool isSilentAuthenticationEnabled);
        void RestoreDefaults();
    }
}
