/*
 * Extension methods on IUserOperation. The application policy is computed in-process by a
 * dynamic-policy COM object from the operation's handle; password authentication, log-on and
 * session policy, and credential deletion are forwarded to DPEnvironment.DPApiCore. The
 * application-policy and enrollment methods need the operation's core view, obtained through
 * ValidateUserOperationCore.
 */
using System;
using System.Runtime.InteropServices;
using NorteNor.Interop.Core;
using LanmeRel;

namespace NorteNor.Interop
{
    public static class UserOperationExtensions
    {
        /// <summary>
        /// A null operation is rejected before the core view is requested.
        /// </summary>
        public static CredentialTypes[] GetApplicationPolicy(this IUserOperation userOperation, CredentialTypes additionalPolicy)
        {
            if (userOperation == null)
            {
                throw new ArgumentNullException(nameof(userOperation));
            }

            var userOperationCore = userOperation.ValidateUserOperationCore();

            var calc = new DynamicPolicyImpl(); // CLSID 4CD473FD-B6D8-4EB1-883F-FD157005C625
            ((IDynamicPolicyConfig)calc).SetAdditionalPolicy(additionalPolicy);

            // Each raw value the query returns is cast element by element to CredentialTypes.
            return Array.ConvertAll(calc.GetPolicyByOperation(userOperationCore.OperationHandle), c => (CredentialTypes)c);
        }

        public static IUserOperation AuthenticatePassword(this IUserOperation userOperation, System.Security.SecureString password)
        {
            return DPEnvironment.DPApiCore.AuthenticatePassword(userOperation, password);
        }

        public static CredentialTypes[] GetLogOnPolicy(this IUserOperation userOperation)
        {
            // Only the user name is used; the operation's own state does not affect the result.
            return DPEnvironment.DPApiCore.GetUserLogOnPolicy(userOperation.UserName);
        }

        public static CredentialTypes[] GetSessionPolicy(this IUserOperation userOperation)
        {
            return DPEnvironment.DPApiCore.GetUserSessionPolicy(userOperation.UserName);
        }

        public static void DeleteCredential(this IUserOperation userOperation, CredentialTypes credentialType)
        {
            DPEnvironment.DPApiCore.DeleteCredential(userOperation, credentialType);
        }

        /// <summary>
        /// Token providers enroll through the operation's core view; other operations are refused.
        /// </summary>
        public static IUserOperationCore ValidateOperationForEnrollment(this IUserOperation userOperation, CredentialTypes credentialType)
        {
            // credentialType is only traced; the returned core comes from
            // ValidateUserOperationCore.
            DP.Trace.Message("Validate operation for enrollment of " + credentialType);
            return userOperation.ValidateUserOperationCore();
        }
    }
}
