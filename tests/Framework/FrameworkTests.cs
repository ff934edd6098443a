using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.OBVIZA;
using Xunit;
using Resources = NorteNor.OBVIZA.Properties.Resources;

namespace Security.Tests
{
    /// <summary>The framework's jobs, run through the project's view models, guard and registrations.</summary>
    public class FrameworkTests
    {
        [Fact]
        public async Task NavigationOpensAnExtensionThroughItsParentsAndAGuardCanStopIt()
        {
            var user = new UserOperation { EnrolledCredentials = CredentialTypes.Password | CredentialTypes.Fingerprint };
            var authentication = new AuthenticationManager();
            var builder = new ContainerBuilder();
            builder.RegisterType<NavigationManager>().As<INavigationManager>().AsSelf().OnActivated(p => p.Instance.Build("Shell")).SingleInstance();
            builder.RegisterType<Host>().As<IExtension>().WithExtensionMetadata("Shell", null, 0).SingleInstance();
            builder.RegisterType<Host>().As<IExtension>().WithExtensionMetadata("Content", "Shell", 0).SingleInstance();
            builder.RegisterType<Page>().As<IExtension>().WithExtensionMetadata("Page", "Content", 1).SingleInstance();
            builder.RegisterType<Page>().As<IExtension>().WithExtensionMetadata("Guarded", "Content", 2).SingleInstance();
            builder.RegisterType<AuthenticationGuard>().Named<INavigationExtension>("Guarded").OnActivating(p => p.Instance.Configure(CredentialTypes.Fingerprint));
            builder.RegisterInstance(new NorteNor.OBVIZA.Console.ApplicationContext { UserOperation = user }).As<IApplicationContext>();
            builder.RegisterInstance(authentication).As<IAuthenticationManager>();
            builder.RegisterInstance(new UserOperationFactory()).As<IUserOperationFactory>();
            var container = builder.Build();
            var extensions = container.Resolve<IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>>>().ToDictionary(p => p.Metadata.Id, p => p.Value);
            var navigation = container.Resolve<NavigationManager>();
            ((IActivate)extensions["Shell"]).Activate();

            var counter = new CounterCriticalViewModel(new NorteNor.OBVIZA.Console.NotificationManager(), navigation);
            counter.Configure("Page");
            await counter.Navigate();

            Assert.Same(extensions["Content"], ((Host)extensions["Shell"]).ActiveItem);
            Assert.Same(extensions["Page"], ((Host)extensions["Content"]).ActiveItem);
            Assert.True(((Page)extensions["Page"]).IsActive);
            Assert.Equal("Page", navigation.CurrentExtensionId);

            Assert.False(await navigation.NavigateToAsync("Guarded"));
            Assert.Equal(NorteNor.OBVIZA.Framework.Properties.Resources.AuthenticationGuard_Text_Title, authentication.Options.Title);
            Assert.NotNull(authentication.Options.Title);
            Assert.Equal(CredentialTypes.Fingerprint, authentication.Options.SelectedCredential);
            Assert.Same(extensions["Page"], ((Host)extensions["Content"]).ActiveItem);
            Assert.Equal("Page", navigation.CurrentExtensionId);

            authentication.Result = true;
            Assert.True(await navigation.NavigateToAsync("Guarded"));
            Assert.Same(extensions["Guarded"], ((Host)extensions["Content"]).ActiveItem);
            Assert.False(((Page)extensions["Page"]).IsActive);
            Assert.False(await navigation.NavigateToAsync("Unknown"));
        }

        [Fact]
        public void ScreenWithValidationReportsAndClearsFieldErrors()
        {
            var form = new Form();
            var changed = new List<string>();
            form.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);

            form.Name = null;
            Assert.False(form.HasErrors);

            Assert.False(form.Submit());
            Assert.True(form.HasErrors);
            Assert.Equal(new[] { "Name is required." }, form.GetErrors(nameof(Form.Name)).Cast<string>());
            Assert.Contains(nameof(Form.Name), changed);

            form.Name = "Ann";
            Assert.False(form.HasErrors);
            Assert.Empty(form.GetErrors(nameof(Form.Name)).Cast<string>());
        }

        [Fact]
        public void BusyScopesNestAndEnd()
        {
            var window = new AuthenticationWindowViewModel();
            IBusyManager busyManager = window;

            using (busyManager.GetBusyScope())
            {
                var inner = Busy.Direct(busyManager);
                Assert.True(window.IsBusy);
                inner.Dispose();
                inner.Dispose();
                Assert.True(window.IsBusy);
            }

            Assert.False(window.IsBusy);
        }

        [Fact]
        public void NotificationReachesTheCountersOfItsLevel()
        {
            var notifications = new NorteNor.OBVIZA.Console.NotificationManager();
            var warnings = new CounterWarningViewModel(notifications);

            notifications.Add(NotificationLevel.Warning, "face");
            notifications.Add(NotificationLevel.Critical, "face");
            notifications.Add(NotificationLevel.Warning, "pin");
            Assert.Equal(2, warnings.Count);

            notifications.RemoveAll("face");
            Assert.Equal(1, warnings.Count);
            Assert.Single(notifications.Notifications);
        }

