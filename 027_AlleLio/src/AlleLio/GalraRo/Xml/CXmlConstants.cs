using System;
using System.Runtime.InteropServices;

// Public definitions of XmlConstants
namespace AlleLio.GalraRo.Xml
{
    // DEPRECATED. For backward compatibility!      
    [ComVisibleAttribute(false)]
    public enum enZeroOneValue : uint {
        /// <summary>
        /// Members take the implicit values 0 and 1, so inserting a member above One shifts its
        /// value for any caller that stores or compares the number.
        /// </summary>
        Zero,
        One
    };

    /// <summary>
    /// Command indicating what type of activation state command.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enActivationStateCommand
    {
        /// <summary>
        /// Values count up from 0 in declared order, so new commands go at the end to keep existing
        /// numbers stable.
        /// </summary>
        AddUser = 0, RemoveUser, EditUser
    }

    /// <summary>
    /// Value indicating system's activation state.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enActivationStateValue
    {
        /// <summary>
        /// Activated is 0, so a default-initialized field of this type reads as Activated rather
        /// than as an unset state.
        /// </summary>
        Activated= 0, Deactivated, ActivationInProgress, DeactivationInProgress
    }

    /// <summary>
    /// Specifies the type of capability
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enCapabilityNameValue
    {
        /// <summary>
        /// Values are positional from AuthNext = 0; reordering or inserting renumbers every later
        /// capability.
        /// </summary>
        AuthNext = 0, SARM, CVH, FVE, K1K2, PBALegacyTPM, PBALegacyJavaCard, Password, Fingerprint, JavaCard, 
        /// <summary>
        /// These members continue the sequence from the line above, so
        /// DisplaySetupPasswordAsBIOSAdminPassword is 10 and UnicodeBIOSAdminPassword is 12.
        /// </summary>
        DisplaySetupPasswordAsBIOSAdminPassword, PublicWMIPTFormat, UnicodeBIOSAdminPassword
    }

    /// <summary>
    /// Name of the authentication token
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enDaSetUserTokenName
    {
        /// <summary>
        /// Password is the only member, so any other token name cannot be expressed with this type.
        /// </summary>
        Password = 0
    }

    /// <summary>
    /// Specifies the method used in passing data between IPT and plugin.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enDataPassingValue
    {
        /// <summary>
        /// PushCredentials is 0 and is what a default value of this type means.
        /// </summary>
        PushCredentials = 0, PushNoCredentials, PullUserSpecificData, PushUserSpecificData
    }

    /// <summary>
    /// Type of domain
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enDomainType {
        /// <summary>
        /// PreBoot is 0 and Runtime is 1.
        /// </summary>
        PreBoot = 0, Runtime
    };

