/*
 * Exposes a native multi-factor authentication engine to managed code. Each exported engine
 * function is described as a delegate type, and public static wrappers resolve that export by name
 * from the engine module and invoke it. The module's file name comes from a registry value read
 * once during type initialization, while the wrappers look their export up again on every call.
 * InitializeMfaEx is the only call that produces the engine handle the other wrappers take, and
 * InitAuthenticateAction is the only one that produces the authID used by the per-action calls.
 * The structs mirror native layouts field by field, so their field order and marshalling
 * attributes decide the bytes the engine sees.
 */
namespace NorteNor.PInvoke
{
    /// <summary>
    /// Static container for the bindings; every wrapper hands back the engine's int status code
    /// unchanged.
    /// </summary>
    public static class Mfa
    {
        /// <summary>
        /// Uses a 16-bit underlying type, so the status field inside AuthenticationStatus marshals
        /// as two bytes; changing the base type would shift every later field the engine reads.
        /// </summary>
        public enum ActionAuthenticationStatus : short
        {
            ACTION_AUTHENTICATED = 0,
            ACTION_NOT_AUTHENTICATED = 1,
            ACTION_IN_AUTHENTICATION = 2,
            ACTION_AUTHENTICATION_ERROR = 3,
        }
        /// <summary>
        /// Callback type handed to the engine through AuthenticationSettings.cbackStatus; it
        /// receives a status block by reference and returns an int. The delegate instance must stay
        /// referenced from managed code for as long as the engine may call it, or the garbage
        /// collector can reclaim it and leave the engine holding a dead function pointer.
        /// </summary>
        public delegate int MfaStatusCallback(ref Mfa.AuthenticationStatus status);
        /// <summary>
        /// Also 16-bit, matching the status field of AuthenticationStatusFactorInfo.
        /// </summary>
        public enum FactorAuthenticationStatus : short
        {
            FACTOR_NOT_CHECKED = 0,
            FACTOR_NOT_RELEVANT = 1,
            FACTOR_IN_AUTHENTICATION = 2,
            FACTOR_AUTHENTICATED = 3,
            FACTOR_NOT_AUTHENTICATED = 4,
            FACTOR_INACTIVE = 5,
        }
        /// <summary>
        /// Passed by reference to InitAuthenticateAction.
        /// </summary>
        public struct AuthenticationSettings
        {
            public int Version;
            public System.IntPtr uiContext;
            /// <summary>
            /// Marshals the delegate as a plain native function pointer rather than as a managed
            /// object.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]
            public Mfa.MfaStatusCallback cbackStatus;
            /// <summary>
            /// Raw pointer that the caller fills in and keeps valid for the call; nothing in this
            /// class allocates it.
            /// </summary>
            public System.IntPtr distributedSettings;
        }
        /// <summary>
        /// Structs here use C#'s default sequential layout, so fields go out in declared order with
        /// natural alignment. Here, the 2-byte status at offset 8 is followed by two padding bytes,
        /// so lastError starts at offset 12.
        /// </summary>
        public struct AuthenticationStatus
        {
            public int Version;
            public int authID;
            public Mfa.ActionAuthenticationStatus status;
            public int lastError;
            /// <summary>
            /// LPStr fields carry ANSI, null-terminated strings, converted to managed strings when
            /// the struct is read back from native memory.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string szActionName;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string szUser;
            public int currentlyAuthenticatingFactorIndex;
            public int nextFactorToAuthenticateIndex;
            public int numFactors;
            /// <summary>
            /// Raw pointer kept beside the count numFactors; this class never reads the memory it
            /// points to.
            /// </summary>
            public System.IntPtr factors;
        }
        public struct AuthenticationStatusFactorInfo
        {
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string szName;
            public Mfa.FactorAuthenticationStatus status;
        }
        public struct DataValidator
        {
            /// <summary>
            /// The constants give the inline array sizes that SizeConst in the attributes uses.
            /// </summary>
            public const int SECDATA_NONCE_SIZE = 8;
            public const int SECDATA_SIGNATURE_SIZE = 128;
            /// <summary>
            /// ByValArray embeds the bytes inline in the struct rather than as a pointer, and an
            /// array shorter than SizeConst fails to marshal.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = SECDATA_NONCE_SIZE)]
            public byte[] nonce;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = SECDATA_SIGNATURE_SIZE)]
            public byte[] dataSignature;
        }
        /// <summary>
        /// Differs from DataValidator by a leading structVersion int and a longer signature, giving
        /// 4 + 8 + 256 = 268 inline bytes against 8 + 128 = 136.
        /// </summary>
        public struct DataValidatorVer1
        {
            public const int SECDATA_NONCE_SIZE = 8;
            public const int SECDATA_SIGNATURE_SIZE_VER1 = 256;
            public int structVersion;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = SECDATA_NONCE_SIZE)]
            public byte[] nonce;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = SECDATA_SIGNATURE_SIZE_VER1)]
            public byte[] dataSignature;
        }
        /// <summary>
        /// Three ints marshalled as 12 consecutive bytes in declared order.
        /// </summary>
        public struct DistributedAuthenticationSettings
        {
            public int Version;
            public int timeoutTotalAuthentication;
            public int timeoutNextFactor;
        }
        public struct FactorAuthenticationParameters
        {
            public int Version;
            /// <summary>
            /// Left as a raw pointer supplied by the caller, unlike the LPStr string fields
            /// elsewhere.
            /// </summary>
            public System.IntPtr definitionName;
        }
        public struct FactorData
        {
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string factorDeclarationName;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string factorDefinitionName;
            /// <summary>
            /// A bool field in a marshalled struct defaults to a 4-byte Win32 BOOL, so each of
            /// these takes four bytes, not one.
            /// </summary>
            public bool isSupported;
            public bool isEnrolled;
            public System.IntPtr actionNames;
        }
        /// <summary>
        /// Passed by reference to InitializeMfaEx.
        /// </summary>
        public struct INIT_MFA_PARAMS
        {
            public int structVersion;
            public int clientVersion;
            public int pEngineVersion;
        }
        /// <summary>
        /// Delegate types describing each engine export, all with the StdCall convention.
        /// Function&lt;T&gt; looks an export up by the delegate type's simple name, so each name
        /// here must match the exported symbol exactly. Renaming a delegate breaks its wrapper at
        /// run time, not at compile time.
        /// </summary>
        internal static class MfaFuncs
        {
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int AuthenticateSetFactor(System.IntPtr hMfa, int authID, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string factorName, ref Mfa.UiContext pUiContext);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int AuthenticatedUnenrollFactor(System.IntPtr hMfa, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szNameFactor, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szUser, ref Mfa.UiContext pUiContext);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int CheckFactorEnrollment(System.IntPtr hMfa, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szNameFactor, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szUser, System.IntPtr dataIn, int sizeDataIn);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int CheckPolicyIsInstalled(System.IntPtr hMfa);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int CloseAuthenticateAction(System.IntPtr hMfa, int authID);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int CloseAuthenticateActionRetrieveData(System.IntPtr hMfa, int authID, ref Mfa.SecureData pSecData, ref Mfa.DataValidator pDataVal);
            /// <summary>
            /// dataIn is marshalled as a pointer to the array's contents, and sizeDataIn is passed
            /// separately without being compared to the array length here.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int EnrollFactor(System.IntPtr hMfa, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szNameFactor, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szUser, int reserved, byte[] dataIn, int sizeDataIn, ref Mfa.UiContext pUiContext);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int FinalizeMfa(System.IntPtr hMfa);
            /// <summary>
            /// dataOut is a caller-owned raw buffer, and the engine reports a size back through
            /// pSizeDataOut.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int GetDataForFactorEnrollment(System.IntPtr hMfa, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szNameFactor, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szUser, int reserved, byte[] dataIn, int sizeDataIn, System.IntPtr dataOut, out int pSizeDataOut);
            /// <summary>
            /// data comes back as a raw pointer; nothing in this class reads or frees it.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int GetPolicyActionFactorsData(System.IntPtr hMfa, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string action, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string user, out System.IntPtr data);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int GetPolicyFactorsData(System.IntPtr hMfa, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string user, out System.IntPtr data);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int InitAuthenticateAction(System.IntPtr hMfa, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szUser, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szActionName, out int pAuthID, ref Mfa.AuthenticationSettings authSettings);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int InitializeMfaEx(ref Mfa.INIT_MFA_PARAMS parameters, out System.IntPtr hMfa);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int ResetMfa(System.IntPtr hMfa);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int SetAdministrativeCredential(System.IntPtr hMfa, byte[] p7b, uint p7bSize, byte[] thumbprint, uint thumbprintSize);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int SetNextFactor(System.IntPtr hMfa, int authID, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string factorName, ref Mfa.FactorAuthenticationParameters factorParams);
            /// <summary>
            /// SizeParamIndex = 2 names sizeIn as the array length, counting from zero past hMfa
            /// and signedPolicy.
            /// </summary>
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int SetSignedPolicy(System.IntPtr hMfa, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] signedPolicy, uint sizeIn);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int StoreSecureData(System.IntPtr hMfa, ref Mfa.SecureData secureData);
            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
            public delegate int UnsetFactor(System.IntPtr hMfa, int authID);
        }
        /// <summary>
        /// Each raw pointer sits after its count: numFactors with factors, numSets with sets.
        /// </summary>
        public struct PolicyActionFactorsData
        {
            public int version;
            public int numFactors;
            public System.IntPtr factors;
            public int numSets;
            public System.IntPtr sets;
        }
        public struct PolicyFactorsData
        {
            public int version;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string user;
            public int numFactors;
            public System.IntPtr factors;
        }
        /// <summary>
        /// ByValTStr embeds fixed character buffers inline. With the default ANSI character set,
        /// dataType takes 33 bytes and holds at most 32 characters plus the terminator, and dataKey
        /// takes 257 bytes for 256 characters; longer strings are cut to fit. The strings end at
        /// offset 290, so dataSize starts at 292 after two padding bytes and data at 296.
        /// </summary>
        public struct SecureData
        {
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 33)]
            public string dataType;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 257)]
            public string dataKey;
            public int dataSize;
            public System.IntPtr data;
        }
        public struct SetData
        {
            public System.IntPtr factorNames;
        }
        /// <summary>
        /// Passed by reference to EnrollFactor, AuthenticatedUnenrollFactor and
        /// AuthenticateSetFactor. On 64-bit, padding after each int puts HwndParent at offset 8 and
        /// Ctx at 24, for 32 bytes in all, against 16 bytes on 32-bit.
        /// </summary>
        public struct UiContext
        {
            public int Version;
            public System.IntPtr HwndParent;
            public int CtxSize;
            public System.IntPtr Ctx;
        }
        /// <summary>
        /// Written in the root-prefixed form that Registry.GetValue expects, with
        /// HKEY_LOCAL_MACHINE spelled out.
        /// </summary>
        public const string EngineRegistryKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Intel\\Intel Authenticate\\Engine";
        public const string EngineRegistryValue = "ImagePath";
        /// <summary>
        /// GetValue yields null when the key or the value is missing, and the as cast also yields
        /// null for a non-string value.
        /// </summary>
        public static readonly string EnginePath = Microsoft.Win32.Registry.GetValue(EngineRegistryKey, EngineRegistryValue, null) as string;
        /// <summary>
        /// Keeps only the file name, so a path ending in \dir\engine.dll becomes engine.dll,
        /// because GetModuleHandle matches loaded modules by name. Path.GetFileName passes null
        /// through as null.
        /// </summary>
        public static readonly string EngineFileName = System.IO.Path.GetFileName(EnginePath);
        /// <summary>
        /// The procedure name goes out as an ANSI string by default, which is the only form
        /// GetProcAddress accepts.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("kernel32.dll", EntryPoint = "GetProcAddress")]
        private static extern System.IntPtr GetProcAddress(System.IntPtr InModule, string InProcName);
        /// <summary>
        /// With the default ANSI character set and no ExactSpelling, the runtime binds this to
        /// GetModuleHandleA, matching the LPStr parameter. GetModuleHandle only finds modules
        /// already loaded in the process and never loads one.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("kernel32.dll", EntryPoint = "GetModuleHandle")]
        private static extern System.IntPtr GetModuleHandle([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string InPath);
        /// <summary>
        /// Resolves the export named after T and wraps it in a delegate of type T; for example,
        /// Function&lt;MfaFuncs.ResetMfa&gt;() asks for the export "ResetMfa". Nothing is cached,
        /// so each wrapper call repeats both lookups, and the engine module must already be loaded
        /// in the process.
        /// </summary>
        private static T Function<T>()
        {
            System.IntPtr module = GetModuleHandle(EngineFileName);
            System.IntPtr address = GetProcAddress(module, typeof(T).Name);
            // GetDelegateForFunctionPointer throws ArgumentNullException for a zero address, which
            // is what GetProcAddress returns when the export is not found.
            return System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<T>(address);
        }
        /// <summary>
        /// Each wrapper fetches its delegate and invokes it at once, passing arguments straight
        /// through; ref and out arguments come back to the caller as the engine left them.
        /// </summary>
        public static int InitializeMfaEx(ref Mfa.INIT_MFA_PARAMS parameters, out System.IntPtr hMfa) { return Function<Mfa.MfaFuncs.InitializeMfaEx>()(ref parameters, out hMfa); }
        /// <summary>
        /// Takes the handle that InitializeMfaEx wrote to its out parameter.
        /// </summary>
        public static int FinalizeMfa(System.IntPtr hMfa) { return Function<Mfa.MfaFuncs.FinalizeMfa>()(hMfa); }
        public static int SetSignedPolicy(System.IntPtr hMfa, byte[] signedPolicy, uint sizeIn) { return Function<Mfa.MfaFuncs.SetSignedPolicy>()(hMfa, signedPolicy, sizeIn); }
        public static int SetAdministrativeCredential(System.IntPtr hMfa, byte[] p7b, uint p7bSize, byte[] thumbprint, uint thumbprintSize) { return Function<Mfa.MfaFuncs.SetAdministrativeCredential>()(hMfa, p7b, p7bSize, thumbprint, thumbprintSize); }
        public static int CheckPolicyIsInstalled(System.IntPtr hMfa) { return Function<Mfa.MfaFuncs.CheckPolicyIsInstalled>()(hMfa); }
        public static int ResetMfa(System.IntPtr hMfa) { return Function<Mfa.MfaFuncs.ResetMfa>()(hMfa); }
        public static int GetPolicyFactorsData(System.IntPtr hMfa, string user, out System.IntPtr data) { return Function<Mfa.MfaFuncs.GetPolicyFactorsData>()(hMfa, user, out data); }
        public static int GetPolicyActionFactorsData(System.IntPtr hMfa, string action, string user, out System.IntPtr data) { return Function<Mfa.MfaFuncs.GetPolicyActionFactorsData>()(hMfa, action, user, out data); }
        public static int EnrollFactor(System.IntPtr hMfa, string szNameFactor, string szUser, int reserved, byte[] dataIn, int sizeDataIn, ref Mfa.UiContext pUiContext) { return Function<Mfa.MfaFuncs.EnrollFactor>()(hMfa, szNameFactor, szUser, reserved, dataIn, sizeDataIn, ref pUiContext); }
        public static int AuthenticatedUnenrollFactor(System.IntPtr hMfa, string szNameFactor, string szUser, ref Mfa.UiContext pUiContext) { return Function<Mfa.MfaFuncs.AuthenticatedUnenrollFactor>()(hMfa, szNameFactor, szUser, ref pUiContext); }
        /// <summary>
        /// The defaults let callers skip the input block by passing a zero pointer with size 0.
        /// </summary>
        public static int CheckFactorEnrollment(System.IntPtr hMfa, string szNameFactor, string szUser, System.IntPtr dataIn = default(System.IntPtr), int sizeDataIn = 0) { return Function<Mfa.MfaFuncs.CheckFactorEnrollment>()(hMfa, szNameFactor, szUser, dataIn, sizeDataIn); }
        public static int GetDataForFactorEnrollment(System.IntPtr hMfa, string szNameFactor, string szUser, int reserved, byte[] dataIn, int sizeDataIn, System.IntPtr dataOut, out int pSizeDataOut) { return Function<Mfa.MfaFuncs.GetDataForFactorEnrollment>()(hMfa, szNameFactor, szUser, reserved, dataIn, sizeDataIn, dataOut, out pSizeDataOut); }
        /// <summary>
        /// The authID written here is the value SetNextFactor, AuthenticateSetFactor, UnsetFactor
        /// and both Close calls take.
        /// </summary>
        public static int InitAuthenticateAction(System.IntPtr hMfa, string szUser, string szActionName, out int pAuthID, ref Mfa.AuthenticationSettings authSettings) { return Function<Mfa.MfaFuncs.InitAuthenticateAction>()(hMfa, szUser, szActionName, out pAuthID, ref authSettings); }
        public static int CloseAuthenticateAction(System.IntPtr hMfa, int authID) { return Function<Mfa.MfaFuncs.CloseAuthenticateAction>()(hMfa, authID); }
        /// <summary>
        /// Both structs are marshalled in and back out, so values the engine writes into them reach
        /// the caller's copies after the call.
        /// </summary>
        public static int CloseAuthenticateActionRetrieveData(System.IntPtr hMfa, int authID, ref Mfa.SecureData pSecData, ref Mfa.DataValidator pDataVal) { return Function<Mfa.MfaFuncs.CloseAuthenticateActionRetrieveData>()(hMfa, authID, ref pSecData, ref pDataVal); }
        public static int SetNextFactor(System.IntPtr hMfa, int authID, string factorName, ref Mfa.FactorAuthenticationParameters factorParams) { return Function<Mfa.MfaFuncs.SetNextFactor>()(hMfa, authID, factorName, ref factorParams); }
        public static int AuthenticateSetFactor(System.IntPtr hMfa, int authID, string factorName, ref Mfa.UiContext pUiContext) { return Function<Mfa.MfaFuncs.AuthenticateSetFactor>()(hMfa, authID, factorName, ref pUiContext); }
        public static int UnsetFactor(System.IntPtr hMfa, int authID) { return Function<Mfa.MfaFuncs.UnsetFactor>()(hMfa, authID); }
        public static int StoreSecureData(System.IntPtr hMfa, ref Mfa.SecureData secureData) { return Function<Mfa.MfaFuncs.StoreSecureData>()(hMfa, ref secureData); }
    }
}

