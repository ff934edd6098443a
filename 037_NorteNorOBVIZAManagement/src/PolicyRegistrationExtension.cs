/*
 * Extends IDPApiCore with one call that registers a single boolean policy, built from a private
 * nested class, under a fixed GUID string.
 */
using NorteNor.Interop.Core;
using NorteNor.Interop.Core.Policy;

namespace NorteNor.OBVIZA.Management
{
    public static class PolicyRegistrationExtension
    {
        public static void RegisterManagementPolicy(this IDPApiCore dpApi)
        {
            dpApi.RegisterPolicy("EB6EF132-E01C-40C0-95D0-88854ABA26A9", new SpareKeyAllowedPolicy());
        }

        #region Policy definitions

        /// <summary>
        /// Adds no behaviour of its own: it only hands its own type name, a backslash-separated
        /// path, an edit-rights setting and a boolean to the SimplePolicy&lt;bool&gt; base.
        /// </summary>
        private class SpareKeyAllowedPolicy : SimplePolicy<bool>
        {
            public SpareKeyAllowedPolicy() : base(
                nameof(SpareKeyAllowedPolicy),
                @"SpareKey\Domains\OS\SpareKeyAllowed",
                PolicyEditRights.DistributeMandatory, 
                true)
            {
            }
        }

        #endregion
    }
}
