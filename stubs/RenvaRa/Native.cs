// Stand-in plumbing: the calls that the RenvaRa stand-in makes into the DPFPApi stand-in, and
// kernel32's module loader through which AuthEngine reaches the engine library.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RenvaRa
{
    internal static class Native
    {
        private const string Dll = "DPFPApi.dll";
        public const uint LogonLevel = 4, SessionLevel = 5, VpnLevel = 6;

        [DllImport(Dll)] public static extern int DPFPCreateAuthentication([MarshalAs(UnmanagedType.LPWStr)] string userName, uint nameType, out uint operation);
        [DllImport(Dll)] public static extern int DPFPDestroyAuthentication(uint operation);
        [DllImport(Dll)] public static extern int DPFPGetAuthenticationInfo(uint operation, int level, out IntPtr info);
        [DllImport(Dll)] public static extern int DPFPTokenDelete(ref Guid tokenId, uint operation);
        [DllImport(Dll)] public static extern int DPFPTokenIsEnrolled(ref Guid tokenId, [MarshalAs(UnmanagedType.LPWStr)] string userName, uint nameType);
        [DllImport(Dll)] public static extern int DPFPTokenEnum(ref uint count, ref IntPtr guids);
        [DllImport(Dll)] public static extern int DPFPTokenGetInfo(ref Guid tokenId, uint level, ref IntPtr info);
        [DllImport(Dll)] public static extern int DPFPGetUserInfo([MarshalAs(UnmanagedType.LPWStr)] string userName, uint nameType, uint level, ref IntPtr info);
        [DllImport(Dll)] public static extern int DPFPTranslateName([MarshalAs(UnmanagedType.LPWStr)] string userName, uint from, uint to, ref IntPtr translated);
        [DllImport(Dll)] public static extern void DPFPBufferFree(IntPtr buffer);
        [DllImport(Dll)] public static extern int DPFPAgentAdvise(VerifiedCallback callback);
        [DllImport(Dll)] public static extern int DPFPAgentVerify(uint operation, ulong credential);

        /// <summary>The service tells the agent that a credential of the operation was verified.</summary>
        public delegate void VerifiedCallback(uint operation);

        public static void Check(int hresult)
        {
            if (hresult < 0)
                Marshal.ThrowExceptionForHR(hresult);
        }

        /// <summary>DP_AUTHENTICATION_INFO_1: user name at 0, verified credentials at 16.</summary>
        private static T ReadInfo<T>(uint operation, Func<IntPtr, T> read)
        {
            IntPtr info;
            Check(DPFPGetAuthenticationInfo(operation, 1, out info));
            try { return read(info); }
            finally { DPFPBufferFree(info); }
        }

        public static string GetOperationUser(uint operation) => ReadInfo(operation, p => Marshal.PtrToStringUni(Marshal.ReadIntPtr(p)));

        public static ulong GetOperationVerified(uint operation) => ReadInfo(operation, p => (ulong)Marshal.ReadInt64(p, 16));

        public static string Translate(string userName, uint from, uint to)
        {
            var result = IntPtr.Zero;
            Check(DPFPTranslateName(userName, from, to, ref result));
            try { return Marshal.PtrToStringUni(result); }
            finally { DPFPBufferFree(result); }
        }

        /// <summary>The installed tokens with the credential type each stands for.</summary>
        private static List<KeyValuePair<Guid, ulong>> Tokens()
        {
            uint count = 0;
            var guids = IntPtr.Zero;
            var result = new List<KeyValuePair<Guid, ulong>>();
            Check(DPFPTokenEnum(ref count, ref guids));
            try
            {
                for (int i = 0; i < count; i++)
                {
                    var id = (Guid)Marshal.PtrToStructure(guids + 16 * i, typeof(Guid));
                    var info = IntPtr.Zero;
                    Check(DPFPTokenGetInfo(ref id, 1, ref info));
                    result.Add(new KeyValuePair<Guid, ulong>(id, (ulong)Marshal.ReadInt64(info, 256)));
                    DPFPBufferFree(info);
                }
            }
            finally { DPFPBufferFree(guids); }
            return result;
        }

        public static Guid GetTokenId(ulong credential)
        {
            foreach (var token in Tokens())
                if (token.Value == credential)
                    return token.Key;
            throw new COMException("Credential is not installed.", unchecked((int)0x80070490));
        }

        /// <summary>The user's enrolled credentials: each installed token that reports enrolled.</summary>
        public static ulong GetEnrolled(string userName)
        {
            ulong result = 0;
            foreach (var token in Tokens())
            {
                var id = token.Key;
                if (DPFPTokenIsEnrolled(ref id, userName, 3) == 0)
                    result |= token.Value;
            }
            return result;
        }

        /// <summary>Levels 4, 5 and 6 give the logon, session and VPN policy after an 8-byte prefix.</summary>
        public static ulong[] GetUserPolicy(string userName, uint level)
        {
            var info = IntPtr.Zero;
            Check(DPFPGetUserInfo(userName, 3, level, ref info));
            try
            {
                var count = Marshal.ReadInt32(info, level == LogonLevel ? 4 : 0);
                var result = new List<ulong>();
                for (int i = 0; i < count; i++)
                    result.Add((ulong)Marshal.ReadInt64(info, 8 + 8 * i));
                return result.ToArray();
            }
            finally { DPFPBufferFree(info); }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)] public static extern IntPtr LoadLibrary(string fileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)] public static extern IntPtr GetProcAddress(IntPtr module, string name);
    }
}
