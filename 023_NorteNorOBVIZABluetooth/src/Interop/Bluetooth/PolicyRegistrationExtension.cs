using System;
using NorteNor.Interop.Core;
using NorteNor.Interop.Core.Policy;

namespace NorteNor.Interop.Bluetooth
{
    public static class PolicyRegistrationExtension
    {
        /// <summary>
        /// Silent authentication, off by default, stored as the setting Bluetooth\SilentAuthentication
        /// of the policy store.
        /// </summary>
        public static void RegisterPolicyBluetooth(this IDPApiCore coreInstance)
        {
            if (coreInstance == null)
                throw new ArgumentNullException(nameof(coreInstance));

            coreInstance.RegisterPolicy(PolicyKeysBluetooth.IsSilentAuthenticationEnabled,
                new SimplePolicy<bool>("PolicyKeysBluetoothIsSilentAuthenticationEnabled", @"Bluetooth\SilentAuthentication", PolicyEditRights.Full, false));
        }
    }
}
