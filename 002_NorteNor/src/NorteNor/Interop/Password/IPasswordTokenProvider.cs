using System.Security;

namespace NorteNor.Interop.Password
{
    /// <summary>
    /// The password credential as the console and IntelApiCore use it.
    /// </summary>
    public interface IPasswordTokenProvider
    {
        void Authenticate(IUserOperation userOperation, SecureString password);

        void Enroll(IUserOperation userOperation, SecureString oldPassword, SecureString newPassword);
    }
}
