using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.Pin;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Pin;
using Xunit;
using Security.Tests.InteropCore;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.Pin
{
    /// <summary>
    /// The PIN module's jobs (039) through its pages and token provider as the console joins them,
    /// on the DPFPApi stand-in: policies registered, a user with a password.
    /// </summary>
    [Collection("Pin")]
    public class PinTests : IDisposable
    {
        private readonly string store = Fresh();
        private readonly IDPApiCore core;
        private readonly IUserOperation operation;
        private readonly PinTokenProvider provider = new PinTokenProvider();
        private readonly ModuleContext context = new ModuleContext { Confirm = false };

        public PinTests()
        {
            core = DPEnvironment.DPApiCore = new DPApiCore();
            core.RegisterPolicyPin();
            operation = core.CreateUser(NewUserName(), Secure(InteropStore.Password));
            provider.Initialize();
            context.UserOperation = operation;
        }

        public void Dispose()
        {
            operation.Dispose();
            core.Dispose();
            DPEnvironment.DPApiCore = null;
        }

        private EnrollmentViewModel Enrollment()
        {
            var page = new EnrollmentViewModel(context, null, null, provider, context, context);
            ((IActivate)page).Activate();
            return page;
        }

        private async Task Enroll(string pin)
        {
            var page = Enrollment();
            page.Pin = Secure(pin);
            page.ConfirmPin = Secure(pin);
            await page.Save();
        }

        [Fact]
        public async Task PinIsEnrolledOnlyWithinThePolicyLengthAndTypedTwiceAlike()
        {
            var page = Enrollment();
            Assert.Equal("PIN must be between 4 and 16 characters long", page.Description);
            page.Pin = Secure("123");
            page.ConfirmPin = Secure("123");
            await page.Save();
            Assert.Contains("Minimum length is 4", page.GetErrors(nameof(page.Pin)) as IEnumerable<string>);

            page.Pin = Secure("1234");
            page.ConfirmPin = Secure("1235");
            await page.Save();
            Assert.Contains("Typed PINs are not the same", page.GetErrors(nameof(page.ConfirmPin)) as IEnumerable<string>);
            Assert.False(operation.EnrolledCredentials.HasFlag(CredentialTypes.Pin));

            page.ConfirmPin = Secure("1234");
            await page.Save();
            Assert.True(page.IsEnrolled);
            Assert.True(operation.EnrolledCredentials.HasFlag(CredentialTypes.Pin));
            Assert.Equal("You have successfully enrolled your PIN", context.Shown);
            Assert.Throws<ArgumentException>(() => provider.Enroll(operation, Secure(new string('1', 17))));
        }

        [Fact]
        public async Task RightPinSignsInAndWrongPinIsRefused()
        {
            await Enroll("4711");
            var pane = new AuthenticationViewModel(provider, null, context, context);
            ((IActivate)pane).Activate();
            Assert.Equal(AuthenticationViewModel.AuthenticationState, pane.State);

            pane.Pin = Secure("4712");
            await pane.Enter();
            Assert.True(pane.HasErrors);
            Assert.Equal(AuthenticationViewModel.AuthenticationState, pane.State);
            Assert.False(operation.VerifiedCredentials.HasFlag(CredentialTypes.Pin));

            var verified = CredentialTypes.None;
            operation.VerifiedCredentialsChanged += (s, e) => verified = e.CredentialType;
            pane.Pin = Secure("4711");
            await pane.Enter();
            Assert.Equal(AuthenticationViewModel.VerifiedState, pane.State);
            Assert.Equal(CredentialTypes.Pin, verified);
            Assert.True(operation.VerifiedCredentials.HasFlag(CredentialTypes.Pin));
        }

        [Fact]
        public async Task UnidentifiedUserIsIdentifiedByNameAndPin()
        {
            await Enroll("4711");
            var signIn = new ModuleContext { Confirm = false };
            var pane = new AuthenticationViewModel(provider, new UserOperationFactory(), signIn, signIn);
            ((IActivate)pane).Activate();
            Assert.Equal(AuthenticationViewModel.IdentifyState, pane.State);
            pane.Pin = Secure("4711");
            await pane.Enter();
            Assert.Contains("Username is required", pane.GetErrors(nameof(pane.UserName)) as IEnumerable<string>);

            pane.UserName = operation.UserName.GetFullSamName();
            pane.Pin = Secure("4711");
            await pane.Enter();
            Assert.Equal(AuthenticationViewModel.VerifiedState, pane.State);
            using (signIn.UserOperation)
            {
                Assert.Equal(operation.UserName.GetFullSamName(), signIn.UserOperation.UserName.GetFullSamName());
                Assert.True(signIn.UserOperation.VerifiedCredentials.HasFlag(CredentialTypes.Pin));
            }
        }

        [Fact]
        public async Task DeletedPinNoLongerSignsIn()
        {
            await Enroll("4711");
            var page = Enrollment();
            context.Confirm = false;
            await page.Delete();
            Assert.True(operation.EnrolledCredentials.HasFlag(CredentialTypes.Pin));

            context.Confirm = true;
            await page.Delete();
            Assert.False(page.IsEnrolled);
            Assert.False(operation.EnrolledCredentials.HasFlag(CredentialTypes.Pin));
            Assert.Equal("Your PIN has been successfully deleted", context.Shown);
            Assert.Throws<COMException>(() => provider.Authenticate(operation, Secure("4711")));
        }

        [Fact]
        public async Task LengthPoliciesAreWrittenFromTheSettingsPageThroughTheElevatedSettings()
        {
            var page = new SettingsViewModel(ModuleContext.Moniker<IPinElevatedSettings, PinElevatedSettings>(), context);
            Assert.True(await page.NavigateToAsync(null));
            ((IActivate)page).Activate();
            Assert.Equal(4, page.MinLength);
            Assert.Equal(16, page.MaxLength);
            Assert.True(page.CanSave);

            page.MinLength = 10;
            page.MaxLength = 8;
            page.Save();
            Assert.Contains("Minimum length cannot be greater than a maximum length", page.GetErrors(nameof(page.MaxLength)) as IEnumerable<string>);
            Assert.Equal(4, provider.MinimumPinLength);

            page.MinLength = 6;
            page.Save();
            Assert.Equal("PIN settings have been successfully saved", context.Shown);
            Assert.Equal(6, provider.MinimumPinLength);
            Assert.Equal(8, provider.MaximumPinLength);
            Assert.Throws<ArgumentException>(() => provider.Enroll(operation, Secure("12345")));

            page.RestoreDefaults();
            Assert.Equal(4, page.MinLength);
            Assert.Equal(16, provider.MaximumPinLength);
        }

        [Fact]
        public void LengthSetByGroupPolicyIsNotOverwritten()
        {
            core.Dispose();
            SetGroupPolicy(store, @"CredPIN\PinMinLength", 4, "5");
            DPEnvironment.DPApiCore = new DPApiCore();
            try
            {
                DPEnvironment.DPApiCore.RegisterPolicyPin();
                new PinElevatedSettings().Save(6, 8);
                Assert.Equal(5, provider.MinimumPinLength);
                Assert.Equal(8, provider.MaximumPinLength);
                var page = new SettingsViewModel(ModuleContext.Moniker<IPinElevatedSettings, PinElevatedSettings>(), context);
                ((IActivate)page).Activate();
                Assert.Equal(5, page.MinLength);
                Assert.False(page.CanSave);
            }
            finally
            {
                DPEnvironment.DPApiCore.Dispose();
            }
        }

        [Fact]
        public void ProviderWorksOnlyOnceInitialized()
        {
            Assert.Throws<InvalidOperationException>(() => new PinTokenProvider().Enroll(operation, Secure("4711")));
        }
    }
}
