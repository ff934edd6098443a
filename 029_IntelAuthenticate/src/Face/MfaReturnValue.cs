/*
 * Lists the return codes of the native factor library as uint values and maps each one to a
 * display text. Callers cast raw uint results from the native functions to this enum, compare them
 * against 0 for success, and call Description to build error messages. Description covers every
 * member, and any other value makes it throw. A code outside this list therefore surfaces as an
 * exception rather than a message.
 */
using System;
using Intel.Authenticate.Properties;

namespace Intel.Authenticate.Face
{
    // ReSharper disable InconsistentNaming

    public enum MfaReturnValue : uint
    {
        /// <summary>
        /// The only value treated as success by the page control and the view model; for the Check
        /// action it also means face data is already enrolled.
        /// </summary>
        SOk = 0x00000000,                       // Successful completion

        /// <summary>
        /// For the Check action this means no face data is enrolled yet, and the page offers
        /// enrollment.
        /// </summary>
        SFalse = 0x00000001,                       // Unsuccessful completion
        SOperationInapplicable = 0x20000004,                       // Operation inapplicable on current platform

        /// <summary>
        /// Default code used when no native result is available: by ControlResponse, by
        /// MfaApiFailure, and by InteropHelper when the handle is zero or InitializeMfa is missing.
        /// </summary>
        SystemError = 0xA0000031,                       // System error
        PolicyError = 0xA0000032,                       // Registry access error
        PolicySignatureError = 0xA0000033,                       // Tampered Registry data
        NotImplementedError = 0xA0000034,                       // Not supported feature
        InvalidParameterError = 0xA0000035,
        InsufficientBufferError = 0xA0000036,
        /// <summary>
        /// Enroll, check and unenroll all show the dedicated already-enrolled message for this
        /// code.
        /// </summary>
        AlreadyEnrolledError = 0xA0000037,                       // Factor already exists
        /// <summary>
        /// Shown as an enrollment error after enroll or check, but as a canceled message after
        /// unenroll.
        /// </summary>
        EnrollmentError = 0xA0000038,                       // Factor data failed to be output to file
        EnrollmentPinError = 0xA0000039,                       // Invalid PIN
        EnrollmentLimitReachedError = 0xA0000040,                       // Limit reached (too many PINs)
        NotEnrolledError = 0xA0000041,                       // Factor does not exist
        AdministrationDataError = 0xA0000042,                       // FactorID specified in an enrollment administration file
        TooManyHandles = 0xA0000043,                       // Too many handles
        AdministrationOperationError = 0xA0000044,                       // Failed to set Administration keys
        AdminCredentialAlreadySet = 0xA0000045,                       // Admin Key Already Set
        AdminCredentialNotSet = 0xA0000046,                       // Admin Key not Set
        SignatureVerificationFailed = 0xA0000047,                       // Signature Verification failure in EnrollFactorFromFile
        CurrentlyBusy = 0xA0000048,                       // Another enrollment is already in process
        SetCertificateError = 0xA0000049,                       // Get certificate from registry failed
        PolicyNotSetError = 0xA0000050,                       // No Authentication Policy set
        /// <summary>
        /// Unenroll treats this the same as EnrollmentError and shows the canceled message.
        /// </summary>
        AuthenticationError = 0xA0000051,                       // Error authenticating
        UnsupportedFactor = 0xA0000052,                       // Factor not supported by MFA!
        FactorNotPreEnrolled = 0xA0000053,                       // Factor is not pre-enrolled
        /// <summary>
        /// No member exists for 0xA0000054, so that code makes Description throw.
        /// </summary>
        ImproperUser = 0xA0000055,                       // Factor was not enrolled by this Windows User
        ExternalFactorError = 0xA0000056,                       // Error by External Factor
    }

