using System;
using System.Collections.Generic;
using System.Linq;

namespace NorteNor.Interop
{
    /// <summary>
    /// Credential kinds as bit flags; the native side exchanges them as 64-bit values. Several
    /// names stand for one value because callers name the same credential differently.
    /// </summary>
    [Flags]
    public enum CredentialTypes : ulong
    {
        None = 0x0,
        Password = 0x1,
        Fingerprint = 0x2,
        FingerPrint = Fingerprint,
        SmartCard = 0x4,
        ctSmartCard = SmartCard,
        ContactlessCard = 0x8,
        ProximityCard = 0x10,
        ProximityEmployeeBadge = ProximityCard,
        Bluetooth = 0x20,
        Face = 0x40,
        FaceToken = Face,
        CredentialType4 = Face,
        Pin = 0x80,
        PIN = Pin,
        Kba = 0x100,
        Questions = Kba,
        RecoveryAnswers = Kba,
        BiometricEmergencyKey = Kba,
        VirtualCard = 0x200,
        PTD = 0x400,
        Intel = PTD,
        Security = 0x800,
        Swipe = 0x1000,
        Rfid = 0x2000,
        ctNorteNorCard = 0x4000,
        /// <summary>Credentials that identify a user on their own.</summary>
        Primary = Fingerprint | SmartCard | ContactlessCard | ProximityCard | Bluetooth | Face | Pin | VirtualCard | PTD | ctNorteNorCard,
        All = Password | Primary | Kba | Security | Swipe | Rfid
    }

    public static class CredentialTypesExtensions
    {
        public static CredentialTypes[] ToCredentialTypes(this IEnumerable<ulong> values)
        {
            return values == null ? new CredentialTypes[0] : values.Select(p => (CredentialTypes)p).ToArray();
        }

        /// <summary>
        /// Splits a combination into its single flags, lowest bit first.
        /// </summary>
        public static CredentialTypes[] ToArray(this CredentialTypes credentialTypes)
        {
            var result = new List<CredentialTypes>();
            for (int bit = 0; bit < 64; bit++)
            {
                var flag = (CredentialTypes)(1UL << bit);
                if ((credentialTypes & flag) != 0)
                    result.Add(flag);
            }
            return result.ToArray();
        }

        public static bool IsPrimary(this CredentialTypes credentialType)
        {
            return credentialType != CredentialTypes.None && (CredentialTypes.Primary & credentialType) == credentialType;
        }
    }
}
