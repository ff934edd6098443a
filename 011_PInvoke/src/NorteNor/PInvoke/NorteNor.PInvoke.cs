/*
 * Declares the managed side of the native library DPFPApi.dll. It holds fixed Guid identifiers for
 * token kinds, P/Invoke entry points for authentication, tokens, users, secrets, domains and
 * readers, and the structs, enums and callback delegate those calls exchange. Most imports return
 * a raw int status and hand native memory back as an IntPtr, which the caller has to read, for
 * example with Marshal.PtrToStructure, or copy out as bytes through DATA_BLOB. Operations are
 * linked by uint handles: a create call fills an out handle, later calls take it as hOperation or
 * operationHandle, and a matching destroy call takes it last.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace NorteNor.PInvoke
{
    /// <summary>
    /// The class holds no mutable state of its own; anything kept between calls lives behind the
    /// native handles the caller passes along.
    /// </summary>
    public static class DPFPApi
    {
        /// <summary>
        /// Identifiers for authentication token kinds, of the same type as the ref Guid tokenId
        /// arguments of the DPFPToken imports. C# does not allow a static readonly field to be
        /// passed by ref outside a static constructor, so copy one into a local Guid first.
        /// </summary>
        public static readonly Guid DP_AUTH_PASSWORD_ID = new Guid(0x416E8E7A, 0xCC3A, 0x4F3B, 0x8D, 0x0B, 0x70, 0x23, 0xBB, 0x2E, 0x3D, 0xE5);
        public static readonly Guid DP_AUTH_FINGERPRINT_ID = new Guid(0x13646B11, 0x6C11, 0x42AD, 0x99, 0x0F, 0x57, 0x37, 0xE3, 0x8F, 0x41, 0xD8);
        public static readonly Guid DP_AUTH_SMARTCARD_ID = new Guid(0xCB566B91, 0x9D0E, 0x44A1, 0x93, 0x23, 0xEC, 0xBE, 0x3F, 0xF5, 0x5C, 0x9D);
        public static readonly Guid DP_AUTH_SPAREKEY_ID = new Guid(0x1EA3F6F4, 0x2C39, 0x45B3, 0x97, 0x1F, 0xE7, 0xC2, 0x82, 0xD0, 0xF1, 0x3E);
        public static readonly Guid DP_AUTH_RECOVERY_PWD_ID = new Guid(0xDE4BABD1, 0x6466, 0x4022, 0xB9, 0xC4, 0x02, 0xF5, 0xD5, 0x0A, 0xF1, 0xDA);

        public static readonly Guid DP_AUTH_PIN_ID = new Guid(0xEF9CDC90, 0x7A56, 0x480D, 0xAA, 0xED, 0x7B, 0x5A, 0x2D, 0xFB, 0x9A, 0xD1);

        public static readonly Guid DP_AUTH_CONTACTLESS_ID = new Guid(0x611D9C74, 0x592C, 0x4C9D, 0xAE, 0x8F, 0xDB, 0xC0, 0x10, 0x83, 0xBf, 0xB3);

        public static readonly Guid DP_AUTH_PROXIMITY_ID = new Guid(0x88C9B624, 0xBA20, 0x44CD, 0x9E, 0x00, 0x53, 0x66, 0x0D, 0x68, 0x65, 0xAb);

        public static readonly Guid DP_AUTH_BLUETOOTH_ID = new Guid(0xB4EF3639, 0xE115, 0x42C2, 0x93, 0xFE, 0x31, 0xA5, 0x92, 0xD3, 0x2C, 0x89);
        public static readonly Guid DP_AUTH_PALM_ID = new Guid(0xADAE9391, 0xE913, 0x4D5D, 0x83, 0xBA, 0xCC, 0x32, 0x91, 0x1F, 0xB6, 0x36);
        public static readonly Guid DP_AUTH_TOTP_ID = new Guid(0xF717AC71, 0x246E, 0x4E63, 0x82, 0x95, 0xAD, 0xB0, 0xCF, 0x7A, 0xB8, 0x0A);
        public static readonly Guid DP_AUTH_VIRTUAL_SMARTCARD_ID  = new Guid(0x5D4862E6, 0xE8EB, 0x4B18, 0xB2, 0x2A, 0xDB, 0x1F, 0x5E, 0xD8, 0x2C, 0x71);

        public static readonly Guid DP_AUTH_FACE_ID = new Guid(0xBB586688, 0xC793, 0x40A1, 0x83, 0x94, 0xD1, 0x46, 0xD7, 0xBD, 0x1B, 0x47);

        public static readonly Guid DP_AUTH_U2F_ID = new Guid(0xB55778ED, 0xC62A, 0x48FE, 0x90, 0x8F, 0x77, 0x77, 0x8D, 0x04, 0x33, 0x2D);

        #region Methods
        #region DPFPApi.h
        /// <summary>
        /// PreserveSig = false makes the runtime treat the native return value as an HRESULT. A
        /// failure code is thrown as an exception and success returns nothing, which is why the
        /// signature is void. The imports without this setting keep the raw int instead.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        public static extern void DPFPInit();

        /// <summary>
        /// Declared like DPFPInit, so a failing result surfaces as an exception rather than as a
        /// return value.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        public static extern void DPFPTerm();

        /// <summary>
        /// Takes a native pointer to release, matching the out IntPtr buffers the other imports
        /// fill. An IntPtr is passed by value, so the caller's variable still holds the old address
        /// after the call.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        public static extern void DPFPBufferFree(IntPtr p);

        /// <summary>
        /// The user name is marshaled as a UTF-16 pointer for the duration of the call only. Other
        /// imports take a uint of the same type as operationHandle or hOperation, and
        /// DPFPDestroyAuthentication takes this handle by the same name.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPCreateAuthentication(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string userName,
            DP_USER_NAME_TYPE userNameType,
            out uint operationHandle);

        /// <summary>
        /// Ends the handle filled by DPFPCreateAuthentication; the managed side keeps no record of
        /// it, so clearing the caller's copy is up to the caller.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPDestroyAuthentication(uint operationHandle);

        /// <summary>
        /// level selects which layout the native side writes, and the result arrives as an untyped
        /// pointer. DP_AUTHENTICATION_INFO_1 is the struct in this class whose name carries level
        /// 1.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPGetAuthenticationInfo(
            uint operationHandle,
            int level,
            out IntPtr authenticationInfo);

        /// <summary>
        /// count travels as a separate number, while value is marshaled by ref as one
        /// DP_SERVER_INFO_EX. Its item-name string and DP_VARIANT are therefore copied in before
        /// the call and back out after it.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPGetPolicySettingsEx(
            uint count,
            ref DP_SERVER_INFO_EX value);

        /// <summary>
        /// Same shape as the getter. Before the call, set szItemID and Value.VarType, together with
        /// the overlapping field of DP_VARIANT that the tag names.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPSetPolicySettingsEx(
            uint count,
            ref DP_SERVER_INFO_EX value);

        /// <summary>
        /// Both arguments are ref, so the caller supplies starting values, for example 0 and
        /// IntPtr.Zero, and reads the count and pointer back. If the block holds tokenCount Guid
        /// values, the i-th starts at byte i * 16.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTokenEnum(
            ref uint tokenCount,
            ref IntPtr tokenGuid);

        /// <summary>
        /// level picks the layout written at ppInfo; DP_AUTHENTICATION_TOKEN_INFO_1 is the struct
        /// named for level 1. ppInfo is ref, so it needs a starting value.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTokenGetInfo(
            ref Guid tokenGuid,
            uint level,
            ref IntPtr ppInfo);

        /// <summary>
        /// Input bytes go in as a length and a raw pointer, for instance the cbData and pbData of a
        /// DATA_BLOB built from a byte array. Output comes back the same way in dataSize and
        /// ppbOutData and can be copied out with Marshal.Copy.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTokenAuthenticate(
            ref Guid tokenId,
            uint operationHandle,
            int cbCredentialData,
            IntPtr pbCredentialData,
            out int dataSize,
            out IntPtr ppbOutData);

        /// <summary>
        /// Asynchronous counterpart of DPFPTokenAuthenticate. Instead of output data it carries a
        /// window handle and a message number, and it fills asyncHandle, the type that
        /// DPFPAsyncDestroyCall takes.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTokenAuthenticateAsync(
            ref Guid tokenId,
            IntPtr hWnd,
            int uMsg,
            uint hOperation,
            int cbCredentialData,
            IntPtr pbCredentialData,
            out uint asyncHandle);

        /// <summary>
        /// Same argument order as DPFPTokenAuthenticate, with enrollment input in place of
        /// credential input and output returned the same way.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTokenEnroll(
            ref Guid tokenId,
            uint hOperation,
            int cbEnrollmentData,
            IntPtr pbEnrollmentData,
            out int dataSize,
            out IntPtr ppbOutData);

        /// <summary>
        /// Async form of DPFPTokenEnroll; it returns an asyncHandle rather than output bytes.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTokenEnrollAsync(
            ref Guid tokenId,
            IntPtr hWnd,
            int uMsg,
            uint hOperation,
            int cbEnrollmentData,
            IntPtr pbEnrollmentData,
            out uint asyncHandle);

        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTokenDelete(
            ref Guid tokenId,
            uint operationHandle);

        /// <summary>
        /// Looks a user up by name and needs no operation handle; the answer is only the int
        /// result.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTokenIsEnrolled(
            ref Guid tokenId,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string userName,
            DP_USER_NAME_TYPE userNameType);

        /// <summary>
        /// Unlike the other async imports, asyncHandle is ref rather than out. C# requires it to be
        /// assigned before the call, for example to 0, and the native value is read back
        /// afterwards.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTokenIsEnrolledAsync(
            ref Guid tokenId,
            IntPtr hWnd,
            int uMsg,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string userName,
            DP_USER_NAME_TYPE userNameType,
            ref uint asyncHandle);

        /// <summary>
        /// actionId is a plain int; ACTION_BLUETOOTH_TOKEN values can be cast to it, for example
        /// (int)ACTION_BLUETOOTH_TOKEN.GET_RADIO_STATUS is 0x0205 = 517. Input and output bytes
        /// move as in DPFPTokenAuthenticate.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTokenPassthrough(
            ref Guid tokenId,
            int actionId,
            int dataInSize,
            IntPtr dataIn,
            out int dataOutSize,
            out IntPtr dataOut);

        /// <summary>
        /// Async form of DPFPTokenPassthrough; dataSize and data carry input only, and the result
        /// comes back as an asyncHandle.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTokenPassthroughAsync(
            ref Guid tokenId,
            IntPtr hWnd,
            int uMsg,
            int actionId,
            int dataSize,
            IntPtr data,
            out uint asyncHandle);
            
        /// <summary>
        /// Takes a uint of the kind the *Async imports fill as asyncHandle.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPAsyncDestroyCall(uint asyncHandle);
        #endregion DPFPApi.h

        #region DPFPUserApi.h
        /// <summary>
        /// userInfoStructurePtr is ref, so pass IntPtr.Zero in. level chooses the layout written
        /// there; DP_USER_INFO_4 and DP_USER_INFO_5 are the structs whose names carry a level.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPGetUserInfo(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szUserName,
            DP_USER_NAME_TYPE nameType,
            uint level,
            ref IntPtr userInfoStructurePtr);

        /// <summary>
        /// The password goes in as a raw IntPtr instead of a marshaled string. The caller
        /// allocates, fills and clears that native buffer, and this declaration does not fix its
        /// text encoding.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPCreateUser(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string userName,
            DP_USER_NAME_TYPE nameType,
            IntPtr szPassword);
            
        /// <summary>
        /// Takes a name with a from and a to DP_USER_NAME_TYPE, for example
        /// DP_USER_NAME_SAM_COMPATIBLE (3) and DP_USER_NAME_SID (8). The result comes back in
        /// converted as a native pointer, not as a managed string.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPTranslateName(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string userName,
            DP_USER_NAME_TYPE from,
            DP_USER_NAME_TYPE to,
            ref IntPtr converted);

        /// <summary>
        /// The DATA_BLOB is passed by ref so the native side can set cbData and pbData. Afterwards
        /// ToArray copies the bytes into managed memory, giving null when cbData is negative.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPReadSecretContent(
            uint hOperation,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szSecretName,
            ref DATA_BLOB pSecret);

        /// <summary>
        /// A blob built with the DATA_BLOB(byte[]) constructor holds a Marshal.AllocHGlobal block.
        /// That block remains the caller's to release with Marshal.FreeHGlobal after the call.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPWriteSecretContent(
            uint hOperation,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szSecretName,
            ref DATA_BLOB pSecret);

        /// <summary>
        /// Needs only the handle and the secret name; no blob is passed.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPDeleteSecret(
            uint hOperation,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szSecretName);

        /// <summary>
        /// nameType is typed int here, unlike the DP_USER_NAME_TYPE used elsewhere, so callers
        /// cast; (int)DP_USER_NAME_TYPE.DP_USER_NAME_USER_PRINCIPAL is 6. The marshaled 32-bit
        /// value is the same either way.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPDoesSecretExist(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szUserName,
            int nameType,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szSecretName);

        /// <summary>
        /// value is a plain object, which the interop marshaler converts from a COM VARIANT by
        /// default, not from the DP_VARIANT struct in this class. The managed type that comes out
        /// follows the VARIANT's own type tag.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPGetUserAttribute(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szUserName,
            DP_USER_NAME_TYPE nameType,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string attrType,
            out object value);
            
        /// <summary>
        /// value uses the same default object-to-VARIANT marshaling, passed by ref. action picks
        /// clear, update, append or delete (1 to 4), and operationHandle is a uint like the one
        /// DPFPCreateAuthentication fills.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPWriteUserAttribute(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szUserName,
            DP_USER_NAME_TYPE nameType,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string attrType,
            DP_USER_ATTRIBUTE_ACTION_ENUM action,
            uint operationHandle,
            ref object value);
            
        /// <summary>
        /// Both outputs are out, so no starting values are needed; the names come back as one
        /// native pointer plus a count for the caller to walk.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPAuthDomainEnum(
            out int pdwCount,
            out IntPtr ppNames);

        /// <summary>
        /// level and ppInfo work as in the other info calls; DP_DOMAIN_INFO_0 is the struct named
        /// for level 0.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPAuthDomainGetInfo(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szDomainName,
            uint level,
            out IntPtr ppInfo);

        /// <summary>
        /// Input goes in by ref as a DP_DOMAIN_INFO_0 holding a single 4-byte BOOL. pszError comes
        /// back as a raw pointer rather than a string.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPAuthDomainSetInfo(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szDomainName,
            uint level,
            ref DP_DOMAIN_INFO_0 pInfo,
            out IntPtr pszError);

        /// <summary>
        /// Count and pointer are both ref, so they need starting values; they return a native
        /// pointer and a count in the same way as DPFPAuthDomainEnum.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPAuthDomainEnumUsers(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szDomainName,
            ref int pdwCount,
            ref IntPtr ppNames);

        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPAuthDomainDeleteUser(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szDomainName,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szUserName,
            DP_USER_NAME_TYPE nameType);

        /// <summary>
        /// flags is a DPFP_FLAG bit set, for example SELF_READ | SELF_WRITE = 16 + 32 = 48. The
        /// blob carries the bytes to store and stays owned by the caller.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPWritePersistentData(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string userName,
            DP_USER_NAME_TYPE nameType,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string dataName,
            ref DATA_BLOB data,
            DPFP_FLAG flags);

        /// <summary>
        /// Same naming arguments as the write, without flags; the ref blob comes back filled and is
        /// read with ToArray.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPReadPersistentData(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string userName,
            DP_USER_NAME_TYPE nameType,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string dataName,
            ref DATA_BLOB data);
        #endregion DPFPUserApi.h
        #region DPFPReaderApi.h
        /// <summary>
        /// Fills a count and one native pointer. If the block holds puDevCount Guids, the i-th
        /// begins at byte i * 16, and each is the type DPFPGetDeviceInfo takes as DevUID.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPEnumerateDevices(
            out int puDevCount,
            out IntPtr ppDevUID);

        /// <summary>
        /// pDevInfo is ref, so the whole 824-byte DP_DEVICE_INFO is copied in before the call and
        /// back out after it.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPGetDeviceInfo(
            ref Guid DevUID,
            ref DP_DEVICE_INFO pDevInfo);

        /// <summary>
        /// Level picks the layout written at ppInfo; DP_DEVICE_INFO_EX_0, _1, _2 and _5 are the
        /// structs whose names carry a level.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPGetDeviceInfoEx(
            ref Guid DevUID,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szUserName,
            DP_USER_NAME_TYPE NameType,
            int Level,
            out IntPtr ppInfo);

        /// <summary>
        /// parameterId is an untyped number, and the value travels as a DATA_BLOB passed by ref.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPSetDeviceParameter(
            ref Guid deviceId,
            uint parameterId,
            ref DATA_BLOB cryptData);

        /// <summary>
        /// Fills phOperation, the uint taken by DPFPStartAcquisition, DPFPStopAcquisition and
        /// DPFPDestroyAcquisition. The delegate is turned into a native function pointer, and that
        /// pointer does not keep the delegate alive. The caller must hold a reference to pCallback
        /// until the handle is destroyed, or a later callback can reach a collected delegate.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPCreateAcquisitionWithCallback(
            DP_ACQUISITION_PRIORITY eAcquisitionPriority,
            ref Guid DevUID,
            uint CredType,
             [MarshalAs(UnmanagedType.FunctionPtr)]
            DPFPCALLBACK pCallback,
            IntPtr p,
            out uint phOperation);

        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPDestroyAcquisition(uint hOperation);

        /// <summary>
        /// Takes the handle from DPFPCreateAcquisitionWithCallback, as do Stop and Destroy below.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPStartAcquisition(uint hOperation);

        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPStopAcquisition(uint hOperation);

        /// <summary>
        /// hCredential is a uint handle. The user name returns as a native string pointer, readable
        /// for example with Marshal.PtrToStringUni, while its name type comes back directly as the
        /// enum.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPIdentify(
            uint hCredential,
            out IntPtr ppUserName,
            out DP_USER_NAME_TYPE pUserNameType);

        /// <summary>
        /// The same delegate lifetime rule as DPFPCreateAcquisitionWithCallback applies to
        /// pCallback. hAuthentication is a uint like the one DPFPCreateAuthentication fills.
        /// phOperation is the handle the registration start, stop, delete-finger, commit and
        /// destroy imports take.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPCreateRegistrationWithCallback(
            ref Guid DevUID,
            [MarshalAs(UnmanagedType.FunctionPtr)]
            DPFPCALLBACK pCallback,
            IntPtr p,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string szUserName,
            DP_USER_NAME_TYPE NameType,
            uint hAuthentication,
            out uint phOperation);

        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPDestroyRegistration(uint hOperation);

        /// <summary>
        /// uFinger is a plain int; DPFPDeleteFinger takes a finger number of the same type.
        /// </summary>
        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPStartRegistration(
            uint hOperation,
            int uFinger);

        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPStopRegistration(uint hOperation);

        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPDeleteFinger(
            uint hOperation,
            int uFinger);

        [DllImport("DPFPApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DPFPCommitRegistrationChanges(uint hOperation);
        #endregion DPFPReaderApi.h
        #endregion Methods

        #region Structures
        #region DPFPApi.h
        /// <summary>
        /// Sequential count and pointer: 8 bytes in a 32-bit process and 16 in a 64-bit one,
        /// because the int is padded before the IntPtr. A cbData of -1 stands for a null array,
        /// kept apart from an empty one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DATA_BLOB
        {
            public int cbData;
            public IntPtr pbData;

            /// <summary>
            /// Maps null to cbData -1, an empty array to 0 with no memory, and anything else to a
            /// fresh Marshal.AllocHGlobal copy. For example, new byte[] { 7, 8, 9 } gives cbData 3
            /// and a 3-byte native block. Nothing in the struct frees that block, and copies of the
            /// struct share the same pointer, so exactly one owner has to call
            /// Marshal.FreeHGlobal(pbData).
            /// </summary>
            public DATA_BLOB(byte[] data)
            {
                if (data == null)
                {
                    cbData = -1;
                    pbData = IntPtr.Zero;
                }
                else if (data.Length == 0)
                {
                    cbData = 0;
                    pbData = IntPtr.Zero;
                }
                else
                {
                    cbData = data.Length;
                    pbData = Marshal.AllocHGlobal(cbData);
                    Marshal.Copy(data, 0, pbData, cbData);
                }
            }

            /// <summary>
            /// Reverses the constructor's encoding: negative cbData gives null, 0 gives an empty
            /// array, and a positive count copies that many bytes from pbData. It does not free
            /// pbData, so the native block is untouched.
            /// </summary>
            public byte[] ToArray()
            {
                if (cbData < 0)
                {
                    return null;
                }
                else if (cbData == 0)
                {
                    return new byte[0];
                }

                byte[] data = new byte[cbData];
                Marshal.Copy(pbData, data, 0, cbData);
                return data;
            }

            public override string ToString()
            {
                return "cbData: " + cbData + ", pbData: " + pbData;
            }
        }

        /// <summary>
        /// A status in hr followed by output bytes in OutData, marshaled in that order; ToString
        /// nests the blob's text in parentheses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DP_TOKENS_RESULT
        {

            public Int32 hr;
            public DATA_BLOB OutData;

            public override string ToString()
            {
                return "hr: " + hr + ", OutData: (" + OutData + ")";
            }
        }

        /// <summary>
        /// Read from the pointer DPFPGetAuthenticationInfo returns; the LPWStr name is copied into
        /// a managed string when marshaled. The two private fields at the end are never used in
        /// managed code, but they still take their place in the marshaled layout, so removing them
        /// would change the struct's size.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        public struct DP_AUTHENTICATION_INFO_1 
        {
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            public string auth1_user_name;
            public DP_USER_NAME_TYPE auth1_name_type;
            public ulong auth1_user_cred_used;
            /// <summary>
            /// Marshaled as a 4-byte Win32 BOOL, where any nonzero value reads as true; the other
            /// MarshalAs Bool fields in this class work the same way.
            /// </summary>
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool auth1_authenticated;
            public Guid auth1_policy_id;
            private int auth1_auth_policies_count;
            private IntPtr auth1_auth_policy_list;

            public override string ToString()
            {
                return this.auth1_user_name + ", " + this.auth1_name_type + ", auth1_user_cred_used: " + this.auth1_user_cred_used;
            }
        }

        /// <summary>
        /// Each member is a separate bit, so values combine with |, for example ADMIN_READ |
        /// EVERYONE_READ is 4 + 64 = 68.
        /// </summary>
        [Flags]
        public enum DPFP_FLAG : uint
        {
            SYSTEM_READ = 1,
            SYSTEM_WRITE = 2,
            ADMIN_READ = 4,
            ADMIN_WRITE = 8,
            SELF_READ = 16,
            SELF_WRITE = 32,
            EVERYONE_READ = 64,
            EVERYONE_WRITE = 128
        }

        /// <summary>
        /// Tag stored in DP_VARIANT.VarType. Its names line up with the overlapping fields, for
        /// example DPVAR_ULONG with uLong, DPVAR_LONGLONG with ll, DPVAR_BLOB with blob, and
        /// DPVAR_ARRAY with cItems and pItems.
        /// </summary>
        public enum DPVAR_TYPES : uint
        {
            DPVAR_NONE = 0,
            DPVAR_BOOL = 1,
            DPVAR_STRING = 2,
            DPVAR_ULONG = 3,
            DPVAR_LONG = 4,
            DPVAR_GUID = 5,
            DPVAR_DOUBLE = 6,
            DPVAR_FTIME = 7,
            DPVAR_BLOB = 8,
            DPVAR_ULONGLONG = 9, 
            DPVAR_LONGLONG = 10,
            DPVAR_ARRAY = 11,
        }

        /// <summary>
        /// Tagged union with a fixed 24-byte image: VarType at offset 0, value bytes from offset 8.
        /// bBool, uLong, lLong and cItems read the same four bytes at offset 8, while ull and ll
        /// read the same eight. In a 64-bit process blob spans offsets 8 to 23, so blob.pbData and
        /// pItems are the same eight bytes at 16. Writing one field overwrites the others.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 24, Pack = 8)]
        public struct DP_VARIANT
        {
            [FieldOffset(0)]
            public DPVAR_TYPES VarType;
            [FieldOffset(8)]
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool bBool;
            [FieldOffset(8)]
            public uint uLong;
            [FieldOffset(8)]
            public int lLong;
            [FieldOffset(8)]
            public DATA_BLOB blob;
            [FieldOffset(8)]
            public ulong ull;
            [FieldOffset(8)]
            public long ll;
            [FieldOffset(8)]
            public int cItems;
            [FieldOffset(16)]
            // pItems points to an array of DP_VARIANT, which is a mix type array
            public IntPtr pItems;
            [FieldOffset(8)]
            // ValuePtr is the pointer to the value in the case the value is something else than an array.
            public IntPtr ValuePtr;
            [FieldOffset(16)]
            // Adds padding to have a size of 24 bytes like C.
            private readonly long alignmentHelper;

            /// <summary>
            /// Prints ll whatever VarType says, that is, the eight bytes at offset 8 read as a
            /// signed long. A DPVAR_BOOL holding true with zero upper bytes shows as 1.
            /// </summary>
            public override string ToString()
            {
                return VarType + ", " + ll;
            }
        }

        /// <summary>
        /// A UTF-16 item-name pointer, a per-item status, then the 24-byte variant. The variant
        /// starts at an 8-byte-aligned offset: 16 in a 64-bit process, 8 in a 32-bit one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DP_SERVER_INFO_EX
        {
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            public string szItemID;
            public Int32 hr;
            public DP_VARIANT Value;

            public override string ToString()
            {
                return this.szItemID + ", hr: " + this.hr + ", Value: " + this.Value;
            }
        }

        /// <summary>
        /// Plain values, not flags: AUXILIARY is 3 and cannot be tested as SIMPLE | SECURE.
        /// </summary>
        public enum DP_AUTH_TOKEN_CAPABILITY_ENUM
        {
            DP_AUTH_TOKEN_CAPABILITY_UNKNOWN    = 0x00000000,
            DP_AUTH_TOKEN_CAPABILITY_SIMPLE     = 0x00000001,
            DP_AUTH_TOKEN_CAPABILITY_SECURE     = 0x00000002,
            DP_AUTH_TOKEN_CAPABILITY_AUXILIARY  = 0x00000003,
        }

        /// <summary>
        /// The token name is an inline 128-character UTF-16 buffer of 256 bytes. On write, the
        /// marshaler keeps at most 127 characters plus the terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DP_AUTHENTICATION_TOKEN_INFO_1 
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string tok1_token_name;
	        public ulong tok1_token_cred_type;
            public DP_AUTH_TOKEN_CAPABILITY_ENUM tok1_token_capability;

            public override string ToString()
            {
                return this.tok1_token_name + ", " + this.tok1_token_cred_type + ", " + this.tok1_token_capability;
            }
        }

        /// <summary>
        /// No StructLayout attribute, so C# applies sequential layout by default: two 4-byte
        /// counts, 8 bytes in all.
        /// </summary>
        public struct DP_USER_INFO_4 
        {
            public uint usri4_flags;
            public uint usri4_logon_policies_count;

            public override string ToString()
            {
                return "usri4_flags: " + this.usri4_flags + ", usri4_logon_policies_count: " + this.usri4_logon_policies_count;
            }
        }

        /// <summary>
        /// Size = 8 pads the marshaled struct to 8 bytes even though its only field takes 4; the
        /// other 4 bytes map to no field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        public struct DP_USER_INFO_5 
        {
	        public uint usri5_runtime_policies_count;

            public override string ToString()
            {
                return "usri5_runtime_policies_count: " + this.usri5_runtime_policies_count;
            }
        }

        /// <summary>
        /// One 4-byte BOOL; DPFPAuthDomainSetInfo takes this struct by ref as its input.
        /// </summary>
        public struct DP_DOMAIN_INFO_0 
        {
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool domi0_active;

            public override string ToString()
            {
                return "domi0_active: " + this.domi0_active;
            }
        }

        /// <summary>
        /// A 4-byte int followed by two inline 256-character UTF-16 buffers, 1028 bytes when
        /// marshaled. ToString masks both texts, so printing the struct never shows them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DP_PASSWORD_AUTH_INFO 
        {
            public int uKeyboardLayout;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Password;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string OldPassword;

            public override string ToString()
            {
                return "uKeyboardLayout: " + this.uKeyboardLayout + ", Password: ****, OldPassword: ****";
            }
        }

        #region Bluetooth (5.0)
        /// <summary>
        /// Only two named values; 0x00010000 is 65536, and any other number read into DP_BTH_STATE
        /// prints as a bare number.
        /// </summary>
        public enum BLT_RADIO_OPTIONS
        {
            BLT_OPT_ENABLED = 0x00000000,
            BLT_OPT_DISABLED = 0x00010000,
        }

        /// <summary>
        /// Backed by ushort, so it fills exactly two bytes in DP_BTH_DATA; ANY sets all 16 bits.
        /// </summary>
        public enum BTH_DEVICE_CLASS : ushort
        {
            COMPUTER = 0x100,
            DESKTOP = 0x104,
            SERVER = 0x108,
            LAPTOP = 0x10C,
            HandheldPda = 0x110,
            PALM_PDA = 0x114,
            WEARABLE_COMP = 0x118,

            PHONE = 0x200,
            CELLULAR = 0x204,
            CORDLESS = 0x208,
            SMART_PHONE = 0x20C,
            MODEM = 0x210,
            ISDN = 0x214,

            LAN = 0x300,

            AUDIO_VIDEO = 0x400,

            PERIPHERAL = 0x500,
            IMAGING = 0x600,
            WEARABLE = 0x700,
            TOY = 0x800,
            ANY = 0xFFFF,
        };

        /// <summary>
        /// The 0x02xx group from GET_AVAILABLE_DEVICES to IDENTIFY_LIGHT and the 0x03xx group from
        /// AUTHENTICATE to AUTHENTICATE_USER each run up by one. For example, IS_ENROLLED is 0x303
        /// = 771.
        /// </summary>
        public enum ACTION_BLUETOOTH_TOKEN
        {
            NONE = (int)0,
            GET_AVAILABLE_DEVICES = (int)0x0201,
            GET_VISIBLE_DEVICES = (int)0x0202,
            GET_ENROLLED_DEVICES = (int)0x0203,
            GET_LAST_USED_DEVICE = (int)0x0204,
            GET_RADIO_STATUS = (int)0x0205,
            SET_RADIO_STATUS = (int)0x0206,
            PAIR_DEVICE = (int)0x0207,
            IS_BTH_INSTALLED = (int)0x0208,
            IS_RSSI_SUPPORTED = (int)0x0209,
            IDENTIFY = (int)0x020A,
            IDENTIFY_LIGHT = (int)0x020B,
            AUTHENTICATE = 0x300,
            ENROLL = 0x0301,
            REMOVE = 0x0302,
            IS_ENROLLED = 0x0303,
            AUTHENTICATE_USER = 0x0304,
        };

        /// <summary>
        /// Pack = 1 removes padding, so the marshaled record is 8 + 16 + 4 = 28 bytes: address,
        /// device Guid, then the radio option as a 4-byte value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        public struct DP_BTH_STATE 
        {
            public ulong bthAddr;
            public Guid gDeviceGuid;
            public DPFPApi.BLT_RADIO_OPTIONS dwDeviceState;

            public override string ToString()
            {
                return this.gDeviceGuid + ", " + this.bthAddr + ", " + this.dwDeviceState;
            }
        }

        /// <summary>
        /// Packed to 1 byte: an 8-byte address, the class in two ushorts, a 4-byte Options, then
        /// inline UTF-16 buffers of 248 and 17 characters, 546 bytes in all. On write, a string is
        /// cut to SizeConst - 1 characters, so Pin keeps at most 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        public struct DP_BTH_DATA
        {
            public ulong bthAddr;
            public BTH_DEVICE_CLASS bthClass;
            /// <summary>
            /// Holds the two bytes after bthClass in the layout, so Options starts at offset 8 + 2
            /// + 2 = 12.
            /// </summary>
            internal ushort ClassLowWord;
            public int Options;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 248)]
            public string Name;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 17)]
            public string Pin;

            public override string ToString()
            {
                return this.Name + ", " + this.bthAddr + ", " + this.bthClass;
            }
        }

        /// <summary>
        /// An inline 260-character name of 520 bytes followed by the 4-byte name type, 524 bytes
        /// with Pack = 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        public struct DP_BTH_USER
        {
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szUserName;
            public DP_USER_NAME_TYPE NameType;
            public override string ToString()
            {
                return this.szUserName + ", " + this.NameType;
            }
        }
        #endregion Bluetooth (5.0)

        #region Spare key (6.0)
        /// <summary>
        /// Fixed header of a variable-length record: szAnswersAndQuestions holds only the first
        /// UTF-16 character of text that continues past the end of the struct. With Pack = 1 there
        /// is no padding, so Marshal.SizeOf gives 2 + 5 + 4 + 12 + 2 = 25 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        public struct DP_SPARE_KEY_DATA
        {
            public short wVersion;
            public byte bQuestions1;
            public byte bQuestions2;
            public byte bQuestions3;
            public byte bLangID;
            public byte bSubLangID;
            public int dwKbLayout;
            public short wAnswer1Length;
            public short wAnswer2Length;
            public short wAnswer3Length;
            public short wQuestion1Length;
            public short wQuestion2Length;
            public short wQuestion3Length;
            public char szAnswersAndQuestions;

            /// <summary>
            /// Header without the placeholder character, plus all six lengths and one extra
            /// character, each multiplied by 2, so the lengths count UTF-16 characters. With
            /// lengths 10, 12, 8, 30, 25 and 20: 25 - 2 + (105 + 1) * 2 = 235 bytes. The short
            /// values are summed as int.
            /// </summary>
            public int SizeOf()
            {
                return Marshal.SizeOf(typeof(DPFPApi.DP_SPARE_KEY_DATA))
                    - 2 // for szAnswersAndQuestions
                    + ((wAnswer1Length + wAnswer2Length + wAnswer3Length + wQuestion1Length + wQuestion2Length + wQuestion3Length + 1) * 2);
            }

            public override string ToString()
            {
                return "bQuestions1: " + this.bQuestions1 + ", bQuestions2: " + this.bQuestions2 + ", bQuestions3: " + this.bQuestions3;
            }
        }
        #endregion Spare key (6.0)
        #endregion DPFPApi.h

        #region DPFPReaderApi.h

        /// <summary>
        /// Header the callback receives by ref: a vendor Guid, a FILETIME split into two 32-bit
        /// halves, three uint values and the device Guid, 52 bytes in default sequential layout. To
        /// get a DateTime, combine ((long)dwHighDateTime &lt;&lt; 32) | (uint)dwLowDateTime and
        /// pass it to DateTime.FromFileTimeUtc. The uint cast on the low half stops sign extension.
        /// </summary>
        public struct DP_EVENT_HDR 
        { 
            public Guid VendorID;
            public System.Runtime.InteropServices.FILETIME TimeStamp;
            public uint uGroup;
            public uint uType;
            public uint SessionId;
            public Guid DevUID;

            public override string ToString()
            {
                return this.DevUID + ", uGroup: " + this.uGroup + ", uType: " + this.uType + ", SessionId: " + this.SessionId;
            }
        }

        /// <summary>
        /// Starts at 1, so default(DP_ACQUISITION_PRIORITY) is 0, which no member names; always set
        /// a value explicitly.
        /// </summary>
        public enum DP_ACQUISITION_PRIORITY
        {
            DP_PRIORITY_HIGH = 1,
            DP_PRIORITY_NORMAL = 2,
            DP_PRIORITY_LOW = 3
        }

        /// <summary>
        /// Also starts at 1, so a zero-initialized field holds no named action.
        /// </summary>
        public enum DP_USER_ATTRIBUTE_ACTION_ENUM
        {
            DP_USER_ATTRIBUTE_ACTION_CLEAR = 1,
            DP_USER_ATTRIBUTE_ACTION_UPDATE = 2,
            DP_USER_ATTRIBUTE_ACTION_APPEND = 3,
            DP_USER_ATTRIBUTE_ACTION_DELETE = 4
        }

        /// <summary>
        /// Only the first two members have explicit values; the rest count up by one, so DNS_DOMAIN
        /// is 2 and SAM_COMPATIBLE is 3, up to DP_ACCOUNT at 9. Inserting a member in the middle
        /// would shift every later number sent to the native side.
        /// </summary>
        public enum DP_USER_NAME_TYPE
        {
            DP_USER_NAME_UNKNOWN = 0,
            DP_USER_NAME_NET_BIOS_DOMAIN = 1,
            DP_USER_NAME_DNS_DOMAIN,
            DP_USER_NAME_SAM_COMPATIBLE,
            DP_USER_NAME_ACCOUNT_SIMPLE,
            DP_USER_NAME_UNIQUE_ID,
            DP_USER_NAME_USER_PRINCIPAL,
            DP_USER_NAME_DISPLAY,
            DP_USER_NAME_SID,
            DP_USER_NAME_DP_ACCOUNT
        }

        /// <summary>
        /// Implicit numbering from 0 to 3; DP_DEVICE_TECHNOLOGY below runs from 0 to 4 in the same
        /// way.
        /// </summary>
        public enum DP_DEVICE_MODALITY 
        {
            DP_UNKNOWN_DEVICE_MODALITY = 0,
            DP_SWIPE_DEVICE,
            DP_AREA_DEVICE,
            DP_AREA_MULTIFINGER_DEVICE
        }

        public enum DP_DEVICE_TECHNOLOGY 
        {
            DP_UNKNOWN_DEVICE_TECHNOLOGY = 0,
            DP_OPTICAL_DEVICE,
            DP_CAPACITIVE_DEVICE,
            DP_THERMAL_DEVICE,
            DP_PRESSURE_DEVICE
        }

        /// <summary>
        /// Callback signature: a context pointer, the event header by ref, and a count with a raw
        /// pointer that the delegate reads itself. If pParms holds nCount DP_EVPARAM records, each
        /// is 32 bytes. An exception escaping the delegate would cross into native code, so catch
        /// it inside and return an Int32 status.
        /// </summary>
        public delegate Int32 DPFPCALLBACK(
            IntPtr p,
            ref DP_EVENT_HDR pHdr,
            uint nCount,
            IntPtr pParms
            );

        /// <summary>
        /// Pack = 8 adds no padding here because every field aligns to at most 4 bytes: 16 + 4 + 4
        /// + 4 + 796 = 824 bytes.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        public struct DP_DEVICE_INFO 
        {
            public Guid DeviceUid;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool eUidType;
            public DP_DEVICE_MODALITY eDeviceModality;
            public DP_DEVICE_TECHNOLOGY eDeviceTech;
            public DP_HW_INFO HwInfo;

            public override string ToString()
            {
                return this.DeviceUid + ", " + this.eDeviceModality + ", " + this.eDeviceTech;
            }
        }

        /// <summary>
        /// A 4-byte language id, three inline 128-character UTF-16 strings of 256 bytes each, then
        /// two 12-byte versions: 796 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DP_HW_INFO 
        {
            public uint uLanguageId;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szVendor;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szProduct;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szSerialNb;
            public DP_DEVICE_VERSION HardwareRevision;
            public DP_DEVICE_VERSION FirmwareRevision;

            public override string ToString()
            {
                return this.szVendor + ", " + this.szProduct + ", szSerialNb: " + this.szSerialNb;
            }
        }

        /// <summary>
        /// Three 32-bit parts printed as major.minor.build, so 5, 2 and 100 show as 5.2.100.
        /// </summary>
        public struct DP_DEVICE_VERSION 
        {
            public Int32 uMajor;
            public Int32 uMinor;
            public Int32 uBuild;

            public override string ToString()
            {
                return this.uMajor + "." + this.uMinor + "." + this.uBuild;
            }
        }

        /// <summary>
        /// An 8-byte id followed by the 24-byte DP_VARIANT at offset 8, 32 bytes in all; check
        /// EvValue.VarType before reading one of its overlapping fields.
        /// </summary>
        public struct DP_EVPARAM 
        {
            public ulong EvParamID;
            public DP_VARIANT EvValue;

            public override string ToString()
            {
                return "EvParamID: " + this.EvParamID + ", EvValue: " + this.EvValue;
            }
        }

        /// <summary>
        /// Two 4-byte BOOLs, 8 bytes.
        /// </summary>
        public struct DP_DEVICE_INFO_EX_2 
        {
	        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool devi2_led_on_reader;
	        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool devi2_power_mgmt_supported;

            public override string ToString()
            {
                return "devi2_led_on_reader: " + this.devi2_led_on_reader + ", devi2_power_mgmt_supported: " + this.devi2_power_mgmt_supported;
            }
        }

        /// <summary>
        /// A single 4-byte BOOL.
        /// </summary>
        public struct DP_DEVICE_INFO_EX_5
        {
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool DatabaseCleanupNeeded;

            public override string ToString()
            {
                return "DatabaseCleanupNeeded: " + this.DatabaseCleanupNeeded;
            }
        }

        /// <summary>
        /// Eight 4-byte BOOLs, 32 bytes; ToString prints only two of them.
        /// </summary>
        public struct DP_DEVICE_INFO_EX_1 
        {
	        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool devi1_storage_on_reader;
	        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool devi1_match_on_reader;
	        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool devi1_identification_on_reader;
	        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool devi1_image_acquision_supported;
	        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool devi1_template_acquision_supported;
	        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool devi1_storage_cleanup_supported;
	        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool devi1_storage_export_supported;
	        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool devi1_storage_import_supported;

            public override string ToString()
            {
                return "devi1_storage_on_reader: " + this.devi1_storage_on_reader + ", devi1_storage_cleanup_supported: " + this.devi1_storage_cleanup_supported;
            }
        }

        /// <summary>
        /// Two uint values; devi0_fp_credential_mask is a raw number with no enum in this class, so
        /// its bits are tested by hand.
        /// </summary>
        public struct DP_DEVICE_INFO_EX_0 
        {
            public uint devi0_fp_credential_mask;
            public uint devi0_fp_max_allowed;

            public override string ToString()
            {
                return "devi0_fp_credential_mask: " + this.devi0_fp_credential_mask + ", devi0_fp_max_allowed: " + this.devi0_fp_max_allowed;
            }
        }
        #endregion
        #endregion Structures
    }
}
