/*
 * Manages Bluetooth enrollment for one user operation through a COM hard-token provider, and pairs
 * devices through WinRT. The constructor validates the operation and initializes the provider with
 * its handle; IsEnrolled, GetDevices, Enroll and Delete then all go through that one provider
 * instance. GetDevices turns the provider's device records into BluetoothDevice objects, and
 * Enroll needs exactly those objects back because it passes their stored COM record. Enroll and
 * Delete update the operation's Bluetooth enrollment state only after the provider call succeeds.
 * Pair does not use the provider; it finds the device by its MAC address through
 * Windows.Devices.Bluetooth.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using NorteNor.Interop.Bluetooth.IA.Annotations;
using NorteNor.Interop.Core;

namespace NorteNor.Interop.Bluetooth.IA
{
    partial class EnrollmentScope : IEnrollmentScope, IDisposable
    {
        /// <summary>
        /// Created and initialized once in the constructor, used by every enrollment member, and
        /// never replaced.
        /// </summary>
        readonly DPTokensHardBTLib.IHardBtProvider hardBtTokenProvider;

        public EnrollmentScope(IUserOperation userOperation)
        {
            if (userOperation == null)
                throw new ArgumentNullException(nameof(userOperation));
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    userOperationCore = userOperation.ValidateUserOperationCore();
                    hardBtTokenProvider = new DPTokensHardBTLib.HardBTProvider() /* CLSID D678E91B-1FF2-4810-98F6-19B1F8CD10E6 */;
                    // Initialize2 binds the provider to this operation's handle. Every member uses
                    // this instance only after construction, so this call precedes all other
                    // provider calls.
                    hardBtTokenProvider.Initialize2(userOperationCore.OperationHandle);
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        #region IEnrollmentScope members

        public bool IsEnrolled()
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    return hardBtTokenProvider.CheckEnrollment();
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Each call builds new BluetoothDevice objects, so two calls return different instances
        /// even for the same hardware.
        /// </summary>
        public IReadOnlyList<IBluetoothDevice> GetDevices()
        {
            using (DP.Trace.Hdr(this))
            {
                var devicesCom = hardBtTokenProvider.Devices;
                // A null device array from COM is treated as no devices and yields an empty array,
                // not null.
                if (devicesCom == null)
                {
                    DP.Trace.Message("devicesCom: null");
                    return new IBluetoothDevice[0];
                }
                DP.Trace.Message($"devicesCom.Length: {devicesCom.Length}");
                var result = new List<BluetoothDevice>();
                foreach (var deviceCom in devicesCom)
                {
                    DP.Trace.Message($"deviceCom.Name: {deviceCom.Name}");
                    DP.Trace.Message($"deviceCom.MacAddress: {deviceCom.MacAddress}");
                    DP.Trace.Message($"deviceCom.Type: {deviceCom.Type}");
                    DP.Trace.Message($"deviceCom.IsPaired: {deviceCom.IsPaired}");
                    // The properties go through their internal setters, but nothing is subscribed
                    // yet, so these initial values raise no change events.
                    var item = new BluetoothDevice
                    {
                        DeviceCom = deviceCom,
                        Name = deviceCom.Name,
                        Type = (BluetoothDeviceType)deviceCom.Type,
                        MacAddress = deviceCom.MacAddress,
                        IsPaired = deviceCom.IsPaired
                    };
                    result.Add(item);
                }
                // Wrapped as read-only so callers cannot add devices that lack a COM record; the
                // order follows the provider's array.
                return result.AsReadOnly();
            }
        }

        public void Enroll(IntPtr windowHandle, IBluetoothDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            // Only BluetoothDevice instances carry the DeviceCom record the provider needs, so
            // other implementations are rejected.
            var bluetoothDevice = device as BluetoothDevice;
            if (bluetoothDevice == null)
                throw new ArgumentException("You cannot process custom instance of IBluetoothDevice.", nameof(device));
            try
            {
                hardBtTokenProvider.Enroll((int)windowHandle, bluetoothDevice.DeviceCom);
                // The enrollment state is set only if the provider's Enroll returned without
                // throwing. On failure the exception is traced and rethrown, and the state is left
                // as it was.
                userOperationCore.SetCredentialEnrollmentState(CredentialTypes.Bluetooth, true);
            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Unlike Enroll, a null device is not checked on its own: it reaches the as-cast and is
        /// reported as ArgumentException, not ArgumentNullException. A device that is already
        /// paired, or that reports it cannot pair, returns without error.
        /// </summary>
        public async Task Pair(nint windowHandle, IBluetoothDevice device, Action<string> pairCodeCallback)
        {
            using (DP.Trace.Hdr(this))
            {
                var bluetoothDevice = device as BluetoothDevice;
                if (bluetoothDevice == null)
                    throw new ArgumentException("You cannot process custom instance of IBluetoothDevice.", nameof(device));

                // Strips colon and dash separators and parses the rest as hexadecimal; for example
                // AA:BB:CC:DD:EE:FF becomes AABBCCDDEEFF and then 0xAABBCCDDEEFF.
                var address = Convert.ToUInt64(bluetoothDevice.MacAddress.Replace(":", string.Empty).Replace("-", string.Empty), 16);
                // Both a classic and a Low Energy lookup are awaited, through the GetAwaiter
                // extensions imported by using Windows.Foundation. Either lookup may return null
                // when no such device is found.
                var btDevice = await Windows.Devices.Bluetooth.BluetoothDevice.FromBluetoothAddressAsync(address);
                var bleDevice = await Windows.Devices.Bluetooth.BluetoothLEDevice.FromBluetoothAddressAsync(address);
                if (btDevice == null && bleDevice == null)
                    throw new InvalidOperationException($"Bluetooth device {bluetoothDevice.MacAddress} was not found.");
                // When both lookups succeed, the classic device's information is used.
                var deviceInformation = btDevice == null ? bleDevice.DeviceInformation : btDevice.DeviceInformation;

                if (deviceInformation.Pairing.IsPaired || deviceInformation.Pairing.CanPair == false)
                {
                    DP.Trace.Message($"Skipping paring with the device {deviceInformation.Id} because deviceInformation.Pairing.IsPaired = {deviceInformation.Pairing.IsPaired} and  deviceInformation.Pairing.CanPair = {deviceInformation.Pairing.CanPair}");
                    return;
                }

                // Captured after the awaits so the PIN callback can be posted back to the caller's
                // context from inside the pairing event.
                var synchronizationContext = System.Threading.SynchronizationContext.Current;
                var customPairing = deviceInformation.Pairing.Custom;
                customPairing.PairingRequested += (sender, args) =>
                {
                    DP.Trace.Message($"PairingKind: {args.PairingKind}");
                    // Pairing kinds other than these four are neither accepted nor declined here.
                    switch (args.PairingKind)
                    {
                        case DevicePairingKinds.None:
                        case DevicePairingKinds.ConfirmOnly:
                            args.Accept();
                            break;
                        case DevicePairingKinds.DisplayPin:
                        case DevicePairingKinds.ConfirmPinMatch:
                            // The PIN is copied into a local so that the posted callback uses the
                            // string, not the event args, after the handler has returned.
                            var pin = args.Pin;
                            synchronizationContext.Post(t => pairCodeCallback(pin), null);
                            args.Accept();
                            break;
                    }
                };
                // The offered kinds are confirm-only and the two PIN kinds, all of which the
                // handler accepts.
                var pairingResult = await customPairing.PairAsync(DevicePairingKinds.ConfirmOnly | DevicePairingKinds.DisplayPin | DevicePairingKinds.ConfirmPinMatch);
                // AlreadyPaired counts as success as well as Paired; any other status throws, with
                // the status in the message.
                if (pairingResult.Status != DevicePairingResultStatus.Paired && pairingResult.Status != DevicePairingResultStatus.AlreadyPaired)
                    throw new InvalidOperationException($"Pairing with the device {deviceInformation.Id} failed: {pairingResult.Status}");
            }
        }

        /// <summary>
        /// Mirrors Enroll: the provider unenrolls first, and the Bluetooth enrollment state is
        /// cleared only if that call did not throw.
        /// </summary>
        public void Delete(IntPtr windowHandle)
        {
            try
            {
                hardBtTokenProvider.Unenroll((int)windowHandle);
                userOperationCore.SetCredentialEnrollmentState(CredentialTypes.Bluetooth, false);
            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
                throw;
            }
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
