using System;
using System.Runtime.InteropServices;
using NorteNor.Interop.Core;
using LanmeRel;

namespace NorteNor.Interop
{
    public static class UserOperationExtensions
    {
        /// <summary>
        /// Returns the policy that a COM dynamic-policy object computes for this operation's
        /// handle, with additionalPolicy added on top. Each native value is cast to
        /// CredentialTypes.
        /// </summary>
        public static CredentialTypes[] GetApplicationPolicy(this IUserOperation userOperation, CredentialTypes additionalPolicy)
        {
            if (userOperation == null)
            {
                throw new ArgumentNullException(nameof(userOperation));
            }

            var userOperationCore = userOperation.ValidateUserOperationCore();

            // A new policy object is created on every call, and nothing is cached.
            var calc = (DynamicPolicyImpl)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("4CD473FD-B6D8-4EB1-883F-FD157005C625")));
            ((IDynamicPolicyConfig)calc).SetAdditionalPolicy(additionalPolicy);

            return Array.ConvertAll(calc.GetPolicyByOperation(userOperationCore.OperationHandle), c => (CredentialTypes)c);
        }
    }
}
