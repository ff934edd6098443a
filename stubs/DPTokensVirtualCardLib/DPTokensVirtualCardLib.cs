// Stand-in for the DPTokensVirtualCardLib COM type library: the virtual smart-card provider.
// There is no COM here, so it is a .NET class over the DPFPApi stand-in.
namespace DPTokensVirtualCardLib
{
    public class VirtualCardProvider
    {
        private const ulong VirtualCard = 0x200;

        /// <summary>Deletes the operation user's virtual smart card.</summary>
        public void Delete(RenvaRa.IDPUserOperation userOperation)
        {
            RenvaRa.TokenDeletion.Delete(userOperation, VirtualCard);
        }
    }
}