    /// <summary>
    /// Holds the Description extension, which is used wherever a return code is formatted for
    /// display.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Looks up the resource string whose name carries the member and its hex value; for
        /// example, AlreadyEnrolledError returns ReturnCode_AlreadyEnrolledError_0xA0000037.
        /// </summary>
        public static string Description(this MfaReturnValue value)
        {
            switch (value)
            {
                case MfaReturnValue.SOk:
                    return Resources.ReturnCode_SOk_0x00000000;
                case MfaReturnValue.SFalse:
                    return Resources.ReturnCode_SFalse_0x00000001;
                case MfaReturnValue.SOperationInapplicable:
                    return Resources.ReturnCode_SOperationInapplicable_0x20000004;
                case MfaReturnValue.SystemError:
                    return Resources.ReturnCode_SystemError_0xA0000031;
                case MfaReturnValue.PolicyError:
                    return Resources.ReturnCode_PolicyError_0xA0000032;
                case MfaReturnValue.PolicySignatureError:
                    return Resources.ReturnCode_PolicySignatureError_0xA0000033;
                case MfaReturnValue.NotImplementedError:
                    return Resources.ReturnCode_NotImplementedError_0xA0000034;
                case MfaReturnValue.InvalidParameterError:
                    return Resources.ReturnCode_InvalidParameterError_0xA0000035;
                case MfaReturnValue.InsufficientBufferError:
                    return Resources.ReturnCode_InsufficientBufferError_0xA0000036;
                case MfaReturnValue.AlreadyEnrolledError:
                    return Resources.ReturnCode_AlreadyEnrolledError_0xA0000037;
                case MfaReturnValue.EnrollmentError:
                    return Resources.ReturnCode_EnrollmentError_0xA0000038;
                case MfaReturnValue.EnrollmentPinError:
                    return Resources.ReturnCode_EnrollmentPinError_0xA0000039;
                case MfaReturnValue.EnrollmentLimitReachedError:
                    return Resources.ReturnCode_EnrollmentLimitReachedError_0xA0000040;
                case MfaReturnValue.NotEnrolledError:
                    return Resources.ReturnCode_NotEnrolledError_0xA0000041;
                case MfaReturnValue.AdministrationDataError:
                    return Resources.ReturnCode_AdministrationDataError_0xA0000042;
                case MfaReturnValue.TooManyHandles:
                    return Resources.ReturnCode_TooManyHandles_0xA0000043;
                case MfaReturnValue.AdministrationOperationError:
                    return Resources.ReturnCode_AdministrationOperationError_0xA0000044;
                case MfaReturnValue.AdminCredentialAlreadySet:
                    return Resources.ReturnCode_AdminCredentialAlreadySet_0xA0000045;
                case MfaReturnValue.AdminCredentialNotSet:
                    return Resources.ReturnCode_AdminCredentialNotSet_0xA0000046;
                case MfaReturnValue.SignatureVerificationFailed:
                    return Resources.ReturnCode_SignatureVerificationFailed_0xA0000047;
                case MfaReturnValue.CurrentlyBusy:
                    return Resources.ReturnCode_CurrentlyBusy_0xA0000048;
                case MfaReturnValue.SetCertificateError:
                    return Resources.ReturnCode_SetCertificateError_0xA0000049;
                case MfaReturnValue.PolicyNotSetError:
                    return Resources.ReturnCode_PolicyNotSetError_0xA0000050;
                case MfaReturnValue.AuthenticationError:
                    return Resources.ReturnCode_AuthenticationError_0xA0000051;
                case MfaReturnValue.UnsupportedFactor:
                    return Resources.ReturnCode_UnsupportedFactor_0xA0000052;
                case MfaReturnValue.FactorNotPreEnrolled:
                    return Resources.ReturnCode_FactorNotPreEnrolled_0xA0000053;
                case MfaReturnValue.ImproperUser:
                    return Resources.ReturnCode_ImproperUser_0xA0000055;
                case MfaReturnValue.ExternalFactorError:
                    return Resources.ReturnCode_ExternalFactorError_0xA0000056;
            }

            // Reached only for a value without a case above, since every case returns; the
            // caller's string.Format never runs for such a value.
            throw new ArgumentOutOfRangeException(nameof(value), value, null);
        }
    }
}