        [Fact]
        public void ConductorSwitchesOnlyWhenTheOldScreenMayCloseAndTheDialogClosesWithItsShell()
        {
            var window = new AuthenticationWindowViewModel();
            ((IActivate)window).Activate();
            var first = new GuardedScreen { DisplayName = "First" };
            var second = new GuardedScreen { MayClose = true };

            window.Configure(first, new AuthenticationOptions());
            Assert.Equal("First", window.DisplayName);
            Assert.True(first.IsActive);

            window.ActivateItem(second);
            Assert.Same(first, window.ActiveItem);
            Assert.Equal(1, first.CloseRequests);

            first.MayClose = true;
            window.ActivateItem(second);
            Assert.Same(second, window.ActiveItem);
            Assert.False(first.IsActive);
            Assert.True(second.IsActive);

            var view = new WindowView();
            window.AttachView(view);
            second.TryClose(true);
            Assert.True(view.Closed);
            Assert.False(second.IsActive);
        }

        [Fact]
        public void ErrorIsShownInAMessageBoxAndTheChosenCommandIsReturned()
        {
            var windows = new WindowManager();
            ExceptionHandlingExtensions.WindowManager = windows;

            new UnauthorizedAccessException("denied").HandleException();

            var error = Assert.IsType<MessageBoxViewModel>(windows.Shown.Single());
            Assert.Equal(string.Format(Resources.Extensions_MessageBox_ErrorOccured, Resources.Extensions_AccessDenied + " (0x80070005)."), error.Content);
            Assert.Equal(new[] { Resources.Button_OK }, error.Commands);

            var question = new MessageBoxViewModel(windows) { Commands = { "Yes", "No" }, CancelIndex = 1 };
            windows.Choose = "No";
            Assert.Equal(1, question.ShowDialog());
            windows.Choose = "Yes";
            Assert.Equal(0, question.ShowDialog());
            windows.Choose = null;
            Assert.Equal(1, question.ShowDialog());
        }

        public class Host : Conductor<IExtension>.Collection.OneActive, IExtension
        {
        }

        public class Page : Screen, IExtension
        {
        }

        private class Form : ScreenWithValidation
        {
            private string name;

            [Required(ErrorMessage = "Name is required.")]
            public string Name
            {
                get { return name; }
                set
                {
                    name = value;
                    EnsureValidateProperty(value, nameof(Name));
                }
            }

            public bool Submit() => Validator.ValidateAll();
        }

        private class GuardedScreen : Screen
        {
            public bool MayClose { get; set; }

            public int CloseRequests { get; private set; }

            public override void CanClose(Action<bool> callback)
            {
                CloseRequests++;
                callback(MayClose);
            }
        }

        private class WindowView
        {
            public bool Closed { get; private set; }

            public void Close() => Closed = true;
        }

        private class WindowManager : IWindowManager
        {
            public List<object> Shown { get; } = new List<object>();

            public string Choose { get; set; }

            public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
            {
                Shown.Add(rootModel);
                if (Choose != null) ((MessageBoxViewModel)rootModel).Select(Choose);
                return null;
            }

            public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) => Shown.Add(rootModel);

            public void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null) => Shown.Add(rootModel);
        }

        internal class AuthenticationManager : IAuthenticationManager
        {
            public bool Result { get; set; }

            public AuthenticationOptions Options { get; private set; }

            public Task<bool> AuthenticateAsync(IUserOperation userOperation, CredentialTypes[] policy, AuthenticationOptions options)
            {
                Options = options;
                return Task.FromResult(Result);
            }

            public Task<IUserOperation> IdentifyAsync(CredentialTypes[] identificationPolicy, Func<IUserOperation, CredentialTypes[]> authenticationPolicyFactory, AuthenticationOptions options) => throw new NotSupportedException();
        }

        private class UserOperationFactory : IUserOperationFactory
        {
            public IUserOperation Create(IUserName userName) => throw new NotSupportedException();
            public IUserOperation Create(uint userOperationHandle) => throw new NotSupportedException();
            public IUserOperation Create(IUserOperation userOperation) => userOperation;
        }

        internal class UserOperation : IUserOperation
        {
            public IUserName UserName => null;
            public CredentialTypes[] AuthenticationPolicy => new CredentialTypes[0];
            public CredentialTypes EnrolledCredentials { get; set; }
            public CredentialTypes VerifiedCredentials { get; set; }
            public event EventHandler<CredentialsChangedEventArgs> VerifiedCredentialsChanged;
            public event EventHandler<CredentialsChangedEventArgs> EnrolledCredentialsChanged;
            public bool CanEnroll(IUserName userName) => false;
            public void Dispose() { }
        }
    }
}
