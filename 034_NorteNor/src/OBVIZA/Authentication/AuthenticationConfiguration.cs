/*
 * Supplies the default identification policy, which lists the password credential type only.
 */
using NorteNor.Interop;

namespace NorteNor.OBVIZA.Authentication
{
    public class AuthenticationConfiguration
    {
        public static readonly CredentialTypes[] DefaultIdentificationPolicy = {CredentialTypes.Password};
    }
}
