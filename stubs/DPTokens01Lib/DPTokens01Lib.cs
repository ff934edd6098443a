// Stand-in for the DPTokens01Lib COM type library: the password provider. There is no COM here,
// so it is a .NET class; passwords are checked and kept by the DPFPApi stand-in.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace DPTokens01Lib
{
    public interface IPasswordProvider
    {
    }

    public class PasswordProvider : IPasswordProvider2
    {
        private static Guid passwordToken = new Guid("416E8E7A-CC3A-4F3B-8D0B-7023BB2E3DE5");

        public void Authenticate(uint uiThreadId, string password, RenvaRa.IDPUserOperation userOperation)
        {
            Call(userOperation, password, null, DPFPTokenAuthenticate);
        }

        public void Enroll(uint uiThreadId, string oldpassword, string password, RenvaRa.IDPUserOperation userOperation)
        {
            Call(userOperation, password, oldpassword, DPFPTokenEnroll);
        }

        public void ResetPassword(uint uiThreadId, string password, RenvaRa.IDPUserOperation userOperation)
        {
            Call(userOperation, password, string.Empty, DPFPTokenEnroll);
        }

        /// <summary>An empty new password makes the service choose a random one.</summary>
        public void RerandomizePassword(RenvaRa.IDPUserOperation userOperation)
        {
            Call(userOperation, string.Empty, string.Empty, DPFPTokenEnroll);
        }

        /// <summary>Bit 0 of the user's flags marks a restricted account.</summary>
        public bool IsAccountRestriction(uint uiThreadId, RenvaRa.IDPUserOperation userOperation)
        {
            return (UserFlags(userOperation) & 1) != 0;
        }

        public bool IsRandomizedPassword(RenvaRa.IDPUserOperation userOperation)
        {
            return (UserFlags(userOperation) & 3) == 2;
        }

        /// <summary>Twelve characters with upper and lower case letters and digits.</summary>
        public string CreateRandomPassword()
        {
            const string letters = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var bytes = new byte[12];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            var result = new StringBuilder("aA2");
            for (int i = 3; i < bytes.Length; i++)
                result.Append(letters[bytes[i] % letters.Length]);
            return result.ToString();
        }

        private delegate int TokenCall(ref Guid tokenId, uint operation, int size, IntPtr data, out int outSize, out IntPtr outData);

        /// <summary>DP_PASSWORD_AUTH_INFO: keyboard layout, then Password and OldPassword of 256 characters each.</summary>
        private static void Call(RenvaRa.IDPUserOperation userOperation, string password, string oldPassword, TokenCall call)
        {
            if (userOperation == null)
                throw new ArgumentNullException(nameof(userOperation));
            const int size = 4 + 2 * 512 * 2;
            var info = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(new byte[size], 0, info, size);
                Write(info + 4, password);
                Write(info + 516, oldPassword);
                int outSize;
                IntPtr outData;
                var hresult = call(ref passwordToken, userOperation.Operation, size, info, out outSize, out outData);
                if (hresult < 0)
                    Marshal.ThrowExceptionForHR(hresult);
            }
            finally
            {
                Marshal.Copy(new byte[size], 0, info, size);
                Marshal.FreeHGlobal(info);
            }
        }

        private static void Write(IntPtr target, string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var chars = text.Substring(0, Math.Min(text.Length, 255)).ToCharArray();
            Marshal.Copy(chars, 0, target, chars.Length);
        }

        private static uint UserFlags(RenvaRa.IDPUserOperation userOperation)
        {
            var info = IntPtr.Zero;
            var hresult = DPFPGetUserInfo(userOperation.UserName.UserName, 3, 4, ref info);
            if (hresult < 0)
                Marshal.ThrowExceptionForHR(hresult);
            try { return (uint)Marshal.ReadInt32(info); }
            finally { DPFPBufferFree(info); }
        }

        [DllImport("DPFPApi.dll")] private static extern int DPFPTokenAuthenticate(ref Guid tokenId, uint operation, int size, IntPtr data, out int outSize, out IntPtr outData);
        [DllImport("DPFPApi.dll")] private static extern int DPFPTokenEnroll(ref Guid tokenId, uint operation, int size, IntPtr data, out int outSize, out IntPtr outData);
        [DllImport("DPFPApi.dll")] private static extern int DPFPGetUserInfo([MarshalAs(UnmanagedType.LPWStr)] string userName, uint nameType, uint level, ref IntPtr info);
        [DllImport("DPFPApi.dll")] private static extern void DPFPBufferFree(IntPtr buffer);
    }
}
