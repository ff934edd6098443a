/*
 * Declares the fixed sets of named numbers this program passes around: service states, a large
 * table of uint result codes split into numeric bands, plugin interface ordinals, lists of node
 * names, user and domain role flags, and keyboard and logging options. No type here holds state or
 * runs code. The enums relate only through shared member names, and the same name can carry
 * different numbers in different enums, as enNodes and enRootNodes show. So when moving a value
 * between them, match it by name, not by integer. All but the first three enums are hidden from
 * COM, and two are marked obsolete.
 */
using System;
using System.DirectoryServices;
using System.Diagnostics;
using System.Security;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using System.ServiceProcess;

 namespace CalviRio
{
    /// <summary>
    /// Values 1 to 7 follow the Windows service state numbering, which
    /// System.ServiceProcess.ServiceControllerStatus also uses, so a cast between the two keeps its
    /// meaning; 0 has no member, so default(enServiceState) matches no named state.
    /// </summary>
    public enum enServiceState : int
    {
        SERVICE_STOPPED = 0x00000001,
        SERVICE_START_PENDING = 0x00000002,
        SERVICE_STOP_PENDING = 0x00000003,
        SERVICE_RUNNING = 0x00000004,
        SERVICE_CONTINUE_PENDING = 0x00000005,
        SERVICE_PAUSE_PENDING = 0x00000006,
        SERVICE_PAUSED = 0x00000007
    }

    /// <summary>
    /// eUseBoth takes 1 implicitly, and a zero-initialised value reads as eUseDefault.
    /// </summary>
    public enum enPtPolicyRegistry : int
    {
        eUseDefault = 0,
        eUseBoth
    }

    /// <summary>
    /// The underlying type is uint because the highest codes, such as PT_UNEXPECTED at 2164260863,
    /// exceed int.MaxValue (2147483647); casting those to int gives negative numbers. Members
    /// without an initialiser count on from the one before, so PT_FALSE is 1 and PT_INTERNAL_COPY
    /// is 53.
    /// </summary>
    public enum enHS_RETURN_CODES : uint
    {
        PT_OK = 0,
        PT_FALSE,
        PT_INVALID_COMMAND,
        PT_ACCESS_DENIED,
        PT_DOMAIN_MUST_BE_ENABLED_FIRST,
        PT_PROCESS_NOT_HP_SIGNED,
        PT_JC_NOT_PRESENT,
        PT_INVALID_TOKEN_NAME,
        PT_INVALID_DOMAIN_NAME,
        PT_USER_ALREADY_EXIST,
        PT_ACTIVATION_IN_PROGRESS,
        PT_INVALID_MFR_RULE,
        PT_INVALID_XML,
        PT_NO_AUTH_STATUS_DOMAIN,
        PT_WIZ_BACK_BUTTON_PRESSED,
        PT_WIZ_NEXT_BUTTON_PRESSED,
        PT_WIZ_CANCEL_BUTTON_PRESSED,
        PT_INVALID_HP_SIGNATURE,
        PT_EXCEPTION,
        PT_GET_HOST_STATUS_FAILED,
        PT_GET_ALL_PLUGIN_INTERFACES_FAILED,
        PT_GET_HOST_CAPABILITIES_FAILED,
        PT_GET_HOST_SETTINGS_FAILED,
        PT_GET_CURRENT_PROCESS_FAILED,
        PT_INVALID_PARAMETER,
        PT_AUTH_FAILED,
        PT_AUTH_SUBSEQUENT_FAILED,
        PT_NO_PLUGIN_MODULES_FOUND,
        PT_NULL_OBJECT,
        PT_NO_INTERFACE_FOUND,
        PT_JAVACARD_PIN_NOT_VALID = 29,
        PT_ERROR_JAVA_CARD_MODULE_NOT_ACCESSIBLE,
        PT_DOMAIN_POLICY_NOT_SET,
        PT_TOKEN_POLICY_NOT_SET,
        PT_USER_DOES_NOT_EXIST,
        PT_DEACTIVATION_IN_PROGRESS,
        PT_COMMAND_NOT_SUPPORTED,
        PT_PASSWORD_TOO_SHORT,
        PT_ONE_SYMBOL_REQUIRED,
        PT_ONE_NUMBER_REQUIRED,
        PT_ONE_UPPER_REQUIRED,
        PT_ONE_LOWER_REQUIRED,
        PT_NO_SPACES_ALLOWED,
        PT_ONE_SPACE_REQUIRED,
        PT_NODE_NOT_FOUND,
        PT_VALUE_OUT_OF_RANGE,
        PT_PROCESS_MUST_BE_ELEVATED,
        PT_TOKEN_POLICY_NOT_VALID_FOR_ACTIVATED_DOMAIN,
        PT_DEFAULT_SYSTEM_POLICY_ALREADY_SET,
        PT_TIMEOUT,
        PT_CPTLOG_WRITE_TO_EVENT_LOG,
        PT_SHIPPING_COPY,
        PT_EVALUATION_COPY,
        PT_BAD_COPY,
        PT_INTERNAL_COPY,
        /// <summary>
        /// Values 54 to 254 have no member in this low band, so Enum.ToString on them returns the
        /// bare number.
        /// </summary>
        PT_UNKNOWN = 255,