/// <summary>
/// Holds two hex-encoded public key strings as compile-time constants.
/// </summary>
internal static class CommonAssemblyInfo
{
    public const string PublicKey = "002400000480000094000000060200000024000052534131000400000100010081d5b7c137a76d1696069d324f262159ec727b92f8cefbced367011eb480c8606818074639f01b6a8fe51f56af1e7b6891ace457a0445691564395b08b8f94d602c8a336e107fc042991516904cce36d9b2f0eada43268dfd2f7d119e44a4f534d4c951787fc0f098a38263afa093bf264ba9de895e2472fa134f6d53dbb21cf";
    /// <summary>
    /// Written in the "Name,PublicKey=hex" form of an assembly identity rather than as a bare key.
    /// </summary>
    public const string DynamicAssemblyFullName = "DynamicProxyGenAssembly2,PublicKey=0024000004800000940000000602000000240000525341310004000001000100c547cac37abd99c8db225ef2f6c8a3602f3b3606cc9891605d02baa56104f4cfc0734aa39b93bf7852f7d9266654753cc297e7d2edfe0bac1cdcf9f717241550e0a7b191195b7667bb4f64bcb8e2121380fd1d9d46ad2d92d2d15605093924cceaf74c4861eff62abf69b9291ed0a340e113be11e6a7d3113e92484cf7045cc7";
}
