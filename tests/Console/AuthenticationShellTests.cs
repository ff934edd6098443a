using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Authentication;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.Console
{
    /// <summary>
    /// The authentication dialog as AuthenticationManager shows it: the shell offers the page and
    /// tile of each credential of the policy and closes itself once the identified user is signed in.
    /// </summary>
    [Collection("DPApiCore")]
    public class AuthenticationShellTests : IDisposable
    {
        private const string PagesId = "31183B31-37D0-4AFA-B581-FDAC3E3A239D";
        private const string TilesId = "5DCAE828-9F33-4B7B-9E49-E26FC79961FB";

        private readonly Dialog dialog = new Dialog();
        private readonly IContainer container;

        public AuthenticationShellTests()
        {
            Fresh();
            new DPApiCore().Dispose();
            DPEnvironment.DPApiCore = new IntelApiCore();
            DPEnvironment.UserOperationFactory = new IntelUserOperationFactory();
            DPEnvironment.DPApiCore.CreateUser(UserName.GetCurrent(), Secure(InteropCore.InteropStore.Password)).Dispose();

            var builder = new ContainerBuilder();
            builder.RegisterInstance(dialog).As<IWindowManager>();
            builder.RegisterInstance(new DefaultPlatformProvider()).As<IPlatformProvider>();
            builder.RegisterType<AuthenticationManager>().As<IAuthenticationManager>();
            builder.RegisterType<PasswordPage>().As<IExtension>().WithExtensionMetadata("Password.Page", PagesId, 0).WithCredentialTypesMetadata(CredentialTypes.Password);
            builder.RegisterType<AuthenticationTileViewModel>().As<IExtension>().WithExtensionMetadata("Password.Tile", TilesId, 0).WithCredentialTypesMetadata(CredentialTypes.Password);
            container = builder.Build();
        }

        public void Dispose()
        {
            container.Dispose();
            DPEnvironment.DPApiCore.Dispose();
            DPEnvironment.DPApiCore = null;
            DPEnvironment.UserOperationFactory = null;
        }

        [Fact]
        public void ShellSignsTheUserInAndRefusesAWrongPassword()
        {
            // The shell closes a second after the sign-in, on the thread pool here.
            SynchronizationContext.SetSynchronizationContext(null);
            var identify = container.Resolve<IAuthenticationManager>();
            IUserOperation Identify() => identify.IdentifyAsync(new[] { CredentialTypes.Password }, p => p.AuthenticationPolicy, new AuthenticationOptions()).Result;

            dialog.User = shell =>
            {
                var page = (PasswordPage)shell.Items.Single().Page;
                Assert.Throws<COMException>(() => page.Enter("Wrong1234"));
                Assert.False(shell.IsAuthenticated);
            };
            Assert.Null(Identify());

            dialog.User = shell => ((PasswordPage)shell.Items.Single().Page).Enter(InteropCore.InteropStore.Password);
            var user = Identify();
            Assert.NotNull(user);
            Assert.Equal(UserName.GetCurrent().ToString(), user.UserName.ToString());
            Assert.Equal(CredentialTypes.Password, user.VerifiedCredentials);
        }

        /// <summary>A password sign-in page as a module adds one (the tree holds none for the password).</summary>
        public class PasswordPage : Screen, IExtension
        {
            private readonly IAuthenticationState authenticationState;

            public PasswordPage(IAuthenticationState authenticationState)
            {
                this.authenticationState = authenticationState;
            }

            public void Enter(string password)
            {
                var user = DPEnvironment.UserOperationFactory.Create(UserName.GetCurrent());
                DPEnvironment.DPApiCore.AuthenticatePassword(user, Secure(password));
                authenticationState.SetIdentifiedUser(user, CredentialTypes.Password);
            }
        }

        /// <summary>
        /// Opens the dialog (activates its model), lets the user act, and answers as the window does:
        /// OK once the shell inside has closed itself, else closed by the user.
        /// </summary>
        private class Dialog : IWindowManager
        {
            public Action<AuthenticationShellViewModel> User;

            public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
            {
                var window = (AuthenticationWindowViewModel)rootModel;
                ((IActivate)window).Activate();
                User((AuthenticationShellViewModel)window.ActiveItem);
                return SpinWait.SpinUntil(() => window.ActiveItem == null, 15000) ? true : (bool?)null;
            }

            public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) { }

            public void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null) { }
        }
    }
}
