using System;
using NorteNor.Interop.Core;
using NorteNor.Interop.Core.Policy;

namespace NorteNor.Interop.Pin
{
    /// <summary>
    /// Policy keys of the PIN credential.
    /// </summary>
    public static class PolicyKeysPin
    {
        public const string MinimumLength = "611220D6-B3DC-4A2D-ADAC-8875CA86098E";
        public const string MaximumLength = "21571BFE-8DBE-459F-9357-7B8790935988";
    }

    public static class PolicyRegistrationExtension
    {
        const int defaultMinimumLength = 4;
        const int defaultMaximumLength = 16;

        /// <summary>
        /// The PIN length limits, stored as the settings CredPIN\PinMinLength and
        /// CredPIN\PinMaxLength of the policy store.
        /// </summary>
        public static void RegisterPolicyPin(this IDPApiCore coreInstance)
        {
            if (coreInstance == null)
            {
                throw new ArgumentNullException("coreInstance");
            }

            coreInstance.RegisterPolicy(PolicyKeysPin.MinimumLength, new SimplePolicy<int>("PolicyKeysPinMinimumLength", @"CredPIN\PinMinLength", defaultMinimumLength));
            coreInstance.RegisterPolicy(PolicyKeysPin.MaximumLength, new SimplePolicy<int>("PolicyKeysPinMaximumLength", @"CredPIN\PinMaxLength", defaultMaximumLength));
        }
    }
}
