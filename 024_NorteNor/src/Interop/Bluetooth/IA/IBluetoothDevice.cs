/*
 * A Bluetooth device as an enrollment scope lists it: name, MAC address, paired flag, and an
 * Unknown, Normal or LowEnergy type.
 */
namespace NorteNor.Interop.Bluetooth.IA
{
    public enum BluetoothDeviceType
    {
        Unknown,
        Normal,
        LowEnergy,
    }

    public interface IBluetoothDevice
    {
        string Name { get; }
        BluetoothDeviceType Type { get; }
        string MacAddress { get; }
        bool IsPaired { get; }
    }
}
