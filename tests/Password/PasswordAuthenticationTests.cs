using System;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Password;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.PasswordDialog
{
    /// <summary>The password re-entry dialog against the console's user operation (IntelApiCore).</summary>
    [Collection("DPApiCore")]
    public class PasswordAuthenticationTests : IDisposable
    {
        private readonly IUserOperation user;
        private readonly PasswordAuthenticationViewModel dialog;

        public PasswordAuthenticationTests()
        {
            Fresh();
            DPEnvironment.DPApiCore = new IntelApiCore();
            DPEnvironment.UserOperationFactory = new IntelUserOperationFactory();
            user = DPEnvironment.DPApiCore.CreateUser(NewUserName(), Secure(Password));
            dialog = new PasswordAuthenticationViewModel(new ModuleContext { UserOperation = user }, DPEnvironment.DPApiCore);
            var window = new Conductor<IScreen>();
            ((IActivate)window).Activate();
            window.ActivateItem(dialog);
        }

        public void Dispose()
        {
            user.Dispose();
            DPEnvironment.DPApiCore.Dispose();
            DPEnvironment.DPApiCore = null;
            DPEnvironment.UserOperationFactory = null;
        }

        [Fact]
        public void TheRightPasswordClosesTheDialogAsVerified()
        {
            dialog.Password = Secure(Password);
            Assert.True(dialog.CanEnter);
            dialog.Enter();
            Assert.True(SpinWait.SpinUntil(() => !dialog.IsActive, 10000));
            Assert.True(dialog.IsAuthenticated);
            Assert.False(dialog.IsBusy);
            Assert.Equal(CredentialTypes.Password, user.VerifiedCredentials);
        }

        [Fact]
        public void AWrongPasswordShowsTheErrorAndKeepsTheDialogOpen()
        {
            dialog.Password = Secure("Wrong1234");
            dialog.Enter();
            Assert.True(SpinWait.SpinUntil(() => dialog.HasErrors, 10000));
            Assert.Contains("0x8007052E", dialog.GetErrors(nameof(dialog.Password)).Cast<string>().Single());
            Assert.False(dialog.IsAuthenticated);
            Assert.True(dialog.IsActive);
            Assert.Equal(CredentialTypes.None, user.VerifiedCredentials);

            dialog.Password = Secure(Password);
            Assert.False(dialog.HasErrors);
        }

        [Fact]
        public void NoPasswordIsRefusedByValidation()
        {
            Assert.False(dialog.CanEnter);
            dialog.Enter();
            Assert.Equal(new[] { "Password is required." }, dialog.GetErrors(nameof(dialog.Password)).Cast<string>());
            Assert.False(dialog.IsBusy);
            Assert.Equal(CredentialTypes.None, user.VerifiedCredentials);
        }
    }
}
