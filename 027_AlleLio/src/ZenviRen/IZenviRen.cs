using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZenviRen
{
    /// <summary>
    /// Interface exposed by Host Services to get and set data.
    /// </summary>
    [Guid("17DF4B3F-7814-4A90-9A93-69AEB2EFDA65")]
    public interface IZenviRen
    {
        /// <summary>
        /// Gets data from Host Services.
        /// </summary>
        /// <param name="eCommand">Command to execute.</param>
        /// <param name="ovarInput">Input data.</param>
        /// <param name="ovarOutput">Output data.</param>
        /// <param name="iResult">Result code.</param>
        /// <param name="pbstrError">Error message.</param>
        /// <param name="ovarReserved">Reserved.</param>
        /// <param name="opvarReserved">Reserved.</param>
        /// <returns>Status code.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        int Get(enHS_GET_CMD eCommand, object ovarInput, out object ovarOutput, out int iResult, out string pbstrError, object ovarReserved, out object opvarReserved);

        /// <summary>
        /// Sets data in Host Services.
        /// </summary>
        /// <param name="eCommand">Command to execute.</param>
        /// <param name="ovarInput">Input data.</param>
        /// <param name="ovarOutput">Output data.</param>
        /// <param name="iResult">Result code.</param>
        /// <param name="pbstrError">Error message.</param>
        /// <param name="ovarReserved">Reserved.</param>
        /// <param name="opvarReserved">Reserved.</param>
        /// <returns>Status code.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        int Set(enHS_SET_CMD eCommand, object ovarInput, out object ovarOutput, out int iResult, out string pbstrError, object ovarReserved, out object opvarReserved);
    }

    /// <summary>
    /// Status codes returned from Host Services
    /// </summary>
    public enum enHS_RETURN_CODES : uint
    {
        /// <summary>
        /// OK
        /// </summary>
        PT_OK=0,

        /// <summary>
        /// FALSE
        /// </summary>
        PT_FALSE,

        /// <summary>
        /// Invalid Command
        /// </summary>
        PT_INVALID_COMMAND,

        /// <summary>
        /// Access Denied
        /// </summary>
        PT_ACCESS_DENIED,

        /// <summary>
        /// Invalid domain name
        /// </summary>
        PT_DOMAIN_MUST_BE_ENABLED_FIRST,

        /// <summary>
        /// Process is not signed by IXVEVO
        /// </summary>
        PT_PROCESS_NOT_HP_SIGNED,

        /// <summary>
        /// Java Card is not present
        /// </summary>
        PT_JC_NOT_PRESENT,

        /// <summary>
        /// Invalid Token name
        /// </summary>
        PT_INVALID_TOKEN_NAME,

        /// <summary>
        /// Invalid domain name
        /// </summary>
        PT_INVALID_DOMAIN_NAME,

        /// <summary>
        /// User already exist
        /// </summary>
        PT_USER_ALREADY_EXIST,

        /// <summary>
        /// Activation is already in progress
        /// </summary>
        PT_ACTIVATION_IN_PROGRESS,

        /// <summary>
        /// Invalid MFR Rule
        /// </summary>
        PT_INVALID_MFR_RULE,

        /// <summary>
        /// Invalid XML
        /// </summary>
        PT_INVALID_XML,

        /// <summary>
        /// AuthStatus for the current domain
        /// </summary>
        PT_NO_AUTH_STATUS_DOMAIN,

        /// <summary>
        /// Back button pressed in PTWizard
        /// </summary>
        PT_WIZ_BACK_BUTTON_PRESSED,

        /// <summary>
        /// Next button pressed in PTWizard
        /// </summary>
        PT_WIZ_NEXT_BUTTON_PRESSED,

        /// <summary>
        /// Cancel button pressed in PTWizard
        /// </summary>
        PT_WIZ_CANCEL_BUTTON_PRESSED,

        /// <summary>
        /// Process is not signed by IXVEVO
        /// </summary>
        PT_INVALID_HP_SIGNATURE,

        /// <summary>
        /// Exception while calling method
        /// </summary>
        PT_EXCEPTION,

        /// <summary>
        /// eGET_HOST_STATUS call failed
        /// </summary>
        PT_GET_HOST_STATUS_FAILED,

        /// <summary>
        /// eGET_ALL_PLUGIN_INTERFACES call failed
        /// </summary>
        PT_GET_ALL_PLUGIN_INTERFACES_FAILED,

        /// <summary>
        /// eGET_HOST_CAPABILITIES call failed
        /// </summary>
        PT_GET_HOST_CAPABILITIES_FAILED,

        /// <summary>
        /// eGET_HOST_SETTINGS call failed
        /// </summary>
        PT_GET_HOST_SETTINGS_FAILED,

        /// <summary>
        /// Unable to get current process info
        /// </summary>
        PT_GET_CURRENT_PROCESS_FAILED,

        /// <summary>
        /// Invalid parameter passed to method
        /// </summary>
        PT_INVALID_PARAMETER,

        /// <summary>
        /// Failed to verify users
        /// </summary>
        PT_AUTH_FAILED,

        /// <summary>
        /// Failed to verify users
        /// </summary>
        PT_AUTH_SUBSEQUENT_FAILED,

        /// <summary>
        /// No plugin installes. Only add new users was called
        /// </summary>
        PT_NO_PLUGIN_MODULES_FOUND,

        /// <summary>
        /// Object is NULL
        /// </summary>
        PT_NULL_OBJECT,

        /// <summary>
        /// No IPTDomainActivator found
        /// </summary>
        PT_NO_INTERFACE_FOUND,

        /// <summary>
        /// The card pin is not valid.
        /// </summary>
        PT_JAVACARD_PIN_NOT_VALID = PT_NO_INTERFACE_FOUND,

        /// <summary>
        /// Overloaded error code
        /// </summary>
        PT_ERROR_JAVA_CARD_MODULE_NOT_ACCESSIBLE,

        /// <summary>
        /// Domain policy not set
        /// </summary>
        PT_DOMAIN_POLICY_NOT_SET,

        /// <summary>
        /// Token policy not set
        /// </summary>
        PT_TOKEN_POLICY_NOT_SET,

        /// <summary>
        /// Selected user does not exist
        /// </summary>
        PT_USER_DOES_NOT_EXIST,

        /// <summary>
        /// Cannot perform actction in the current state.
        /// </summary>
        PT_DEACTIVATION_IN_PROGRESS,

        /// <summary>
        /// The command is not supported in the current domain.
        /// </summary>
        PT_COMMAND_NOT_SUPPORTED,

        /// <summary>
        /// The entered password is too short.
        /// </summary>
        PT_PASSWORD_TOO_SHORT,

        /// <summary>
        /// The entered password must contain at least one symbol specified by password policy.
        /// </summary>
        PT_ONE_SYMBOL_REQUIRED,

        /// <summary>
        /// The entered password must contain at least one number specified by password policy.
        /// </summary>
        PT_ONE_NUMBER_REQUIRED,

        /// <summary>
        /// The entered password must contain at least one uppercase letter specified by password policy.
        /// </summary>
        PT_ONE_UPPER_REQUIRED,

        /// <summary>
        /// The entered password must contain at least one lowercase letter specified by password policy.
        /// </summary>
        PT_ONE_LOWER_REQUIRED,

        /// <summary>
        /// The entered password must not contain any spaces.
        /// </summary>
        PT_NO_SPACES_ALLOWED,

        /// <summary>
        /// The entered password must contain at least one space.
        /// </summary>
        PT_ONE_SPACE_REQUIRED,

        /// <summary>
        /// Node not found in XML data passed in
        /// </summary>
        PT_NODE_NOT_FOUND,

        /// <summary>
        /// The value in XML data passed in is out of range
        /// </summary>
        PT_VALUE_OUT_OF_RANGE,

        /// <summary>
        /// The process must be running in elevated mode to perform action.
        /// </summary>
        PT_PROCESS_MUST_BE_ELEVATED,

        /// <summary>
        /// Cannot turn on a token in a disabled domain.
        /// </summary>
        PT_TOKEN_POLICY_NOT_VALID_FOR_ACTIVATED_DOMAIN,

        /// <summary>
        /// When setting the default system policy or token policy, one or the other
        /// must be enabled. 
        /// </summary>
        PT_DEFAULT_SYSTEM_POLICY_ALREADY_SET,

        /// <summary>
        /// The command timed out.
        /// </summary>
        PT_TIMEOUT,

        /// <summary>
        /// The CPTLog did not write to the log file but instead wrote to the Event Log.
        /// </summary>
        PT_CPTLOG_WRITE_TO_EVENT_LOG,

        /// <summary>
        /// Shipping Copy of ProtectTools
        /// </summary>
        PT_SHIPPING_COPY,

        /// <summary>
        /// Evaluation Copy of ProtectTools
        /// </summary>
        PT_EVALUATION_COPY,

        /// <summary>
        /// Bad Copy of ProtectTools
        /// </summary>
        PT_BAD_COPY,

        /// <summary>
        /// Internal Copy of ProtectTools
        /// </summary>
        PT_INTERNAL_COPY,

        /// <summary>
        /// Unknown status code
        /// </summary>
        PT_UNKNOWN = 0xFF,



        // --------------------------------
        // BIOS Error Codes
        // --------------------------------

        /// <summary>
        /// BIOS Command Completed Successfully
        /// </summary>
        PT_BIOS_COMMAND_COMPLETED_SUCCESSFULLY = 0x00000000,

        /// <summary>
        ///  BIOS command is still being processed, data pending
        /// </summary>
        PT_BIOS_DATA_PENDING = 0x01000001,

        /// <summary>
        /// Invalid Signature        
        /// </summary>
        PT_BIOS_INVALID_SIGNATURE,

        /// <summary>
        /// Invalid Command Value
        /// </summary>
        PT_BIOS_INVALID_COMMAND_VALUE,

        /// <summary>
        /// Invalid Command Type
        /// </summary>
        PT_BIOS_INVALID_COMMAND_TYPE,

        /// <summary>
        /// Invalid Data Size
        /// </summary>
        PT_BIOS_INVALID_DATA_SIZE,

        /// <summary>
        /// Invalid Command Parameters
        /// </summary>
        PT_BIOS_INVALID_COMMAND_PARAM,

        /// <summary>
        /// Secure Session Required, but command not Encrypted
        /// </summary>
        PT_BIOS_SECURE_ENCRYPTED_REQUIRED,

        /// <summary>
        /// No Secure Session Established, but command encrypted
        /// </summary>
        PT_BIOS_NO_SECURE_SESSION_ESTABLISHED,

        /// <summary>
        /// Secure session already established
        /// </summary>
        PT_BIOS_SECURE_SESSION_ALREADY_ESTABLISHED,

        /// <summary>
        /// Failed to establish secure session
        /// </summary>
        PT_BIOS_SECURE_SESSION_FAILED,

        /// <summary>
        /// Failed BIOS authentication (Invalid admin password - OBSOLETE?)
        /// </summary>
        PT_BIOS_AUTH_FAILED,

        /// <summary>
        /// Invalid user name (No user name on Login Campaign)
        /// </summary>
        PT_BIOS_INVALID_USER_NAME,

        /// <summary>
        /// Hardware Error
        /// </summary>
        PT_BIOS_HARDWARE_ERROR,

        /// <summary>
        /// Invalid Administrator Password
        /// </summary>
        PT_BIOS_INVALID_ADMIN_PASSWORD,

        /// <summary>
        /// Invalid number of bytes to read from / write from flash
        /// </summary>
        PT_BIOS_INVALID_NUMBER_BYTES_TO_OR_FROM_FLASH,

        /// <summary>
        /// Flash Invalid Offset Read or Write
        /// </summary>
        PT_BIOS_FLASH_INVALID_OFFSET_READ_OR_WRITE,

        /// <summary>
        /// Invalid Interface Version
        /// </summary>
        PT_BIOS_FLASH_INVALID_INTERFACE_VERSION,

        /// <summary>
        /// Checksum on received data is not valid
        /// </summary>
        PT_BIOS_FLASH_INVALID_CHECKSUM,

        /// <summary>
        /// BIOS Flash Operation In Progress
        /// </summary>
        PT_BIOS_FLASH_IN_PROGRESS,

        /// <summary>
        /// BIOS Flash In Progress Flag Not Set for PTFlashSetDataChunk
        /// </summary>
        PT_BIOS_FLASH_IN_PROGRESS_NOT_SET,

        /// <summary>
        /// Other Error - Cannot determine why command failed
        /// </summary>
        PT_BIOS_OTHER_ERROR = 0x0100001C,

        /// <summary>
        /// Theft Recovery Key Activated
        /// </summary>
        PT_BIOS_THEFT_RECOVERY_KEY_ACTIVATED = 0x01000020,

        /// <summary>
        /// Theft Recovery Key Invalid
        /// </summary>
        PT_BIOS_THEFT_RECOVERY_KEY_INVALID,

        /// <summary>
        /// Theft Recovery Retry Count Exceeded
        /// </summary>
        PT_BIOS_THEFT_RECOVERY_RETRY_COUNT_EXCEEDED,

        /// <summary>
        /// Returned by PTReactivateTheftRecovery when new key does not match
        /// </summary>
        PT_BIOS_THEFT_RECOVERY_KEY_DOES_NOT_MATCH,

        /// <summary>
        /// User Exist
        /// </summary>
        PT_BIOS_USER_EXIST,

        /// <summary>
        /// User Not Present
        /// </summary>
        PT_BIOS_USER_NOT_PRESENT,

        /// <summary>
        /// Auth Next policy not set
        /// </summary>
        PT_BIOS_AUTH_NEXT_POLICY_NOT_SET,

        /// <summary>
        /// The requested operation failed because PT domain not enabled
        /// </summary>
        PT_BIOS_DOMAIN_NOT_ENABLED,

        /// <summary>
        /// The request operation failed because the Admin password entered violates BIOS policy
        /// </summary>
        PT_BIOS_ADMIN_PASSWORD_VIOLATES_POLICY,

        /// <summary>
        /// The request operation failed because the password violates BIOS policy
        /// </summary>
        PT_BIOS_PASSWORD_NOT_VALID,

        /// <summary>
        /// Non BIOS Error received while communicating with BIOS
        /// </summary>
        PT_BIOS_ERROR_NON_BIOS_ERROR = 0x010000FF,

        /// <summary>
        /// Unable to get current session keys
        /// </summary>
        PT_BIOS_UNABLE_TO_GET_CURRENT_SESSION_KEYS = 0x010000FE,


        /// <summary>
        /// No smart card readers available
        /// </summary>
        PT_JSC_NO_READERS_AVAILABLE = 0x02000064,

        /// <summary>
        /// Unknown error in java card module
        /// </summary>
        PT_JSC_UNKNOWN_ERROR = 0x02000065,

        /// <summary>
        /// Failed to get the card info. Unable to connect to card
        /// </summary>
        PT_JSC_FAILED_GET_CONTEXT = 0x02000066,


        /// <summary>
        /// Insufficient storage on the card
        /// </summary>
        PT_JSC_NO_ENOUGH_STORAGE = 0x02000067,

        /// <summary>
        /// Input parameter not supported
        /// </summary>
        PT_JSC_INPUT_PARM_NO_SUPPORTED = 0x02000068,

        /// <summary>
        /// Invalid smart card command
        /// </summary>
        PT_JSC_INVALID_ECMD_CMD = 0x02000069,

        /// <summary>
        /// Unable to access application identifier
        /// </summary>
        PT_JSC_UNABLE_TO_ACCESS_AI = 0x0200006A, 

        /// <summary>
        /// Failed to get the name of the card
        /// </summary>
        PT_JSC_FAILED_GET_CARD_NAME = 0x0200006B,

        /// <summary>
        /// Invalid out parameter allocated by the client program
        /// </summary>
        PT_JSC_INVALID_OUTPUT_PARAMETER = 0x0200006C,

        /// <summary>
        /// There was not enough memory
        /// </summary>
        PT_JSC_FAILED_GET_NO_PIN_TRIES = 0x0200006D,

        /// <summary>
        /// There is no card in the reader
        /// </summary>
        PT_JSC_NO_CARD_FOUND = 0x0200006E,

        /// <summary>
        /// Failed to get the state of the card
        /// </summary>
        PT_JSC_FAILED_GET_CARD_STATE = 0x0200006F,

        /// <summary>
        /// Cannot find the smart card reader
        /// </summary>
        PT_JSC_NO_READER_FOUND = 0x02000070,

        /// <summary>
        /// Failed to set the state of the card
        /// </summary>
        PT_JSC_FAILED_INITIALIZE_CARD = 0x02000071,

        /// <summary>
        /// The in parameter is not a valid Xml content.
        /// </summary>
        PT_JSC_INVALID_XML_FORMAT = 0x02000072,

        /// <summary>
        /// The input parameter does not contain the input_type attribute.
        /// </summary>
        PT_JSC_INVALID_INPUT_TYPE = 0x02000073,

        /// <summary>
        /// Failed to set the name on the card
        /// </summary>
        PT_JSC_FAILED_UPDATE_CARD_NAME = 0x02000074,

        /// <summary>
        /// Failed to update the pin on the card
        /// </summary>
        PT_JSC_FAILED_UPDATE_CARD_PIN = 0x02000075,

        /// <summary>
        /// Failed to set the pin on the card
        /// </summary>
        PT_JSC_FAILED_SET_CARD_IDENTITY = 0x02000076,

        /// <summary>
        /// The pin does not meet the format requirements
        /// </summary>
        PT_JSC_INVALID_PIN_SYNTAX = 0x02000077,

        /// <summary>
        /// The card is not initialized
        /// </summary>
        PT_JSC_CARD_NOT_INITIALIZED = 0x02000078,

        /// <summary>
        /// The card is not blank
        /// </summary>
        PT_JSC_CARD_IS_NOT_BLANK = 0x02000079,

        /// <summary>
        /// Current card is not supported by embassy.
        /// </summary>
        PT_JSC_JAVA_CARD_NOT_SUPPORTED = 0x02000080,

        /// <summary>
        /// Over 8 characters
        /// </summary>
        PT_JSC_INVALID_IDENTITY_SIZE = 0x02000081,

        /// <summary>
        /// Failed to get the identity on the card
        /// </summary>
        PT_JSC_FAILED_GET_CARD_IDENTITY = 0x02000082,

        /// <summary>
        /// Failed to get the identity on the card
        /// </summary>
        PT_JSC_INVALID_READER_NAME = 0x02000083,

        /// <summary>
        /// For card edge, this is returned when setting the same identity with the different pins
        /// </summary>
        PT_JSC_IDENTITY_EXISTS = 0x02000084,


        // --------------------------------
        // COM Error Codes
        // --------------------------------

        /// <summary>
        /// An unexpected error has occured.
        /// </summary>
        PT_UNEXPECTED = 0x80FFFFFF,

        /// <summary>
        /// Not Implemented...
        /// </summary>
        PT_NOTIMPL = 0x80FF0001,

        /// <summary>
        /// Invalid Argument...
        /// </summary>
        PT_INVALIDARG = 0x80FF0057,

        /// <summary>
        /// Access Denied..
        /// </summary>
        PT_ACCESSDENIED = 0x80FF0005,



        // --------------------------------
        // CredProv Error Codes
        // --------------------------------

        /// <summary>
        /// Keyboard layout not supported by ProtectTools.
        /// </summary>
        PT_LSA_ERROR_KEYBOARD_LAYOUT_NOT_SUPPORTED = 0x81FF0001,

        /// <summary>
        /// Keyboard layout unknown. Most likely unable to get keyboard layout in config file.
        /// </summary>
        PT_LSA_ERROR_KEYBOARD_LAYOUT_UNKNOWN = 0x81FF0002,

        /// <summary>
        /// The username does not exist in the ProtectTools password store.
        /// </summary>
        PT_LSA_ERROR_PASSWORD_INVALID = 0x81FF0003,

        /// <summary>
        /// The keyboard layout passed to CredReadWriteDomainActivator is NULL.
        /// </summary>
        PT_LSA_ERROR_NULL_KEYBOARD_LAYOUT_POINTER = 0x81FF0004,

        /// <summary>
        /// The keyboard layout passed to CredReadWriteDomainActivator is NULL.
        /// </summary>
        PT_LSA_ERROR_USERNAME_NULL = 0x81FF0005,

        /// <summary>
        /// An exception occured when attempting to get password credentials from the LSA.
        /// </summary>
        PT_LSA_ERROR_EXCEPTION = 0x81FF0006,

        /// <summary>
        /// An unknown error occured when attempting to get password credentials from the LSA.
        /// </summary>
        PT_LSA_ERROR_UNKNOWN_ERROR = 0x81FFFFFF
    }



    /// <summary>
    /// Command sent to Host Services to set data
    /// </summary>
    public enum enHS_SET_CMD : uint
    {
        /// <summary>
        /// Register IPTPlugin interface
        /// </summary>
        eSET_REGISTER_IPTPLUGIN_INTERFACE = 1, // 0-LSB

        /// <summary>
        /// Unregister IPTPlugin interface
        /// </summary>
        eSET_UNREGISTER_IPTPLUGIN_INTERFACE,

        /// <summary>
        /// Activate SIMBA page
        /// </summary>
        eSET_ACTIVATE_PAGE,

        /// <summary>
        /// Send desktop notification
        /// </summary>
        eSET_SEND_DESKTOP_NOTIFICATION,

        /// <summary>
        /// Validate XML data passed in
        /// </summary>
        eSET_VALIDATE_XML_DATA = 6,

        /// <summary>
        /// Start PT Wizard
        /// </summary>
        eSET_START_PT_WIZARD,

        /// <summary>
        /// Start Manage Users Wizard
        /// </summary>
        eSET_START_MANAGE_USERS,
        
        /// <summary>
        /// Legacy API Only
        /// </summary>
        eLEGACY_SET_DATA,

        /// <summary>
        /// Start PT Wizard
        /// </summary>
        eSET_START_PT_WIZARD_STANDARD,

        /// <summary>
        /// Sets the flag to allow loading of unsigned modules.
        /// </summary>
        eSET_LOAD_UNSIGNED_MODULES = 100,

        /// <summary>
        /// Sets the host settings.
        /// </summary>
        eSET_HOST_SETTINGS,


        /// <summary>
        /// Domain Policy Manager interface
        /// </summary>
        eSET_DPM = 1001,

        /// <summary>
        /// Domain Activator
        /// </summary>
        eSET_DA,

        /// <summary>
        /// Domain Token Configurator
        /// </summary>
        eSET_DTC,

        /// <summary>
        /// Token Configuration Manager
        /// </summary>
        eSET_TCM,

        /// <summary>
        /// JC - Java smart card
        /// </summary>
        eSET_JC = 1006,

        /// <summary>
        /// JC - Java smart card
        /// </summary>
        eSET_JC_OWNER_NAME = 3010,

        /// <summary>
        /// JC - Java smart card
        /// </summary>
        eSET_JC_INITIALIZE_CARD,




        /// <summary>
        /// Sets default policies for all domains
        /// </summary>
        eSET_ALL_DEFAULT_POLICIES = 4000,

        /// <summary>
        /// Sets seed admin list.
        /// </summary>
        eSET_SEED_ADMINS_LIST = 4100


    }



    /// <summary>
    /// Command sent to Host Services to get data
    /// </summary>
    public enum enHS_GET_CMD : uint
    {
        /// <summary>
        /// Gets host status
        /// </summary>
        eGET_HOST_STATUS = 1, // 0-LSB

        /// <summary>
        /// Returns if all the tokens provided in xml input are authenticated or not.
        /// </summary>
        eGET_VALIDATE_TOKENS,

        /// <summary>
        /// Returns policy
        /// </summary>
        eGET_HOST_POLICY,

        /// <summary>
        /// Validates input scan-code against scan-codes stored in the library.
        /// </summary>
        eGET_VALIDATE_SINGLE_SCAN_CODE,

        /// <summary>
        /// Validates multiple input scan-code against scan-codes stored in the library.
        /// </summary>
        eGET_VALIDATE_MULTIPLE_SCAN_CODE,

        /// <summary>
        /// Needed for legacy code for emulating PT 2.0 functionality.
        /// </summary>
        eLEGACY_GET_CAPABILITIES,

        /// <summary>
        /// Needed for legacy code for emulating PT 2.0 functionality.
        /// </summary>
        eLEGACY_GET_DATA_STATUS,

        /// <summary>
        /// Verifies the PT user in BIOS
        /// </summary>
        eGET_VERIFY_PT_USER_IN_BIOS,

        /// <summary>
        /// JC - Java smart card
        /// </summary>
        eGET_JC_OWNER_NAME = 3000,

        /// <summary>
        /// JC - Java smart card
        /// </summary>
        eGET_JC_IS_CARD_SUPPORTED = 3001,

        /// <summary>
        /// JC - Java smart card
        /// </summary>
        eGET_JC_IS_CARD_INITIALIZED,

        /// <summary>
        /// JC - Java smart card
        /// </summary>
        eGET_JC_PIN_RETRIES,

        /// <summary>
        /// JC - Java smart card
        /// </summary>
        eGET_JC_AVAIL_READERS,


        /// <summary>
        /// Gets the host authentication boot status
        /// </summary>
        eGET_HOST_AUTH_BOOT_STATUS = 500,




        /// <summary>
        /// Domain Policy Manager interface
        /// </summary>
        eGET_DPM = 1001,

        /// <summary>
        /// Domain Activator
        /// </summary>
        eGET_DA,

        /// <summary>
        /// Domain Token Configurator
        /// </summary>
        eGET_DTC,

        /// <summary>
        /// Token Configuration Manager
        /// </summary>
        eGET_TCM,

        /// <summary>
        /// Auth interface - PTPlugin:GetExOutput &amp; PTPlugin_GetEx_MasterOutput &amp; HS_GetAuthStatusOutput
        /// </summary>
        eGET_AUTH,

        /// <summary>
        /// JC - Java smart card
        /// </summary>
        eGET_JC = 1006,




        /// <summary>
        /// All Interfaces
        /// </summary>
        eGET_ALL_INTERFACES = 2000,

        /// <summary>
        /// Gets the host settings
        /// </summary>
        eGET_HOST_SETTINGS,

        /// <summary>
        /// Gets a list of files present in the host directory.
        /// </summary>
        eGET_HOST_FILE_LIST,

        /// <summary>
        /// Returns the host capabilities
        /// </summary>
        eGET_HOST_CAPABILITIES,




        /// <summary>
        /// Returns all suppressed interfaces
        /// </summary>
        eGET_ALL_SUPPRESSED_INTERFACES = 2100,
    


        /// <summary>
        /// Get default polices and associated caps
        /// </summary>
        eGET_ALL_POLICIES = 4000,




        /// <summary>
        /// Returns the token policy
        /// </summary>
        eGET_TOKEN_POLICY = 5000,

        /// <summary>
        /// Returns the domain policy.
        /// </summary>
        eGET_DOMAIN_POLICY,

        /// <summary>
        /// Gets the token policy along with whether it is valid or not
        /// </summary>
        eGET_TOKEN_POLICY_INFO,


        /// <summary>
        /// Returns whether security keys on BIOS is set or not.
        /// </summary>
        eGET_CHECK_BIOS_SECURITY_KEYS,



        /// <summary>
        /// Returns endless copy activation info
        /// </summary>
        eGET_EVAL_COPY_PREFIX = 6000
    }




    // =========================================================
    // =========================================================
    // =========================================================
    // =========================================================
    // =========================================================
    // These are the ENUMERATION BEING REMOVED...BUT STILL NEED
    // THEM FOR LEGCY CODE TO WORK
    // =========================================================
    // =========================================================
    // =========================================================
    // =========================================================
    // =========================================================




    /// <summary>
    /// Invoke Managed HPM instance to perform admin tasks.  
    /// </summary>
    public enum enHPM_GET_CMD
    {
        /// <summary>
        /// Gets all policies
        /// </summary>
        eGET_ALL_POLICIES = 0,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Policy Manager.
        /// </summary>
        eDPM_GET_ALL_POLICIES = 1000,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Activator using HpmGetData.
        /// </summary>
        eDA_GET_ALL_INFO = 2000,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Activator using HpmGetData.
        /// </summary>
        eDA_GET_DOMAIN_SPECIFIC_DATA,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Token Configuration Manager using HpmGetData.
        /// </summary>
        eTCM_GET_TOKEN_STATUS = 3000,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Token Configuration Manager using HpmGetData.
        /// </summary>
        eTCM_GET_CAPABILITIES,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Token Configurator using HpmGetData.
        /// </summary>
        eDTC_GET_USER_TOKENS = eTCM_GET_CAPABILITIES,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Token Configurator using HpmGetData.
        /// </summary>
        eGET_PREBOOT_DOMAIN_LIST = 4000,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Token Configurator using HpmGetData.
        /// </summary>
        eDTC_GET_ALL_USERS_TOKEN_INFO,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Token Configurator using HpmGetData.
        /// </summary>
        eDTC_GET_USER_SPECIFIC_DATA,
    }


    /// <summary>
    /// Invoke Managed HPM instance to perform input tasks.  
    /// </summary>
    public enum enHPM_SET_CMD
    {
        /// <summary>
        /// Corresponds to eHPSC_SET_POLICIES.
        /// </summary>
        eSET_ALL_POLICIES = 0,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Policy Manager.
        /// </summary>
        eDPM_SET_ALL_POLICIES = 1500,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Policy Manager.
        /// </summary>
        eDPM_SET_DOMAIN_POLICY,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Policy Manager.
        /// </summary>
        eDPM_SET_TOKEN_POLICY,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Activator using HpmSetData.
        /// </summary>
        eDA_SET_USER = 2500,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Token Configuration Manager using HpmSetData.
        /// </summary>
        eTCM_SET_USER_TOKEN_CREDENTIALS = 3500,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Preboot Credential Manager using HpmSetData.
        /// </summary>
        eHPM_SET_PASSWORD_CHANGE = 4000,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Preboot Credential Manager using HpmSetData.
        /// </summary>
        eHPM_SET_USER_NAME_CHANGE,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Preboot Credential Manager using HpmSetData.
        /// </summary>
        eHPM_SET_USER_FULL_NAME_CHANGE,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Preboot Credential Manager using HpmSetData.
        /// </summary>
        eHPM_SET_COMPUTER_NAME_CHANGE,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Preboot Credential Manager using HpmSetData.
        /// </summary>
        eHPM_SET_NTDOMAIN_NAME_CHANGE,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Preboot Credential Manager using HpmSetData.
        /// </summary>
        eHPM_SET_DELETE_USER,

        /// <summary>
        /// An int enumeration value indicating the method to invoke on an instance of the Domain Token Configurator using HpmSetData.
        /// </summary>
        eDTC_SET_USER = 4500,
    }    

}
