using System.Security;

namespace NorteNor.Interop.Pin.Abstractions
{
    /// <summary>
    /// The PIN credential as the PIN pages use it. PINs outside MinimumPinLength..MaximumPinLength
    /// are refused at enrollment.
    /// </summary>
    public interface IPinTokenProvider
    {
        int MinimumPinLength { get; }
        int MaximumPinLength { get; }
        void Authenticate(IUserOperation userOperation, SecureString pin);
        void Enroll(IUserOperation userOperation, SecureString pin);
        void Delete(IUserOperation userOperation);
    }
}
