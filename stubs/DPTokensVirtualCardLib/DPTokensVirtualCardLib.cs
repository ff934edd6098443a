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

        public void Authenticate(RenvaRa.IDPUserOperation userOperation, string pin)
        {
            Call(userOperation, pin, DPFPTokenAuthenticate);
        }

        public void Enroll(RenvaRa.IDPUserOperation userOperation, string pin)
        {
            Call(userOperation, pin, DPFPTokenEnroll);
        }

        /// <summary>Deletes the operation user's virtual smart card.</summary>
        public void Delete(RenvaRa.IDPUserOperation userOperation)
        {
            RenvaRa.TokenDeletion.Delete(userOperation, VirtualCard);
        }

        private delegate int TokenCall(ref Guid tokenId, uint operation, int size, IntPtr data, out int outSize, out IntPtr outData);

        /// <summary>The PIN goes to the token as a null-terminated UTF-16 string.</summary>
        private static void Call(RenvaRa.IDPUserOperation userOperation, string pin, TokenCall call)
        {
            if (userOperation == null)
                throw new ArgumentNullException(nameof(userOperation));
            var data = Marshal.StringToHGlobalUni(pin ?? string.Empty);
            try
            {
                int outSize;
                IntPtr outData;
                var hresult = call(ref virtualCardToken, userOperation.Operation, ((pin ?? string.Empty).Length + 1) * 2, data, out outSize, out outData);
                if (hresult < 0)
                    Marshal.ThrowExceptionForHR(hresult);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(data);
            }
        }

        [DllImport("DPFPApi.dll")] private static extern int DPFPTokenAuthenticate(ref Guid tokenId, uint operation, int size, IntPtr data, out int outSize, out IntPtr outData);
        [DllImport("DPFPApi.dll")] private static extern int DPFPTokenEnroll(ref Guid tokenId, uint operation, int size, IntPtr data, out int outSize, out IntPtr outData);
    }
}