        // Add edge sensor BIOS return types, start at  0x0100 0001
        PT_BIOS_COMMAND_COMPLETED_SUCCESSFULLY = 0, // Special case
        /// <summary>
        /// Each BIOS code is 0x01000000 (16777216) plus the raw code shown at the line end: raw 1
        /// gives 16777217 and raw 41 gives 16777257. The success case above is 0 instead, the same
        /// value as PT_OK, so a zero result cannot be told apart from PT_OK and may format as
        /// either name.
        /// </summary>
        PT_BIOS_DATA_PENDING = 16777217,   // 1,
        PT_BIOS_INVALID_SIGNATURE = 16777218,  // 2,
        PT_BIOS_INVALID_COMMAND_VALUE = 16777219,  // 3,
        PT_BIOS_INVALID_COMMAND_TYPE = 16777220,   // 4,
        PT_BIOS_INVALID_DATA_SIZE = 16777221,  // 5,
        PT_BIOS_INVALID_COMMAND_PARAM = 16777222,  // 6,
        PT_BIOS_SECURE_ENCRYPTED_REQUIRED = 16777223,  // 7,
        PT_BIOS_NO_SECURE_SESSION_ESTABLISHED = 16777224,  // 8,
        PT_BIOS_SECURE_SESSION_ALREADY_ESTABLISHED = 16777225,  // 9,
        PT_BIOS_SECURE_SESSION_FAILED = 16777226,  // 10,
        PT_BIOS_AUTH_FAILED = 16777227,    // 11,
        PT_BIOS_INVALID_USER_NAME = 16777228,  // 12,
        PT_BIOS_HARDWARE_ERROR = 16777229,  // 13,
        PT_BIOS_INVALID_ADMIN_PASSWORD = 16777230,  // 14,
        PT_BIOS_INVALID_NUMBER_BYTES_TO_OR_FROM_FLASH = 16777231,  // 15,
        PT_BIOS_FLASH_INVALID_OFFSET_READ_OR_WRITE = 16777232,  // 16,
        PT_BIOS_FLASH_INVALID_INTERFACE_VERSION = 16777233,  // 17,
        PT_BIOS_FLASH_INVALID_CHECKSUM = 16777234,  // 18,
        PT_BIOS_FLASH_IN_PROGRESS = 16777235,  // 19,
        PT_BIOS_FLASH_IN_PROGRESS_NOT_SET = 16777236,  // 20,
        /// <summary>
        /// Raw codes 21 to 27 and 29 to 31 have no member, so values such as 16777237 (16777216 +
        /// 21) stay unnamed.
        /// </summary>
        PT_BIOS_OTHER_ERROR = 16777244,  // 28,
        PT_BIOS_THEFT_RECOVERY_KEY_ACTIVATED = 16777248,   // 32,
        PT_BIOS_THEFT_RECOVERY_KEY_INVALID = 16777249, // 33,
        PT_BIOS_THEFT_RECOVERY_RETRY_COUNT_EXCEEDED = 16777250,    // 34,
        PT_BIOS_THEFT_RECOVERY_KEY_DOES_NOT_MATCH = 16777251,  // 35,
        PT_BIOS_USER_EXIST = 16777252,  // 36,
        PT_BIOS_USER_NOT_PRESENT = 16777253,  // 37,
        PT_BIOS_AUTH_NEXT_POLICY_NOT_SET = 16777254,    //38,
        PT_BIOS_DOMAIN_NOT_ENABLED = 16777255,        //39 
	    PT_BIOS_ADMIN_PASSWORD_VIOLATES_POLICY = 16777256, // 40
        PT_BIOS_PASSWORD_NOT_VALID = 16777257, // 41
        /// <summary>
        /// Members need not be in numeric order: raw 255 (16777471) is listed before raw 254
        /// (16777470), and enum lookups go by value, not position.
        /// </summary>
        PT_BIOS_ERROR_NON_BIOS_ERROR = 16777471, // 255
        PT_BIOS_UNABLE_TO_GET_CURRENT_SESSION_KEYS = 16777470, // 254

