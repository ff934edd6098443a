using System;
using System.Runtime.InteropServices;

namespace NorteNor.Interop.Core
{
    /// <summary>
    /// P/Invoke into DPFPApi.dll (declared after 011's DPFPApi) and the few Windows helpers the
    /// core uses. Calls declared with PreserveSig = false throw the exception of a failed HRESULT.
    /// </summary>
    internal static class NativeMethods
    {
        private const string DPFPApi = "DPFPApi.dll";

        public const int S_OK = 0;

        [DllImport(DPFPApi, EntryPoint = "DPFPInit", PreserveSig = false)]
        public static extern void InitializeCore();

        [DllImport(DPFPApi, EntryPoint = "DPFPTerm", PreserveSig = false)]
        public static extern void TerminateCore();

        [DllImport(DPFPApi, EntryPoint = "DPFPBufferFree", PreserveSig = false)]
        public static extern void BufferFree(IntPtr buffer);

        [DllImport(DPFPApi, EntryPoint = "DPFPTokenEnum", PreserveSig = false)]
        public static extern void GetTokenCountCore(ref uint tokenCount, ref IntPtr tokenGuids);

        [DllImport(DPFPApi, EntryPoint = "DPFPTokenGetInfo", PreserveSig = false)]
        public static extern void GetTokenInfoCore(ref Guid tokenGuid, uint level, ref IntPtr info);

        [DllImport(DPFPApi, EntryPoint = "DPFPGetUserInfo", PreserveSig = false)]
        public static extern void GetUserInfoCore([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType, uint level, ref IntPtr info);

        [DllImport(DPFPApi, EntryPoint = "DPFPCheckServiceAvailable", PreserveSig = false)]
        public static extern void CheckServiceAvailableCore([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType);

        [DllImport(DPFPApi, EntryPoint = "DPFPTokenAuthenticate", PreserveSig = false)]
        public static extern void AuthenticatePasswordCore(ref Guid tokenId, uint operationHandle, int credentialDataSize, IntPtr credentialData, IntPtr outDataSize, IntPtr outData);

        [DllImport(DPFPApi, EntryPoint = "DPFPCreateUser", PreserveSig = false)]
        public static extern void CreateUserCore([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType, IntPtr password);

        [DllImport(DPFPApi, EntryPoint = "DPFPTokenDelete", PreserveSig = false)]
        public static extern void DeleteTokenCore(ref Guid tokenId, uint operationHandle);

        [DllImport(DPFPApi, EntryPoint = "DPFPAuthDomainDeleteUser", PreserveSig = false)]
        public static extern void DeleteUserCore([MarshalAs(UnmanagedType.LPWStr)] string domainName, [MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType);

        [DllImport(DPFPApi, EntryPoint = "DPFPTranslateName")]
        public static extern int TranslateNameCore([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType from, UserNameType to, ref IntPtr translated);

        [DllImport(DPFPApi, EntryPoint = "DPFPGetUserAttribute", PreserveSig = false)]
        public static extern void GetAttributeCore([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType, [MarshalAs(UnmanagedType.LPWStr)] string attributeName, out object value);

        [DllImport(DPFPApi, EntryPoint = "DPFPWriteUserAttribute", PreserveSig = false)]
        public static extern void SetAttributeCore([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType, [MarshalAs(UnmanagedType.LPWStr)] string attributeName, DPUserAttributeAction action, uint operationHandle, ref object value);

        [DllImport(DPFPApi, EntryPoint = "DPFPReadSecretContent", PreserveSig = false)]
        public static extern void ReadSecret(uint operationHandle, [MarshalAs(UnmanagedType.LPWStr)] string secretName, ref DataBlob secret);

        [DllImport(DPFPApi, EntryPoint = "DPFPWriteSecretContent", PreserveSig = false)]
        public static extern void WriteSecret(uint operationHandle, [MarshalAs(UnmanagedType.LPWStr)] string secretName, ref StringBlob secret);

        [DllImport(DPFPApi, EntryPoint = "DPFPDoesSecretExist")]
        public static extern int DoesSecretExist([MarshalAs(UnmanagedType.LPWStr)] string userName, UserNameType nameType, [MarshalAs(UnmanagedType.LPWStr)] string secretName);

        [DllImport(DPFPApi, EntryPoint = "DPFPDeleteSecret", PreserveSig = false)]
        public static extern void DeleteSecret(uint operationHandle, [MarshalAs(UnmanagedType.LPWStr)] string secretName);

        [DllImport(DPFPApi, EntryPoint = "DPFPAuthDomainEnum", PreserveSig = false)]
        public static extern void GetAuthDomains(ref int count, ref IntPtr names);

        [DllImport(DPFPApi, EntryPoint = "DPFPAuthDomainGetInfo")]
        public static extern int GetAuthDomainInfo([MarshalAs(UnmanagedType.LPWStr)] string domainName, uint level, ref IntPtr info);

        [DllImport(DPFPApi, EntryPoint = "DPFPAuthDomainSetInfo", PreserveSig = false)]
        public static extern void SetAuthDomainInfo([MarshalAs(UnmanagedType.LPWStr)] string domainName, uint level, IntPtr info, ref IntPtr error);

        [DllImport(DPFPApi, EntryPoint = "DPFPAuthDomainEnumUsers", PreserveSig = false)]
        public static extern void GetAuthDomainUsers([MarshalAs(UnmanagedType.LPWStr)] string domainName, ref int count, ref IntPtr names);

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
