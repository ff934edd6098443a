using NorteNor.Interop;
using NorteNor.OBVIZA.Cards.Properties;

namespace NorteNor.OBVIZA.Cards
{
    internal static class CredentialTypesExtensions
    {
        /// <summary>The name a card type is shown by; other types by their own name.</summary>
        public static string ToDisplayName(this CredentialTypes credentialType)
        {
            switch (credentialType)
            {
                case CredentialTypes.SmartCard: return Resources.SmartCard_DisplayName;
                case CredentialTypes.ContactlessCard: return Resources.ContactlessCard_DisplayName;
                case CredentialTypes.ProximityCard: return Resources.ProximityCard_DisplayName;
                default: return credentialType.ToString();
            }
        }
    }
}
