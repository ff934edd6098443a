// Stand-in for the DPTokensVirtualCardLib COM type library: the virtual smart-card provider.
// There is no COM here, so it is a .NET class; the card's PIN is the credential data of the
// virtual smart-card token of the DPFPApi stand-in.
using System;
using System.Runtime.InteropServices;

namespace DPTokensVirtualCardLib
{
    public interface IVirtualCardProvider
    {
        void Authenticate(RenvaRa.IDPUserOperation userOperation, string pin);
        void Enroll(RenvaRa.IDPUserOperation userOperation, string pin);
        void Delete(RenvaRa.IDPUserOperation userOperation);
    }

    [Guid("199BBEC9-A2C8-42F9-8468-A506B850C2D9")]
    public class VirtualCardProvider : IVirtualCardProvider
    {
        private const ulong VirtualCard = 0x200;
        private static Guid virtualCardToken = new Guid("5D4862E6-E8EB-4B18-B22A-DB1F5ED82C71");

        /// <summary>The PIN goes to the token as a null-terminated UTF-16 string.</summary>
        public void Authenticate(RenvaRa.IDPUserOperation userOperation, string pin)
        {
            RenvaRa.TokenCall.Authenticate(virtualCardToken, Operation(userOperation), pin ?? string.Empty);
        }

        public void Enroll(RenvaRa.IDPUserOperation userOperation, string pin)
        {
            RenvaRa.TokenCall.Enroll(virtualCardToken, Operation(userOperation), pin ?? string.Empty);
        }

        /// <summary>Deletes the operation user's virtual smart card.</summary>
        public void Delete(RenvaRa.IDPUserOperation userOperation)
        {
            RenvaRa.TokenDeletion.Delete(userOperation, VirtualCard);
        }

        private static uint Operation(RenvaRa.IDPUserOperation userOperation)
        {
            if (userOperation == null)
                throw new ArgumentNullException(nameof(userOperation));
            return userOperation.Operation;
        }
    }
}
