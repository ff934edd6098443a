/*
 * Decides, once the login view is shown, whether authentication is needed and, if so, hosts an
 * authentication shell as the single active child. Login is skipped when the session policy asks
 * for nothing or a primary credential is already verified; otherwise the user operation is
 * switched to primary enrollment and the shell gets only the enrolled primary credentials. Closing
 * the shell saves the option selection, closes this screen and navigates on. The next page comes
 * from an -extension: command-line argument, or from a fixed extension id when that argument is
 * absent or its navigation fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using NorteNor.OBVIZA.Authentication;
using NorteNor.Interop;
using NorteNor.Interop.OBVIZA;

namespace NorteNor.OBVIZA.Console {
    [Extension("C25DDB9A-2033-464D-A450-115341B23D0E", "Root")]
    public class LoginViewModel : Conductor<Screen>.Collection.OneActive, IExtension {
        private readonly INavigationManager navigationManager;
        private readonly IApplicationContext applicationContext;
        private readonly ILifetimeScope lifetimeScope;
        private AuthenticationOptions options;

        public LoginViewModel(INavigationManager navigationManager, IApplicationContext applicationContext, ILifetimeScope lifetimeScope) {
            this.navigationManager = navigationManager;
            this.applicationContext = applicationContext;
            this.lifetimeScope = lifetimeScope;
        }

        protected override async void OnViewReady(object view) {
            base.OnViewReady(view);

            var policy = applicationContext.UserOperation.GetSessionPolicy();
            // An empty policy or one made only of None entries, such as [None, None], counts as no
            // requirement.
            if (policy.Length == 0 || policy.All(p => p == CredentialTypes.None)) {
                // No policy defined
                await NavigateToNextPage();
                return;
            }

            // Any single verified primary credential is enough to skip authentication.
            if (applicationContext.UserOperation.VerifiedCredentials.ToArray().Any(p => p.IsPrimary())) {
                // Verified
                await NavigateToNextPage();
                return;
            }

            // In case of U2FProxy primary credential may be enrolled earlier 
            ((IIntelUserOperationCore)applicationContext.UserOperation).SwitchToEnrollment(CredentialTypes.Primary);

            // Kept in a field because DeactivateItem saves the selection made during
            // authentication.
            this.options = new AuthenticationOptions();
            options.LoadSelection();
            var credentials = applicationContext.UserOperation.EnrolledCredentials.ToArray().Where(p => p.IsPrimary()).ToArray();
            var authenticationGadget = new AuthenticationShellViewModel(lifetimeScope, PlatformProvider.Current);
            authenticationGadget.ConfigureForAuthenticate(applicationContext.UserOperation, credentials, options);
            // The conductor keeps one active child, so the shell becomes the visible content.
            ActivateItem(authenticationGadget);
        }

        /// <summary>
        /// Runs when the shell is deactivated; the item and close arguments are not used.
        /// </summary>
        public override async void DeactivateItem(Screen item, bool close) {
            this.options.SaveSelection();
            TryClose();
            await NavigateToNextPage();
        }

        private async Task NavigateToNextPage() {
            // Takes the first matching argument, so "-extension:ABC" yields "ABC" once the prefix
            // is cut off.
            var nextExtensionGuid = Environment.GetCommandLineArgs().FirstOrDefault(p => p.StartsWith("-extension:"));
            if (nextExtensionGuid != null) {
                nextExtensionGuid = nextExtensionGuid.Substring("-extension:".Length);
                var success = await navigationManager.NavigateToAsync(nextExtensionGuid);
                // Returns only on success; a failed navigation falls through to the default
                // extension below.
                if (success) return;
            }
            await navigationManager.NavigateToAsync("E8DB6B0A-D1E1-451E-9C49-743417F98E18");
        }
    }
}