    /// <summary>
    /// Value used for report if a value is "N/A" in the XML.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enHexValue {
        /// <summary>
        /// NA is the only member and equals 0, so a zero read through this type is
        /// indistinguishable from N/A.
        /// </summary>
        NA = 0
    };

    /// <summary>
    /// Name of the host settings.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enHostSettingsNameValue
    {
        /// <summary>
        /// Values are written out explicitly, so a new setting needs its own number and must not
        /// reuse 0 to 3.
        /// </summary>
        ShowPTBARRestoreWelcome = 0, ShowPTBARBackupWelcome = 1, DesktopNotification = 2, LegacyPasswordScancodeFilter = 3
    }

    /// <summary>
    /// Name of the host status.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enHostStatusNameValue
    {
        /// <summary>
        /// Values are explicit, so HostRunning stays 0 and HostTrayIconRunning stays 1 even if
        /// members are reordered.
        /// </summary>
        HostRunning = 0, HostTrayIconRunning = 1
    }

    /// <summary>
    /// Keyboard Nodes
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enKeyboardNodes
    {
        /// <summary>
        /// Members double as XML node names; only HP_KeyboardLayouts is pinned to 0, the rest
        /// follow in declared order.
        /// </summary>
        HP_KeyboardLayouts = 0, Layout, Text, Name, Char, VK, SC, Shift, Uni, UV
    }

    /// <summary>
    /// Specifies the logical operation, AND or OR, to apply to results of checking auth statuses of all tokens in MFR
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enMultiFactorRuleValue
    {
        /// <summary>
        /// OR is 0, so an uninitialized rule means OR; Invalid is 2 and sits last as the
        /// out-of-range marker.
        /// </summary>
        OR  = 0, AND, Invalid
    }

    /// <summary>
    /// Name of the node
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enNodes
    {
        /// <summary>
        /// No value is pinned, so DataPassing is 0 and every member's number depends on its
        /// position in this list; append new nodes at the end.
        /// </summary>
        DataPassing, Severity, Message, ModuleName, Action, SystemCapabilities, Capability, State, 
        Name, FullName, Type, Status, SARMOverride, ActivationState, SystemPolicy, SeamlessSignOnPolicy, 
        OneStepLogonPolicy, Domains, Domain, TokenSupport, MaxPublicKeySize, Tokens, Token, Command, 
        Data, NewAuthData, KeyboardLayout, OldAuthData, SymmetricKey, Payload, PublicKey, DomainPolicy, 
        SpareKeyPolicy, SpareKeyData, TokenPolicy, UserPolicy, User, UserID, SID, NTDomain, NTDomainRole, 
        Version, WindowHandle, MultiFactorRule, DA_GetAllInfoOutput, DA_SetUserInput, DPM_GetAllPoliciesOutput, 
        DA_ActivateDomain, DPM_GetCapabilitiesOutput, DPM_SetAllPoliciesInput, DTC_GetUserSpecificDataInput, 
        DTC_GetUserSpecificDataOutput, DTC_GetUserTokensOutput, DTC_SetUserInput, HPM_GetInput, HPM_GetOutput, 
        HPM_SetInput, HS_ActivatePageInput, HS_GetAuthStatusOutput, HS_GetHostCapabilitiesOutput, 
        HS_GetHostSettingsOutput, HS_GetHostStatusOutput, HS_SendDesktopNotificationInput, HS_SetHostSettingsInput, 
        PTPlugin_GetExOutput, PTPlugin_GetEx_MasterOutput, TCM_GetTokenStatusInput, TCM_GetTokenStatusOutput, 
        TCM_GetCapabilitiesOutput, TCM_SetUserInput, Policy, PolicyType, SensorSecurityMode, CLSID, 
        AuthNext, Value, Pwd, WindowsRole, BIOSRole, AuthStatus, ID, Valid, HS_GetValidateTokenInput, 
        HS_GetValidateTokenOutput, CardReaderName, Supported_Interfaces, IPTDomainActivator_Interfaces, 
        Interface, Interfaces, IPTTokenConfigManager_Interfaces, LogonCredentials, 
        HPSpareKeyState, DomainInformation
    }

    /// <summary>
    /// Specifies the collection of security roles in the drop menu of SIMBA NTDomain pages.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enNtDomainRoleValue
    {
        /// <summary>
        /// Invalid is 2 and follows the real roles; new roles placed before it renumber Invalid.
        /// </summary>
        Domain = 0, Standalone, Invalid
    }

    /// <summary>
    /// Specifies the constant value of number of fingers
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enNumberOfFingersValue : uint
    {
        /// <summary>
        /// Values match the finger count, One = 1 through Ten = 10; Invalid = 0xFFFF lies outside
        /// that range.
        /// </summary>
        One = 1, Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Invalid = 0xFFFF
    }

    /// <summary>
    /// Name of the protect tools interfaces
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enProtectToolsInterfaces
    {
        /// <summary>
        /// IPTDomainActivator is 0 and the rest follow in declared order up to
        /// IPTTokenConfigManager = 6.
        /// </summary>
        IPTDomainActivator = 0,
        IPTDomainPolicyManager,
        IPTDomainTokenConfigurator,
        IPTPlugin,
        IPTConfigUI,
        IPTBackupRestore,
        IPTTokenConfigManager
    }

    /// <summary>
    /// Specifies the constant value of required or not required
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enRequiredValue
    {
        /// <summary>
        /// Required is 0, so a default value means Required.
        /// </summary>
        Required = 0, NotRequired
    }
    /// <summary>
    /// Name of the root nodes
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enRootNodes
    {
        /// <summary>
        /// The order here differs from enNodes, so a root's number in this enum does not match its
        /// number there; map by name, not by value.
        /// </summary>
        TCM_GetCapabilitiesOutput = 0, PTPlugin_GetExOutput, PTPlugin_GetEx_MasterOutput, HS_SetHostSettingsInput, 
        HS_SendDesktopNotificationInput, HS_GetHostStatusOutput, HS_GetHostSettingsOutput, HS_GetHostCapabilitiesOutput, 
        HS_GetAuthStatusOutput, HS_ActivatePageInput, HPM_SetInput, HPM_GetOutput, HPM_GetInput, DTC_SetUserInput, 
        DTC_GetUserTokensOutput, DTC_GetUserSpecificDataOutput, DTC_GetUserSpecificDataInput, DPM_SetTokenPolicyInput, 
        DPM_SetDomainPolicyInput, DPM_SetAllPoliciesInput, DPM_GetCapabilitiesOutput, DPM_GetAllPoliciesOutput, 
        DA_SetUserInput, TCM_SetUserInput, DA_GetAllInfoOutput
    }

    /// <summary>
    /// Specifies the constant value of Enabled or Disabled or N/A
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enSarmOverrideValue
    {
        /// <summary>
        /// NA is 2, after the two real states.
        /// </summary>
        Enabled = 0, Disabled, NA
    }

    /// <summary>
    /// Specifies the contant value of sensor security mode
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enSensorSecurityModeValue
    {
        /// <summary>
        /// Supported is 0 and Secure is 5; values depend only on declared order.
        /// </summary>
        Supported = 0, NotSupported, NotPresent, Multiple, NonSecure, Secure
    }

    /// <summary>
    /// Values follow declared order, so VK_OEM_8 is 0 and VK_MENU is 3.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enShiftStatesNotSupported
    {
        /// <summary>
        /// Names match Windows virtual-key constants but the numbers are list positions, not the
        /// key codes.
        /// </summary>
        VK_OEM_8 = 0, VK_HANGUL, VK_KANA, VK_MENU
    }

    /// <summary>
    /// Command indicating what status to set
    /// </summary>
    /// 
    [Obsolete("DEPRECATED. Use enStatusValueToSet .")]
    [ComVisibleAttribute(false)]
    public enum enStatusCommand
    {
        /// <summary>
        /// Enable is 0 and Disable is 1, the same numbers as in enStatusValueToSet.
        /// </summary>
        Enable = 0, Disable
    }

    /// <summary>
    /// Value indicating enabled or disabled
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enStatusValue
    {
        /// <summary>
        /// Enabled is 0, so a default value reads as Enabled; Invalid is 2.
        /// </summary>
        Enabled = 0, Disabled, Invalid
    }

    /// <summary>
    /// Command to enable or disable a PT-EMBASSY feature.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enStatusValueToSet
    {
        /// <summary>
        /// Enable and Disable keep the numbers of the obsolete enStatusCommand, so a stored value
        /// means the same under either type.
        /// </summary>
        Enable = 0, Disable, Invalid
    }

    /// <summary>
    /// PTSupportedKeyboards is 0 and the rest follow in declared order.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enSupportedKeyboardNodes
    {
        /// <summary>
        /// Name and Text have different values here than in enKeyboardNodes, so convert between the
        /// two by name.
        /// </summary>
        PTSupportedKeyboards, KeyboardLayout, Name, Text
    }

    /// <summary>
    /// Specifies the constant value of Supported or NotSupported
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enSupportedValue
    {
        /// <summary>
        /// Supported is 0, matching enSensorSecurityModeValue.Supported.
        /// </summary>
        Supported = 0, NotSupported
    }

    /// <summary>
    /// Specifies the result of verification.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enTokenAuthStatusValue
    {
        /// <summary>
        /// Passed is 0, so a default value of this type reads as a passed check.
        /// </summary>
        Passed = 0, Failed, SARMRecovered
    };

    /// <summary>
    /// Specifies the command for Configure token management
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enTokenCommandValue
    {
        /// <summary>
        /// Invalid is 4 and comes last, after the real commands.
        /// </summary>
        Configure = 0, Remove, Change, Reset, Invalid
    }

    /// <summary>
    /// Name of the authentication token
    /// </summary>
    /// 
    [Obsolete("DEPRECATED. Use enTokenNameValue instead.")]
    [ComVisibleAttribute(false)]
    public enum enTokenName
    {
        /// <summary>
        /// Password, Fingerprint and JavaCard keep the numbers 0 to 2 that they have in
        /// enTokenNameValue.
        /// </summary>
        Password = 0, Fingerprint, JavaCard
    }

    /// <summary>
    /// Specifies the name of the authentication token.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enTokenNameValue : uint
    {
        /// <summary>
        /// SpareKey is 4 and Invalid is pinned to 0xFFFF, so adding token names before Invalid does
        /// not change its value.
        /// </summary>
        Password = 0, Fingerprint, JavaCard, SmartCard, SpareKey, Invalid = 0xFFFF
    }

    /// <summary>
    /// Specifies the constant value of Configured or NotConfigured or Invalid
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enTokenStateValue
    {
        /// <summary>
        /// Configured is 0, so a default value of this type means Configured.
        /// </summary>
        Configured = 0, NotConfigured, Invalid
    }

    /// <summary>
    /// Specifies the name of the user node
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enUserNode
    {
        /// <summary>
        /// Values follow declared order from User = 0; these numbers differ from the same names in
        /// enNodes.
        /// </summary>
        User = 0, UserID, SID, Name, NTDomain, NTDomainRole, BIOSRole, WindowsRole, FullName, LogonCredentials, Payload
    }

    /// <summary>
    /// Value indicating the type of user
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enUserType
    {
        /// <summary>
        /// NonAdmin is 0, so a default value is the lower privilege; Invalid is 2.
        /// </summary>
        NonAdmin = 0, Admin, Invalid
    }

    /// <summary>
    /// Value indicating yes or no
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enYesNoType
    {
        /// <summary>
        /// Yes is 0 and No is 1, the reverse of the usual boolean mapping, so don't cast these to
        /// or from bool.
        /// </summary>
        Yes = 0, No, Invalid
    }

    /// <summary>
    /// Contants used in manipulating or reading an XML.
    /// </summary>
    [ComVisibleAttribute(false)]
    public static class CXmlConstants
    {
        /// <summary>
        /// Defines "schemas-hp-com.ProtectTools.PluginTemplate"
        /// </summary>
        public const string sNameSpaceUri = "schemas-hp-com.ProtectTools.PluginTemplate";
        /// <summary>
        /// Defines "xmlns"
        /// </summary>
        public const string sXmlns = "xmlns";
        /// <summary>
        /// Defines "pt"
        /// </summary>
        public const string sDefaultNamespacePrefix = "pt";
        /// <summary>
        /// Defines the "1.0" XML version string.
        /// </summary>
        public const string sVersion = "1.0";
        /// <summary>
        /// Defines "/" character.
        /// </summary>
        public const string sForwardSlash = "/";
        /// <summary>
        /// Defines "//" characters.
        /// </summary>
        public const string sDoubleForwardSlash = "//";
        /// <summary>
        /// Defines "[" character.
        /// </summary>
        public const string sLeftSquareBracket = "[";
        /// <summary>
        /// Defines "]" character.
        /// </summary>
        public const string sRightSquareBracket = "]";
        /// <summary>
        /// Defines "=\"" characters.
        /// </summary>
        public const string sEqual = "=\"";
        /// <summary>
        /// Defines "NA" string.
        /// </summary>
        public const string sNotApplicable = "NA";
        /// <summary>
        /// Defines "utf-8" encoding.
        /// </summary>
        public const string sDefaultEncoding = "utf-8";        
    }

}
