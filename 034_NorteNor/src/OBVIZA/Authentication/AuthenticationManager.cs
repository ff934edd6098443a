/*
 * Runs modal authentication and identification dialogs and turns their outcome into tasks. Each
 * call creates a new window view model and opens a child Autofac lifetime scope that registers
 * that view model as the IBusyManager. It then passes the scope to a new
 * AuthenticationShellViewModel. The shell is configured first, then handed to the window view
 * model, and only then is the window shown through the Caliburn window manager. The dialog blocks
 * until it closes, so every returned task is created already completed. The scope is disposed when
 * the call ends.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.OBVIZA;

namespace NorteNor.OBVIZA.Authentication
{
    public class AuthenticationManager: IAuthenticationManager
    {
        private readonly ILifetimeScope lifetimeScope;
        private readonly IWindowManager windowManager;
        private readonly IPlatformProvider platformProvider;

        // Constructors

        public AuthenticationManager(
            ILifetimeScope lifetimeScope,
            IWindowManager windowManager,
            IPlatformProvider platformProvider)
        {
            this.lifetimeScope = lifetimeScope;
            this.windowManager = windowManager;
            this.platformProvider = platformProvider;
        }

        // IAuthenticationManager

        public Task<bool> AuthenticateAsync(IUserOperation userOperation, CredentialTypes[] policy, AuthenticationOptions options)
        {
            if(userOperation == null) throw new ArgumentNullException(nameof(userOperation));
            if(options == null) throw new ArgumentNullException(nameof(options));

            // Enrollment mode needs the operation to implement IIntelUserOperationCore; any other
            // implementation makes this cast throw InvalidCastException before any window or scope
            // is created.
            if(options.EnrollingCredentialsTypes != CredentialTypes.None)
            {
                ((IIntelUserOperationCore) userOperation).SwitchToEnrollment(options.EnrollingCredentialsTypes);
            }

            var windowViewModel = new AuthenticationWindowViewModel();

            // Anything resolved from this scope that asks for IBusyManager gets this call's window
            // view model, so busy state reaches the window being shown.
            var disposableScope = lifetimeScope.BeginLifetimeScope(builder =>
            {
                builder.RegisterInstance(windowViewModel).As<IBusyManager>();
            });

            try
            {
                var authenticationWindowShellViewModel = new AuthenticationShellViewModel(disposableScope, platformProvider);
                // When configuration returns true, the method reports success without showing a
                // dialog; the finally block still disposes the scope.
                if(authenticationWindowShellViewModel.ConfigureForAuthenticate(userOperation, userOperation.AuthenticationPolicy, options))
                {
                    return Task.FromResult(true);
                }

                windowViewModel.Configure(authenticationWindowShellViewModel, options);

                // On OK returns true
                // On Cancel returns false
                // On Close returns null
                // https://learn.microsoft.com/en-us/dotnet/api/system.windows.window.dialogresult
                var result = windowManager.ShowDialog(
                    windowViewModel, 
                    null,
                    null);

                // Cancel (false) and Close (null) both count as failure; only OK goes on to the
                // authentication check.
                if(result != true)
                {
                    return Task.FromResult(false);
                }

                // An OK close alone is not enough; the shell must also report that authentication
                // succeeded.
                if(!authenticationWindowShellViewModel.IsAuthenticated)
                {
                    return Task.FromResult(false);
                }

                return Task.FromResult(true);
            }
            finally
            {
                // Ends the child scope on every exit path, including the early success return and
                // any exception thrown while showing the dialog.
                disposableScope.Dispose();
            }
        }

        /// <summary>
        /// Unlike AuthenticateAsync, this method always shows the dialog. It returns the identified
        /// user operation rather than a flag, with null meaning that no user was identified.
        /// </summary>
        public Task<IUserOperation> IdentifyAsync(CredentialTypes[] identificationPolicy, Func<IUserOperation, CredentialTypes[]> authenticationPolicyFactory, AuthenticationOptions options)
        {
            if(identificationPolicy == null) throw new ArgumentNullException(nameof(identificationPolicy));
            if(authenticationPolicyFactory == null) throw new ArgumentNullException(nameof(authenticationPolicyFactory));
            if(options == null) throw new ArgumentNullException(nameof(options));

            var windowViewModel = new AuthenticationWindowViewModel();

            var disposableScope = lifetimeScope.BeginLifetimeScope(builder =>
            {
                builder.RegisterInstance(windowViewModel).As<IBusyManager>();
            });

            try
            {
                var authenticationWindowShellViewModel = new AuthenticationShellViewModel(disposableScope, platformProvider);
                authenticationWindowShellViewModel.ConfigureForIdentify(identificationPolicy, authenticationPolicyFactory, options);
                windowViewModel.Configure(authenticationWindowShellViewModel, options);

                // On OK returns true
                // On Cancel returns false
                // On Close returns null
                // https://learn.microsoft.com/en-us/dotnet/api/system.windows.window.dialogresult
                var result = windowManager.ShowDialog(
                    windowViewModel,
                    null,
                    null);

                // Cancel or Close yields a null operation instead of false.
                if (result != true)
                {
                    return Task.FromResult<IUserOperation>(null);
                }

                if (!authenticationWindowShellViewModel.IsAuthenticated)
                {
                    return Task.FromResult<IUserOperation>(null);
                }

                // The operation is read from the shell only after an OK close with IsAuthenticated
                // set.
                return Task.FromResult(authenticationWindowShellViewModel.GetUserOperation());

            }
            finally
            {
                disposableScope.Dispose();
            }
        }
    }
}
