/*
 * COM contract with one parameterless Initialize call, implemented by the same class as
 * IVerifyIdentity.
 */
using System.Runtime.InteropServices;

namespace NorteNor.OBVIZA.Authentication.Com
{
    [ComVisible(true)]
    [Guid("4A53E428-86FB-45B3-AEAE-3AB11BCC99A2")]
    public interface IVerifyIdentityInitializer
    {
        void Initialize();
    }
}
