using System;
using NorteNor.Interop.Core;
using NorteNor.Interop.Core.Policy;

namespace NorteNor.Interop.Cards
{
    public static class PolicyRegistrationExtension
    {
        /// <summary>
        /// Lock on smart card removal, off by default, stored as the setting
        /// SmartCard\LockOnRemove of the policy store.
        /// </summary>
        public static void RegisterPolicyCards(this IDPApiCore coreInstance)
        {
            if (coreInstance == null)
                throw new ArgumentNullException(nameof(coreInstance));

            coreInstance.RegisterPolicy(PolicyKeysCards.LockOnSmartCardRemove,
                new SimplePolicy<bool>("PolicyKeysCardsLockOnSmartCardRemove", @"SmartCard\LockOnRemove", PolicyEditRights.Full, false));
        }
    }
}