        PT_JSC_NO_READERS_AVAILABLE = 33554532,
        PT_JSC_UNKNOWN_ERROR = 33554533,
        PT_JSC_FAILED_GET_CONTEXT = 33554534,
        PT_JSC_NO_ENOUGH_STORAGE = 33554535,
        PT_JSC_INPUT_PARM_NO_SUPPORTED = 33554536,
        PT_JSC_INVALID_ECMD_CMD = 33554537,
        PT_JSC_UNABLE_TO_ACCESS_AI = 33554538,
        PT_JSC_FAILED_GET_CARD_NAME = 33554539,
        PT_JSC_INVALID_OUTPUT_PARAMETER = 33554540,
        PT_JSC_FAILED_GET_NO_PIN_TRIES = 33554541,
        PT_JSC_NO_CARD_FOUND = 33554542,
        PT_JSC_FAILED_GET_CARD_STATE = 33554543,
        PT_JSC_NO_READER_FOUND = 33554544,
        PT_JSC_FAILED_INITIALIZE_CARD = 33554545,
        PT_JSC_INVALID_XML_FORMAT = 33554546,
        PT_JSC_INVALID_INPUT_TYPE = 33554547,
        PT_JSC_FAILED_UPDATE_CARD_NAME = 33554548,
        PT_JSC_FAILED_UPDATE_CARD_PIN = 33554549,
        PT_JSC_FAILED_SET_CARD_IDENTITY = 33554550,
        PT_JSC_INVALID_PIN_SYNTAX = 33554551,
        PT_JSC_CARD_NOT_INITIALIZED = 33554552,
        PT_JSC_CARD_IS_NOT_BLANK = 33554553,
        /// <summary>
        /// The card codes run one apart from 33554532 up to 33554553, then skip 33554554 to
        /// 33554559 and resume here at 33554560.
        /// </summary>
        PT_JSC_JAVA_CARD_NOT_SUPPORTED = 33554560,
        PT_JSC_INVALID_IDENTITY_SIZE = 33554561,
        PT_JSC_FAILED_GET_CARD_IDENTITY = 33554562,
        PT_JSC_INVALID_READER_NAME = 33554563,
        PT_JSC_IDENTITY_EXISTS = 33554564,

        PT_UNEXPECTED = 2164260863,
        PT_NOTIMPL = 2164195329,
        PT_INVALIDARG = 2164195415,
        PT_ACCESSDENIED = 2164195333,

        /// <summary>
        /// The LSA codes run from 2180972545 to 2180972550, then PT_LSA_ERROR_UNKNOWN_ERROR jumps
        /// to 2181038079, the largest value in the enum and still within uint range.
        /// </summary>
        PT_LSA_ERROR_KEYBOARD_LAYOUT_NOT_SUPPORTED = 2180972545,
        PT_LSA_ERROR_KEYBOARD_LAYOUT_UNKNOWN = 2180972546,
        PT_LSA_ERROR_PASSWORD_INVALID = 2180972547,
        PT_LSA_ERROR_NULL_KEYBOARD_LAYOUT_POINTER = 2180972548,
        PT_LSA_ERROR_USERNAME_NULL = 2180972549,
        PT_LSA_ERROR_EXCEPTION = 2180972550,
        PT_LSA_ERROR_UNKNOWN_ERROR = 2181038079
    }

