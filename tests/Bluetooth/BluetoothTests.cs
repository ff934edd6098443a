using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Bluetooth.IA;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Bluetooth;
using NorteNor.OBVIZA.Bluetooth.IA;
using Windows.Devices.Bluetooth;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.Bluetooth
{
    /// <summary>
    /// Bluetooth: 024's enrollment scope and sign-in pane over the DPTokensHardBTLib stand-in and
    /// the radio of the WinRT stand-in, with the agent's operations (IntelApiCore); 023's settings
    /// page through its elevated settings.
    /// </summary>
    [Collection("DPApiCore")]
    public class BluetoothTests : IDisposable
    {
        private const ulong Address = 0x001A7DDA7113;
        private readonly IDPApiCore core;
        private readonly IUserOperation operation;
        private readonly ModuleContext context = new ModuleContext();
        private readonly BluetoothTokenProvider provider = new BluetoothTokenProvider();

        public BluetoothTests()
        {
            Fresh();
            core = DPEnvironment.DPApiCore = new IntelApiCore();
            operation = core.CreateUser(NewUserName(), Secure(Password));
            context.UserOperation = operation;
            ExceptionHandlingExtensions.WindowManager = context;
        }

        public void Dispose()
        {
            BluetoothRadio.Remove(Address);
            ExceptionHandlingExtensions.WindowManager = null;
            operation.Dispose();
            core.Dispose();
            DPEnvironment.DPApiCore = null;
        }

        private static async Task<string> Pair(NorteNor.Interop.Bluetooth.IA.IEnrollmentScope scope, IBluetoothDevice device)
        {
            string shown = null;
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            await scope.Pair(IntPtr.Zero, device, code => shown = code);
            await Wait.Until(() => shown != null);
            return shown;
        }

        /// <summary>A context that its callbacks run in, as the console's UI thread.</summary>
        private class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    SetSynchronizationContext(this);
                    d(state);
                });
            }
        }

        [Fact]
        public async Task DeviceIsListedPairedWithTheShownCodeEnrolledSignsInAndIsDeleted()
        {
            var phone = BluetoothRadio.Add(Address, "Phone", false);
            var scope = provider.GetEnrollmentScope(operation);
            Assert.False(scope.IsEnrolled());
            var device = scope.GetDevices().Single(d => d.Name == "Phone");
            Assert.Equal("00:1A:7D:DA:71:13", device.MacAddress);
            Assert.False(device.IsPaired);
            Assert.Throws<COMException>(() => scope.Enroll(IntPtr.Zero, device));

            var shown = await Pair(scope, device);
            Assert.Equal(phone.DisplayedPin, shown);
            device = scope.GetDevices().Single(d => d.Name == "Phone");
            Assert.True(device.IsPaired);
            scope.Enroll(IntPtr.Zero, device);
            Assert.True(scope.IsEnrolled());
            Assert.True(operation.EnrolledCredentials.HasFlag(CredentialTypes.Bluetooth));

            var pane = new AuthenticationViewModel(context, context, provider, new DefaultPlatformProvider());
            ((IActivate)pane).Activate();
            Assert.Equal("Authentication failed", pane.Message);
            await pane.Authenticate();
            Assert.Equal("Authenticated", pane.Message);
            Assert.True(operation.VerifiedCredentials.HasFlag(CredentialTypes.Bluetooth));

            scope.Delete(IntPtr.Zero);
            Assert.False(scope.IsEnrolled());
            Assert.False(operation.EnrolledCredentials.HasFlag(CredentialTypes.Bluetooth));
        }

        [Fact]
        public async Task OnlyAnEnrolledPairedDeviceInRangeVerifiesItsUser()
        {
            BluetoothRadio.Add(Address, "Watch", true);
            var scope = provider.GetEnrollmentScope(operation);
            var watch = scope.GetDevices().Single(d => d.Name == "Watch");
            Assert.Equal(BluetoothDeviceType.LowEnergy, watch.Type);
            await Pair(scope, watch);
            scope.Enroll(IntPtr.Zero, scope.GetDevices().Single(d => d.Name == "Watch"));

            using (var other = core.CreateUser(NewUserName(), Secure(Password)))
                Assert.Throws<COMException>(() => provider.Authenticate(other));
            BluetoothRadio.Remove(Address);
            Assert.Throws<COMException>(() => provider.Authenticate(operation));
            Assert.False(operation.VerifiedCredentials.HasFlag(CredentialTypes.Bluetooth));
        }

        [Fact]
        public async Task PairingADeviceThatLeftTheRadioReportsItNotFound()
        {
            BluetoothRadio.Add(Address, "Phone", false);
            var scope = provider.GetEnrollmentScope(operation);
            var device = scope.GetDevices().Single(d => d.Name == "Phone");
            BluetoothRadio.Remove(Address);

            await Assert.ThrowsAsync<InvalidOperationException>(() => scope.Pair(IntPtr.Zero, device, code => { }));
        }

        [Fact]
        public void SilentAuthenticationIsSavedThroughTheElevatedSettings()
        {
            NorteNor.Interop.Bluetooth.PolicyRegistrationExtension.RegisterPolicyBluetooth(core);
            var page = new NorteNor.OBVIZA.Bluetooth.SettingsViewModel(new NorteNor.Interop.Bluetooth.BluetoothTokenProvider(),
                ModuleContext.Moniker<IBluetoothElevatedSettings, BluetoothElevatedSettings>(), context);
            Assert.True(((INavigationExtension)page).NavigateToAsync(null).Result);
            ((IActivate)page).Activate();
            Assert.False(page.IsSilentAuthenticationEnabled);
            Assert.True(page.CanSave);

            page.IsSilentAuthenticationEnabled = true;
            page.Save();
            Assert.Equal("Settings saved.", context.Shown);
            Assert.True(core.GetPolicyValue(NorteNor.Interop.Bluetooth.PolicyKeysBluetooth.IsSilentAuthenticationEnabled, false));

            page.RestoreDefaults();
            Assert.False(page.IsSilentAuthenticationEnabled);
            Assert.False(core.GetPolicyValue(NorteNor.Interop.Bluetooth.PolicyKeysBluetooth.IsSilentAuthenticationEnabled, true));
        }
    }
}
