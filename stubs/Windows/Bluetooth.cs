// Stand-in for Windows.Devices.Bluetooth and the pairing part of Windows.Devices.Enumeration, over
// the Bluetooth radio of this machine as BluetoothRadio describes it: the devices in range, each
// classic or low energy, paired or not, with the code it shows while pairing.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    /// <summary>One remote device in range of the radio.</summary>
    public sealed class RadioDevice
    {
        internal RadioDevice(ulong address, string name, bool isLowEnergy)
        {
            Address = address;
            Name = name;
            IsLowEnergy = isLowEnergy;
        }

        public ulong Address { get; }
        public string Name { get; }
        public bool IsLowEnergy { get; }
        public bool IsPaired { get; set; }
        /// <summary>The code the device showed at its last pairing (null: none).</summary>
        public string DisplayedPin { get; internal set; }

        /// <summary>The address as "00:1A:7D:DA:71:13".</summary>
        public string MacAddress => string.Join(":", Enumerable.Range(0, 6).Select(i => ((Address >> (8 * (5 - i))) & 0xFF).ToString("X2")));
    }

    /// <summary>The radio: which devices are in range.</summary>
    public static class BluetoothRadio
    {
        private static readonly List<RadioDevice> devices = new List<RadioDevice>();

        public static RadioDevice Add(ulong address, string name, bool isLowEnergy)
        {
            lock (devices)
            {
                devices.RemoveAll(d => d.Address == address);
                var device = new RadioDevice(address, name, isLowEnergy);
                devices.Add(device);
                return device;
            }
        }

        public static void Remove(ulong address)
        {
            lock (devices)
                devices.RemoveAll(d => d.Address == address);
        }

        public static IReadOnlyList<RadioDevice> Devices
        {
            get { lock (devices) return devices.ToArray(); }
        }

        internal static RadioDevice Find(ulong address, bool isLowEnergy)
        {
            return Devices.FirstOrDefault(d => d.Address == address && d.IsLowEnergy == isLowEnergy);
        }
    }

    public sealed class BluetoothDevice
    {
        private BluetoothDevice(RadioDevice device)
        {
            DeviceInformation = new DeviceInformation(device);
        }

        public DeviceInformation DeviceInformation { get; }

        /// <summary>The classic device in range at the address, or null.</summary>
        public static IAsyncOperation<BluetoothDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            return new AsyncOperation<BluetoothDevice>(() =>
            {
                var device = BluetoothRadio.Find(bluetoothAddress, false);
                return device == null ? null : new BluetoothDevice(device);
            });
        }
    }

    public sealed class BluetoothLEDevice
    {
        private BluetoothLEDevice(RadioDevice device)
        {
            DeviceInformation = new DeviceInformation(device);
        }

        public DeviceInformation DeviceInformation { get; }

        /// <summary>The low-energy device in range at the address, or null.</summary>
        public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            return new AsyncOperation<BluetoothLEDevice>(() =>
            {
                var device = BluetoothRadio.Find(bluetoothAddress, true);
                return device == null ? null : new BluetoothLEDevice(device);
            });
        }
    }
}

namespace Windows.Devices.Enumeration
{
    using Windows.Devices.Bluetooth;

    [Flags]
    public enum DevicePairingKinds : uint { None = 0, ConfirmOnly = 1, DisplayPin = 2, ProvidePin = 4, ConfirmPinMatch = 8 }

    public enum DevicePairingResultStatus { Paired = 0, NotReadyToPair = 1, NotPaired = 2, AlreadyPaired = 3, RejectedByHandler = 15 }

    public sealed class DeviceInformation
    {
        internal DeviceInformation(RadioDevice device)
        {
            Id = "Bluetooth#" + device.MacAddress;
            Pairing = new DeviceInformationPairing(device);
        }

        public string Id { get; }
        public DeviceInformationPairing Pairing { get; }
    }

    public sealed class DeviceInformationPairing
    {
        private readonly RadioDevice device;

        internal DeviceInformationPairing(RadioDevice device)
        {
            this.device = device;
            Custom = new DeviceInformationCustomPairing(device);
        }

        public bool IsPaired => device.IsPaired;
        /// <summary>A device can pair while it is in range and not paired.</summary>
        public bool CanPair => !device.IsPaired && BluetoothRadio.Devices.Contains(device);
        public DeviceInformationCustomPairing Custom { get; }
    }

    public sealed class DevicePairingResult
    {
        internal DevicePairingResult(DevicePairingResultStatus status) { Status = status; }
        public DevicePairingResultStatus Status { get; }
    }

    public sealed class DevicePairingRequestedEventArgs
    {
        internal DevicePairingRequestedEventArgs(DevicePairingKinds kind, string pin)
        {
            PairingKind = kind;
            Pin = pin;
        }

        public DevicePairingKinds PairingKind { get; }
        public string Pin { get; }
        internal bool IsAccepted { get; private set; }
        public void Accept() { IsAccepted = true; }
    }

    public sealed class DeviceInformationCustomPairing
    {
        private static readonly Random random = new Random();
        private readonly RadioDevice device;

        internal DeviceInformationCustomPairing(RadioDevice device)
        {
            this.device = device;
        }

        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

        /// <summary>
        /// A device shows a six-digit code to match (ConfirmPinMatch, else DisplayPin among the
        /// kinds offered); it pairs when the handler accepts.
        /// </summary>
        public IAsyncOperation<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported)
        {
            return new AsyncOperation<DevicePairingResult>(() =>
            {
                if (device.IsPaired)
                    return new DevicePairingResult(DevicePairingResultStatus.AlreadyPaired);
                var kind = pairingKindsSupported.HasFlag(DevicePairingKinds.ConfirmPinMatch) ? DevicePairingKinds.ConfirmPinMatch
                    : pairingKindsSupported.HasFlag(DevicePairingKinds.DisplayPin) ? DevicePairingKinds.DisplayPin : DevicePairingKinds.None;
                if (kind == DevicePairingKinds.None)
                    return new DevicePairingResult(DevicePairingResultStatus.NotReadyToPair);
                string pin;
                lock (random)
                    pin = random.Next(0, 1000000).ToString("D6");
                device.DisplayedPin = pin;
                var args = new DevicePairingRequestedEventArgs(kind, pin);
                PairingRequested?.Invoke(this, args);
                if (!args.IsAccepted)
                    return new DevicePairingResult(DevicePairingResultStatus.RejectedByHandler);
                device.IsPaired = true;
                return new DevicePairingResult(DevicePairingResultStatus.Paired);
            });
        }
    }
}
