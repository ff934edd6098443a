using System;
using System.Runtime.InteropServices;

namespace NorteNor.Interop.Core
{
    /// <summary>
    /// P/Invoke into DPFPApi.dll (declared after 011's DPFPApi) and the few Windows helpers the
    /// core uses. The void calls throw the exception of a failed HRESULT.
    /// </summary>
    internal static class NativeMethods
    {
        private const string DPFPApi = "DPFPApi.dll";

        public const int S_OK = 0;

        /// <summary>
        /// Throws the exception of a failed HRESULT (a DllImport's PreserveSig = false is not
        /// honoured by every runtime, so the calls below return it and are checked here).
        /// </summary>
        private static void Check(int hresult)
        {
            if (hresult < 0)
                Marshal.ThrowExceptionForHR(hresult);
        }

        public static void InitializeCore()
        {
            Check(DPFPInit());
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPInit();

        public static void TerminateCore()
        {
            Check(DPFPTerm());
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPTerm();

        public static void BufferFree(IntPtr buffer)
        {
            Check(DPFPBufferFree(buffer));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPBufferFree(IntPtr buffer);

        public static void GetTokenCountCore(ref uint tokenCount, ref IntPtr tokenGuids)
        {
            Check(DPFPTokenEnum(ref tokenCount, ref tokenGuids));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPTokenEnum(ref uint tokenCount, ref IntPtr tokenGuids);

        public static void GetTokenInfoCore(ref Guid tokenGuid, uint level, ref IntPtr info)
        {
            Check(DPFPTokenGetInfo(ref tokenGuid, level, ref info));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPTokenGetInfo(ref Guid tokenGuid, uint level, ref IntPtr info);

        public static void GetUserInfoCore(string userName, UserNameType nameType, uint level, ref IntPtr info)
        {
            Check(DPFPGetUserInfo(userName, nameType, level, ref info));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPGetUserInfo([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType, uint level, ref IntPtr info);

        public static void CheckServiceAvailableCore(string userName, UserNameType nameType)
        {
            Check(DPFPCheckServiceAvailable(userName, nameType));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPCheckServiceAvailable([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType);

        public static void AuthenticatePasswordCore(ref Guid tokenId, uint operationHandle, int credentialDataSize, IntPtr credentialData, IntPtr outDataSize, IntPtr outData)
        {
            Check(DPFPTokenAuthenticate(ref tokenId, operationHandle, credentialDataSize, credentialData, outDataSize, outData));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPTokenAuthenticate(ref Guid tokenId, uint operationHandle, int credentialDataSize, IntPtr credentialData, IntPtr outDataSize, IntPtr outData);

        public static void CreateUserCore(string userName, UserNameType nameType, IntPtr password)
        {
            Check(DPFPCreateUser(userName, nameType, password));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPCreateUser([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType, IntPtr password);

        public static void DeleteTokenCore(ref Guid tokenId, uint operationHandle)
        {
            Check(DPFPTokenDelete(ref tokenId, operationHandle));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPTokenDelete(ref Guid tokenId, uint operationHandle);

        public static void DeleteUserCore(string domainName, string userName, UserNameType nameType)
        {
            Check(DPFPAuthDomainDeleteUser(domainName, userName, nameType));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPAuthDomainDeleteUser([MarshalAs(UnmanagedType.LPWStr)] string domainName, [MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType);

        [DllImport(DPFPApi, EntryPoint = "DPFPTranslateName")]
        public static extern int TranslateNameCore([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType from, UserNameType to, ref IntPtr translated);

        public static void GetAttributeCore(string userName, UserNameType nameType, string attributeName, out object value)
        {
            Check(DPFPGetUserAttribute(userName, nameType, attributeName, out value));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPGetUserAttribute([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType, [MarshalAs(UnmanagedType.LPWStr)] string attributeName, out object value);

        public static void SetAttributeCore(string userName, UserNameType nameType, string attributeName, DPUserAttributeAction action, uint operationHandle, ref object value)
        {
            Check(DPFPWriteUserAttribute(userName, nameType, attributeName, action, operationHandle, ref value));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPWriteUserAttribute([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType, [MarshalAs(UnmanagedType.LPWStr)] string attributeName, DPUserAttributeAction action, uint operationHandle, ref object value);

        public static void ReadSecret(uint operationHandle, string secretName, ref DataBlob secret)
        {
            Check(DPFPReadSecretContent(operationHandle, secretName, ref secret));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPReadSecretContent(uint operationHandle, [MarshalAs(UnmanagedType.LPWStr)] string secretName, ref DataBlob secret);

        public static void WriteSecret(uint operationHandle, string secretName, ref StringBlob secret)
        {
            Check(DPFPWriteSecretContent(operationHandle, secretName, ref secret));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPWriteSecretContent(uint operationHandle, [MarshalAs(UnmanagedType.LPWStr)] string secretName, ref StringBlob secret);

        [DllImport(DPFPApi, EntryPoint = "DPFPDoesSecretExist")]
        public static extern int DoesSecretExist([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType, [MarshalAs(UnmanagedType.LPWStr)] string secretName);

        public static void DeleteSecret(uint operationHandle, string secretName)
        {
            Check(DPFPDeleteSecret(operationHandle, secretName));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPDeleteSecret(uint operationHandle, [MarshalAs(UnmanagedType.LPWStr)] string secretName);

        public static void GetAuthDomains(ref int count, ref IntPtr names)
        {
            Check(DPFPAuthDomainEnum(ref count, ref names));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPAuthDomainEnum(ref int count, ref IntPtr names);

        [DllImport(DPFPApi, EntryPoint = "DPFPAuthDomainGetInfo")]
        public static extern int GetAuthDomainInfo([MarshalAs(UnmanagedType.LPWStr)] string domainName, uint level, ref IntPtr info);

        public static void SetAuthDomainInfo(string domainName, uint level, IntPtr info, ref IntPtr error)
        {
            Check(DPFPAuthDomainSetInfo(domainName, level, info, ref error));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPAuthDomainSetInfo([MarshalAs(UnmanagedType.LPWStr)] string domainName, uint level, IntPtr info, ref IntPtr error);

        public static void GetAuthDomainUsers(string domainName, ref int count, ref IntPtr names)
        {
            Check(DPFPAuthDomainEnumUsers(domainName, ref count, ref names));
        }

        [DllImport(DPFPApi)]
        private static extern int DPFPAuthDomainEnumUsers([MarshalAs(UnmanagedType.LPWStr)] string domainName, ref int count, ref IntPtr names);

        [DllImport(DPFPApi, EntryPoint = "DPFPGetPolicySettingsEx")]
        public static extern int GetPolicySettingsCore(uint count, ref DPServerInfoExInt value);

        [DllImport(DPFPApi, EntryPoint = "DPFPGetPolicySettingsEx")]
        public static extern int GetPolicySettingsCore(uint count, ref DPServerInfoExString value);

        [DllImport(DPFPApi, EntryPoint = "DPFPGetPolicySettingsEx")]
        public static extern int GetPolicySettingsCore(uint count, ref DPServerInfoExArray value);

        [DllImport(DPFPApi, EntryPoint = "DPFPSetPolicySettingsEx")]
        public static extern int SetPolicySettingsCore(uint count, ref DPServerInfoExInt value);

        [DllImport(DPFPApi, EntryPoint = "DPFPSetPolicySettingsEx")]
        public static extern int SetPolicySettingsCore(uint count, ref DPServerInfoExString value);

        [DllImport(DPFPApi, EntryPoint = "DPFPSetPolicySettingsEx")]
        public static extern int SetPolicySettingsCore(uint count, ref DPServerInfoExArray value);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
        public static extern void CopyMemory(IntPtr destination, IntPtr source, int length);

        [DllImport("kernel32.dll", EntryPoint = "ZeroMemory")]
        public static extern void ZeroMemory(IntPtr destination, uint length);

        public enum DPUserInfoLevel : uint
        {
            UserInfoLevel4 = 4,
            UserInfoLevel5 = 5
        }

        public enum DPUserAttributeAction
        {
            UserAttributeActionClear = 1,
            UserAttributeActionUpdate = 2
        }

        public enum DpTypes : uint
        {
            DpvarNone = 0,
            DpvarString = 2,
            DpvarLong = 4,
            DpvarLonglong = 10,
            DpvarArray = 11
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DPAuthenticationTokenInfo1
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string Name;
            public CredentialTypes CredentialType;
            public int Capability;
        }

        /// <summary>Followed in the buffer by LogonPoliciesCount 64-bit policy values.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct UserInfo4Prefix
        {
            public uint Flags;
            public uint LogonPoliciesCount;
        }

        /// <summary>Followed in the buffer by SessionPoliciesCount 64-bit policy values.</summary>
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        public struct UserInfo5Prefix
        {
            public uint SessionPoliciesCount;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DPPasswordAuthInfo
        {
            public int KeyboardLayout;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Password;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string OldPassword;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DPDomainInfo0
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool IsActive;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DataBlob
        {
            public int Data;
            public IntPtr DataPtr;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct StringBlob
        {
            public int Data;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string DataStr;
        }

        /// <summary>The DP_VARIANT views: type tag at 0, value from 8, 24 bytes in all.</summary>
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        public struct DPLongItem
        {
            public DpTypes Type;
            public long Value;
        }

        [StructLayout(LayoutKind.Sequential, Size = 24)]
        public struct DPStringItem
        {
            public DpTypes Type;
            public IntPtr ValuePtr;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DPArray
        {
            public uint Length;
            public IntPtr ArrayPtr;
        }

        [StructLayout(LayoutKind.Sequential, Size = 24)]
        public struct DPArrayItem
        {
            public DpTypes Type;
            public DPArray Array;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DPServerInfoExInt
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string ItemId;
            public int HResult;
            public DPLongItem Value;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DPServerInfoExString
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string ItemId;
            public int HResult;
            public DPStringItem Value;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DPServerInfoExArray
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string ItemId;
            public int HResult;
            public DPArrayItem Value;
        }
    }
}
