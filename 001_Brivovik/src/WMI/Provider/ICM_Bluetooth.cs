/*
 * Declares one read-write string setting for silent Bluetooth authentication, visible only inside
 * this assembly.
 */
namespace Brivovik.WMI.Provider
{
    interface ICM_Bluetooth
    {
        string BluetoothSilentAuthentication { get; set; }
    }
}
