/*
 * Turns an MFA library return code into a readable message taken from the project's resource
 * strings, as an extension method so callers can write value.Description(). The switch has one
 * case for each named member of MfaReturnValue, and each case returns the resource whose name
 * carries that member's hexadecimal value. InteropHelper.InitializeMfaEx calls it to put the text
 * of a failing code into the MfaApiFailure message it throws.
 */
namespace Intel.Authenticate.PtdPin
{
    using System;

    /// <summary>
    /// A class for defining C# extension methods. They enrich the classes they are defined for.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Convert an <see cref="MfaReturnValue"/> value into its corresponding meaning as defined in the API documentation.
        /// </summary>
        /// <param name="value">the MfaReturnValue, internal error code</param>
        /// <returns>a string, a clear, legible message that explains the meaning of the error code.</returns>
        public static string Description(this MfaReturnValue value)
        {
            // MfaReturnValue is a uint enum, so a raw native result cast to it may match no named
            // member; such values reach the default branch.
            switch (value)
            {
                // Success codes are mapped too, so a caller can describe any result without
                // checking it first.
                case MfaReturnValue.SOk:
                    return Resources.ReturnCode_SOk_0x00000000;
                // SFalse has its own message rather than sharing the SOk text, even though both
                // are success codes.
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
                // The resource string is read again on every call; nothing is cached here.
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
                // No member has the value 0xA0000054, so a native return of that value skips every
                // case and throws instead of returning text.
                case MfaReturnValue.ImproperUser:
                    return Resources.ReturnCode_ImproperUser_0xA0000055;
                // A new MfaReturnValue member needs its own case and resource string here, or
                // Description throws for it.
                case MfaReturnValue.ExternalFactorError:
                    return Resources.ReturnCode_ExternalFactorError_0xA0000056;
                // The exception reports the unmatched value as its actual value. For an unlisted
                // failing code, InitializeMfaEx therefore throws ArgumentOutOfRangeException from
                // this call rather than its MfaApiFailure.
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }
}
