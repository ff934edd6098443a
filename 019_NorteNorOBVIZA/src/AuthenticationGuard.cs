/*
 * Gates navigation and explicit requests behind user authentication. As a navigation extension it
 * authenticates the application's current user operation with the types set by Configure. The
 * one-argument Authenticate instead creates a new operation from the factory and returns it only
 * on success. The prompt is skipped when an already verified credential matches the policy.
 * Otherwise the options are prefilled from an enrolled credential or from the per-user registry
 * selection kept by the extension class below, and the authentication manager prompts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using NorteNor.OBVIZA.Framework.Properties;
using NorteNor.Interop;
using Screen = Caliburn.Micro.Screen;

namespace NorteNor.OBVIZA
{
    public class AuthenticationGuard : INavigationExtension
    {
        private readonly IUserOperationFactory userOperationFactory;
        private readonly IApplicationContext applicationContext;
        private readonly IAuthenticationManager authenticationManager;
        /// <summary>
        /// Set by Configure; until then it holds the enum's default value, and NavigateToAsync
        /// passes that value on.
        /// </summary>
        private CredentialTypes credentialTypes;

        public AuthenticationGuard(IUserOperationFactory userOperationFactory, IApplicationContext applicationContext, IAuthenticationManager authenticationManager)
        {
            this.userOperationFactory = userOperationFactory;
            this.applicationContext = applicationContext;
            this.authenticationManager = authenticationManager;
        }

        public void Configure(CredentialTypes credentialTypes)
        {
            this.credentialTypes = credentialTypes;
        }

        /// <summary>
        /// Works on the context's own operation rather than a new one, and returns the
        /// authentication result as the navigation answer.
        /// </summary>
        public async Task<bool> NavigateToAsync(NavigationArgs navigationArgs)
        {
            return await Authenticate(applicationContext.UserOperation, credentialTypes);
        }

        public async Task<IUserOperation> Authenticate(CredentialTypes credentialTypes)
        {
            // On failure the new operation is disposed and null is returned; on success the caller
            // owns the operation and is responsible for disposing it.
            IUserOperation userOperation = userOperationFactory.Create(applicationContext.UserOperation);
            if (!await Authenticate(userOperation, credentialTypes))
            {
                userOperation.Dispose();
                return null;
            }

            return userOperation;
        }

        public async Task<bool> Authenticate(IUserOperation userOperation, CredentialTypes credentialTypes)
        {
            // The policy is the user's enrolled primary credentials plus every requested type,
            // without duplicates. For example, with enrolled primary P and requested R, the policy
            // holds P and R, and a user already verified with P passes the check below without a
            // prompt.
            CredentialTypes[] policy=userOperation.EnrolledCredentials.ToArray()
                .Where(p=>p.IsPrimary())
                .Union(credentialTypes.ToArray())
                .Distinct()
                .ToArray();

            // One verified policy entry is enough; the nonzero test skips the scan when nothing
            // has been verified yet.
            if (userOperation.VerifiedCredentials != 0 && policy.Any(p=>userOperation.VerifiedCredentials.HasFlag(p)))
            {
                return true;
            }

            var options = new AuthenticationOptions
            {
                Title = Resources.AuthenticationGuard_Text_Title,
                Description = Resources.AuthenticationGuard_Text_Description,
                EnrollingCredentialsTypes = credentialTypes,
            };

            var isSelectionPredefined = false;
            // The first requested type the user has already enrolled is preselected, in the order
            // ToArray returns them. That choice neither loads nor overwrites the remembered
            // selection.
            foreach(var p in credentialTypes.ToArray())
            {
                if(userOperation.EnrolledCredentials.HasFlag(p))
                {
                    options.SelectedCredential = p;
                    isSelectionPredefined = true;
                    break;
                }
            }

            if (!isSelectionPredefined)
            {
                // With no enrolled match, the code falls back to the selection remembered from an
                // earlier successful sign-in.
                options.LoadSelection();
            }

            bool isAuthenticated = await authenticationManager.AuthenticateAsync(userOperation, policy, options);
            // Only a user-made choice that led to success is remembered, so a failed prompt leaves
            // the stored selection unchanged.
            if (isAuthenticated && !isSelectionPredefined)
            {
                options.SaveSelection();
            }

            return isAuthenticated;
        }
    }

    /// <summary>
    /// Persists the credential and policy chosen in the prompt under the current user's hive as
    /// integers, so LoadSelection reads back exactly what SaveSelection wrote.
    /// </summary>
    public static class AuthenticationOptionsExtensions
    {
        private const string registryPath = @"Software\NorteNor\Applications\OTAppSettings";
        private const string registrySelectedCredential = @"LastSessionPolicyCredential";
        private const string registrySelectedPolicy = @"LastSessionPolicy";

        public static void LoadSelection(this AuthenticationOptions options)
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryPath))
                {
                    // With no saved key yet, the options keep whatever values they already had.
                    if (key == null)
                    {
                        return;
                    }

                    // A missing value yields 0. A value of another registry type makes the int
                    // cast throw, and the catch turns that into an empty selection.
                    options.SelectedCredential = (CredentialTypes)(int)key.GetValue(registrySelectedCredential, 0);
                    options.SelectedPolicy = (CredentialTypes)(int)key.GetValue(registrySelectedPolicy, 0);
                }
            }
            catch(Exception)
            {
                options.SelectedCredential = 0;
                options.SelectedPolicy = 0;
            }
        }

        public static void SaveSelection(this AuthenticationOptions options)
        {
            // CreateSubKey creates the key on the first save. Registry errors are not caught here
            // and reach the caller of Authenticate.
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryPath))
            {
                if (key == null)
                {
                    return;
                }

                key.SetValue(registrySelectedCredential, (int)options.SelectedCredential);
                key.SetValue(registrySelectedPolicy, (int)options.SelectedPolicy);
            }
        }
    }
}