    /// <summary>
    /// ComVisible(false) keeps the enum out of a type library exported for COM even when the
    /// assembly itself is COM-visible. The members are ordinals 0 to 6 in declaration order, so
    /// inserting a member shifts every later value.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enProtectToolsInterfaces : int
    {
        IPTDomainActivator = 0,
        IPTDomainPolicyManager,
        IPTDomainTokenConfigurator,
        IPTPlugin,
        IPTConfigUI,
        IPTBackupRestore,
        IPTTokenConfigManager
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enKeyboardNodes : int
    {
        HP_KeyboardLayouts = 0,
        Layout,
        Text,
        Name,
        Char,
        VK,
        SC,
        Shift,
        Uni,
        UV
    }

    /// <summary>
    /// Only the first member has an explicit value, so each number is the member's position, 0 to
    /// 92. For example, TCM_GetCapabilitiesOutput is 68 here but 0 in enRootNodes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enNodes : int
    {
        DataPassing = 0,
        Severity,
        Message,
        ModuleName,
        Action,
        SystemCapabilities,
        Capability,
        State,
        Name,
        FullName,
        Type,
        Status,
        SARMOverride,
        ActivationState,
        SystemPolicy,
        SeamlessSignOnPolicy,
        OneStepLogonPolicy,
        Domains,
        Domain,
        TokenSupport,
        MaxPublicKeySize,
        Tokens,
        Token,
        Command,
        Data,
        NewAuthData,
        KeyboardLayout,
        OldAuthData,
        SymmetricKey,
        Payload,
        PublicKey,
        DomainPolicy,
        SpareKeyPolicy,
        SpareKeyData,
        TokenPolicy,
        UserPolicy,
        User,
        UserID,
        SID,
        NTDomain,
        NTDomainRole,
        Version,
        WindowHandle,
        MultiFactorRule,
        DA_GetAllInfoOutput,
        DA_SetUserInput,
        DPM_GetAllPoliciesOutput,
        DA_ActivateDomain,
        DPM_GetCapabilitiesOutput,
        DPM_SetAllPoliciesInput,
        DTC_GetUserSpecificDataInput,
        DTC_GetUserSpecificDataOutput,
        DTC_GetUserTokensOutput,
        DTC_SetUserInput,
        HPM_GetInput,
        HPM_GetOutput,
        HPM_SetInput,
        HS_ActivatePageInput,
        HS_GetAuthStatusOutput,
        HS_GetHostCapabilitiesOutput,
        HS_GetHostSettingsOutput,
        HS_GetHostStatusOutput,
        HS_SendDesktopNotificationInput,
        HS_SetHostSettingsInput,
        PTPlugin_GetExOutput,
        PTPlugin_GetEx_MasterOutput,
        TCM_GetTokenStatusInput,
        TCM_GetTokenStatusOutput,
        TCM_GetCapabilitiesOutput,
        TCM_SetUserInput,
        Policy,
        PolicyType,
        SensorSecurityMode,
        CLSID,
        AuthNext,
        Value,
        Pwd,
        WindowsRole,
        BIOSRole,
        AuthStatus,
        ID,
        Valid,
        HS_GetValidateTokenInput,
        HS_GetValidateTokenOutput,
        CardReaderName,
        Supported_Interfaces,
        IPTDomainActivator_Interfaces,
        Interface,
        Interfaces,
        IPTTokenConfigManager_Interfaces,
        LogonCredentials,
        HPSpareKeyState,
        DomainInformation
    }

    /// <summary>
    /// Holds a subset of request and response names in a different order, numbered 0 to 24.
    /// DPM_SetTokenPolicyInput and DPM_SetDomainPolicyInput appear only here and DA_ActivateDomain
    /// only in enNodes, so an Enum.Parse by name from one enum into the other fails for those.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enRootNodes : int
    {
        TCM_GetCapabilitiesOutput = 0,
        PTPlugin_GetExOutput,
        PTPlugin_GetEx_MasterOutput,
        HS_SetHostSettingsInput,
        HS_SendDesktopNotificationInput,
        HS_GetHostStatusOutput,
        HS_GetHostSettingsOutput,
        HS_GetHostCapabilitiesOutput,
        HS_GetAuthStatusOutput,
        HS_ActivatePageInput,
        HPM_SetInput, 
        HPM_GetOutput, 
        HPM_GetInput, 
        DTC_SetUserInput, 
        DTC_GetUserTokensOutput,
        DTC_GetUserSpecificDataOutput,
        DTC_GetUserSpecificDataInput,
        DPM_SetTokenPolicyInput, 
        DPM_SetDomainPolicyInput, 
        DPM_SetAllPoliciesInput, 
        DPM_GetCapabilitiesOutput, 
        DPM_GetAllPoliciesOutput, 
        DA_SetUserInput, 
        TCM_SetUserInput,
        DA_GetAllInfoOutput
    };

#pragma warning disable 0618 // ignore the obsolete warning
    [System.Runtime.InteropServices.ComVisible(false)]
    [Obsolete("DEPRECATED. Use enTokenNameValue instead.")]
    public enum enTokenName
    {
        Password,
        Fingerprint,
        JavaCard
    };
#pragma warning restore 0618

    [System.Runtime.InteropServices.ComVisible(false)]
    [Obsolete("DEPRECATED. Use enStatusValueToSet .")]
    public enum enStatusCommand
    {
        Enable,
        Disable
    };

    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enXmlEscape
    {
        None,
        CData,
        Ampersand
    }

    /// <summary>
    /// Its only member NA is 0, which is also default(enHexValue); any other number cast to this
    /// type is accepted but has no name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enHexValue
    {
        NA = 0
    }

    /// <summary>
    /// In enUserType, enYesNoType and enNtDomainRoleValue, the 0 member is a real answer (NonAdmin,
    /// Yes, Domain) and Invalid is 2. A zero-initialised field therefore reads as a valid choice
    /// rather than Invalid.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enUserType
    {
        NonAdmin = 0,
        Admin,
        Invalid
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enYesNoType
    {
        Yes = 0,
        No,
        Invalid
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enNtDomainRoleValue
    {
        Domain = 0,
        Standalone,
        Invalid
    }

    /// <summary>
    /// The member names match Windows virtual-key names, but their values are only positions 0 to
    /// 3, not virtual-key codes. VK_MENU is 3 here while the Windows code is 0x12, so a key code
    /// must not be compared with these numerically.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enShiftStatesNotSupported
    {
        VK_OEM_8 = 0,
        VK_HANGUL,
        VK_KANA,
        VK_MENU
    }

    /// <summary>
    /// Text and Name are spelled as in enKeyboardNodes but numbered the other way round: Name is 2
    /// and Text is 3 here, while there Text is 2 and Name is 3.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enSupportedKeyboardNodes
    {
        PTSupportedKeyboards = 0,
        KeyboardLayout,
        Name,
        Text
    }

    /// <summary>
    /// The standard levels run from 0 to 4. The custom levels start at 99, so Critical is 100 and
    /// User is 101, both numerically above NoLogging and Error.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enLogLevel
    {
        // Standard Levels
        TraceIn = 0,
        TraceOut,
        Information,
        Warning,
        Error,
        // End Standard Levels
        // Custom Levels
        NoLogging = 99,
        Critical,
        User
        // End Custom Levels
    };

    /// <summary>
    /// Values count straight up from 0 to 10; the Root, Level 1 and Level 2 groupings in the
    /// comments are not encoded in the numbers.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enNodeLogName
    {
        // Root
        ApplicationName = 0,
        // Level 1
        Identity,
        SubIdentity,
        TimeStamp,
        Process,
        User,
        Message,
        // Level 2
        LogEntry,
        LogLevel,
        LogFile,
        ThreadId
    }

    /// <summary>
    /// TextFile is 0 and so is the default; XmlFileThreadSafe is 3.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enLogType
    {
        TextFile = 0,
        XmlFile,
        EventLog,
        XmlFileThreadSafe
    };

    /// <summary>
    /// None is 0, so default(enLogEncryptionType) selects no encryption; Symmetric is 1 and
    /// Asymetric is 2.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enLogEncryptionType
    {
        None = 0,
        Symmetric,
        Asymetric
    }

 } // namespace
