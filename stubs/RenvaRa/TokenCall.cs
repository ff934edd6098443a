// Stand-in plumbing shared with the token-provider stand-ins (SyvaLor, DPTokensVirtualCardLib,
// DPTokensHardBTLib, LansaTo, TalleLia.CardEngine): a credential's data handed to its token in the
// DPFPApi stand-in, to enroll it for an operation's user or to authenticate the operation with it.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RenvaRa
{
    public static class TokenCall
    {
        private delegate int Call(ref Guid tokenId, uint operation, int size, byte[] data, out int outSize, out IntPtr outData);

        public static int Enroll(Guid tokenId, uint operation, byte[] data, bool check = true) => Invoke(DPFPTokenEnroll, tokenId, operation, data, check);

        public static int Authenticate(Guid tokenId, uint operation, byte[] data, bool check = true) => Invoke(DPFPTokenAuthenticate, tokenId, operation, data, check);

        /// <summary>A text goes to the token as a null-terminated UTF-16 string, cleared after the call.</summary>
        public static int Enroll(Guid tokenId, uint operation, string text, bool check = true) => Invoke(DPFPTokenEnroll, tokenId, operation, text, check);

        public static int Authenticate(Guid tokenId, uint operation, string text, bool check = true) => Invoke(DPFPTokenAuthenticate, tokenId, operation, text, check);

        private static int Invoke(Call call, Guid tokenId, uint operation, string text, bool check)
        {
            var data = Encoding.Unicode.GetBytes(text + "\0");
            try { return Invoke(call, tokenId, operation, data, check); }
            finally { Array.Clear(data, 0, data.Length); }
        }

        /// <summary>A failed call throws its HRESULT, unless check is false: then it is returned.</summary>
        private static int Invoke(Call call, Guid tokenId, uint operation, byte[] data, bool check)
        {
            int outSize;
            IntPtr outData;
            var hresult = call(ref tokenId, operation, data.Length, data, out outSize, out outData);
            if (check)
                Native.Check(hresult);
            return hresult;
        }

        [DllImport("DPFPApi.dll")] private static extern int DPFPTokenEnroll(ref Guid tokenId, uint operation, int size, byte[] data, out int outSize, out IntPtr outData);
        [DllImport("DPFPApi.dll")] private static extern int DPFPTokenAuthenticate(ref Guid tokenId, uint operation, int size, byte[] data, out int outSize, out IntPtr outData);
    }
}
