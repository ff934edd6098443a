// Stand-in plumbing shared with the token-provider stand-ins (SyvaLor, DPTokensVirtualCardLib,
// DPTokensHardBTLib, LansaTo): deleting one credential's token for an operation in the DPFPApi stand-in.
using System;

namespace RenvaRa
{
    public static class TokenDeletion
    {
        public static void Delete(IDPUserOperation userOperation, ulong credential)
        {
            if (userOperation == null)
                throw new ArgumentNullException(nameof(userOperation));
            var tokenId = Native.GetTokenId(credential);
            Native.Check(Native.DPFPTokenDelete(ref tokenId, userOperation.Operation));
        }
    }
}
