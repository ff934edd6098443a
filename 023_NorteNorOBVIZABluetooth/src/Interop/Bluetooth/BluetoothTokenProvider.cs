using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using NorteNor.Interop.Core;

namespace NorteNor.Interop.Bluetooth
{
    /// <summary>
    /// The Bluetooth token provider of 003's contracts, over the agent's Bluetooth provider
    /// (DPTokensHardBTLib): its devices in range, enrollment of one of them for a user, and
    /// verification of a user with an enrolled device in range.
    /// </summary>
    public class BluetoothTokenProvider : IBluetoothTokenProvider
    {
        /// <summary>Every feature of the provider is there once the agent's provider is installed.</summary>
        public bool IsSupported(string featureId)
        {
            return new DPTokensHardBTLib.HardBTProvider().IsInstalled;
        }

        public IEnrollmentScope GetEnrollmentScope(IUserOperation userOperation)
        {
            return new EnrollmentScope(userOperation.ValidateUserOperationCore());
        }

        public IAuthenticationScope GetAuthenticationScope()
        {
            return new AuthenticationScope();
        }

        private abstract class Scope<TDevice> : INotifyPropertyChanged, IDisposable
        {
            private readonly List<TDevice> devices = new List<TDevice>();

            public event PropertyChangedEventHandler PropertyChanged;
            public event EventHandler<DeviceEventArgs<TDevice>> DeviceAdded;
            public event EventHandler<DeviceEventArgs<TDevice>> DeviceRemoved;

            public bool IsConnected { get; private set; }
            public bool IsEnabled { get; private set; }
            public IEnumerable<TDevice> Devices => devices.ToArray();

            protected abstract TDevice Wrap(DPTokensHardBT.IBtDeviceData device);

            /// <summary>Lists the devices in range, each reported as added.</summary>
            public void Activate()
            {
                var provider = new DPTokensHardBTLib.HardBTProvider();
                IsConnected = provider.IsInstalled;
                IsEnabled = true;
                Notify(nameof(IsConnected));
                Notify(nameof(IsEnabled));
                foreach (var device in provider.Devices.Select(Wrap))
                {
                    devices.Add(device);
                    DeviceAdded?.Invoke(this, new DeviceEventArgs<TDevice>(device));
                }
            }

            public void Deactivate()
            {
                foreach (var device in devices.ToArray())
                {
                    devices.Remove(device);
                    DeviceRemoved?.Invoke(this, new DeviceEventArgs<TDevice>(device));
                }
                IsEnabled = false;
                Notify(nameof(IsEnabled));
            }

            public void Dispose()
            {
                if (IsEnabled)
                    Deactivate();
            }

            protected void Notify([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        private class Device : IEnrollmentDevice, IAuthenticationDevice
        {
            public Device(DPTokensHardBT.IBtDeviceData data)
            {
                Data = data;
            }

            public event PropertyChangedEventHandler PropertyChanged;
            public event EventHandler<DevicePairingEventArgs> PairingChanged;

            public DPTokensHardBT.IBtDeviceData Data { get; }
            public string Name => Data.Name;
            public bool IsVisible => true;
            public bool IsPaired => Data.IsPaired;
            public bool IsEnrolled { get; private set; }
            /// <summary>The provider does not tell whose a device is.</summary>
            public IUserName UserName => null;

            bool IAuthenticationDevice.IsEnrolled(IUserOperation userOperation)
            {
                return userOperation.EnrolledCredentials.HasFlag(CredentialTypes.Bluetooth);
            }

            public void SetEnrolled(bool isEnrolled)
            {
                IsEnrolled = isEnrolled;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnrolled)));
                PairingChanged?.Invoke(this, new DevicePairingEventArgs(IsPaired));
            }
        }

        private sealed class EnrollmentScope : Scope<IEnrollmentDevice>, IEnrollmentScope
        {
            private readonly IUserOperationCore userOperation;
            private readonly DPTokensHardBTLib.HardBTProvider provider = new DPTokensHardBTLib.HardBTProvider();

            public EnrollmentScope(IUserOperationCore userOperation)
            {
                this.userOperation = userOperation;
                provider.Initialize2(userOperation.OperationHandle);
            }

            protected override IEnrollmentDevice Wrap(DPTokensHardBT.IBtDeviceData device) => new Device(device);

            public void Enroll(IEnrollmentDevice device)
            {
                var known = (Device)device;
                provider.Enroll(0, known.Data);
                userOperation.SetCredentialEnrollmentState(CredentialTypes.Bluetooth, true);
                known.SetEnrolled(true);
            }

            public void Unenroll(IEnrollmentDevice device)
            {
                provider.Unenroll(0);
                userOperation.SetCredentialEnrollmentState(CredentialTypes.Bluetooth, false);
                ((Device)device).SetEnrolled(false);
            }
        }

        private sealed class AuthenticationScope : Scope<IAuthenticationDevice>, IAuthenticationScope
        {
            protected override IAuthenticationDevice Wrap(DPTokensHardBT.IBtDeviceData device) => new Device(device);

            public IUserOperation Identify(IAuthenticationDevice device)
            {
                throw new NotSupportedException("The Bluetooth provider identifies no user: the user is named first, then verified.");
            }

            public void Authenticate(IUserOperation userOperation, IAuthenticationDevice device)
            {
                var core = userOperation.ValidateUserOperationCore();
                new DPTokensHardBTLib.HardBTProvider().Authenticate(core.ComOperation);
                core.RaiseVerifiedCredentialsChanged(CredentialTypes.Bluetooth);
            }
        }
    }
}
