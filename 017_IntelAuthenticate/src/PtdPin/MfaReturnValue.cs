namespace Intel.Authenticate.PtdPin
{
    /// <summary>
    /// An enumeration of management interface errors to be parsed.
    /// </summary>
    public enum MfaReturnValue : uint
    {
        /// <summary>
        /// Normal success return code.
        /// </summary>
        SOk = 0x00000000,

        /// <summary>
        /// Success, but something did not happen as expected (for example, authenticated but lockout timer not updated).
        /// </summary>
        SFalse = 0x00000001,

        /// <summary>
        /// Not applicable. For example, trying to open a policy protected instance when MFA is not supported — return code used by Intel® ME to optimize flows.
        /// </summary>
        SOperationInapplicable = 0x20000004,

        /// <summary>
        /// The requested MFA operation failed because it affected the system and caused an error.
        /// </summary>
        SystemError = 0xA0000031,

        /// <summary>
        /// Could not retrieve the policy from the ME.
        /// </summary>
        PolicyError = 0xA0000032,

        /// <summary>
        /// Could not authenticate the policy given by the ME
        /// </summary>
        PolicySignatureError = 0xA0000033,

        /// <summary>
        /// Not Implemented error.
        /// </summary>
        NotImplementedError = 0xA0000034,

        /// <summary>
        /// Invalid parameter specified in the call, fix the errors and call again,
        /// </summary>
        InvalidParameterError = 0xA0000035,

        /// <summary>
        /// InsufficientBufferError. cbData returned with amount required to successfully make call. call again with required contents in pData.
        /// </summary>
        InsufficientBufferError = 0xA0000036,

        /// <summary>
        /// Already enrolled error.
        /// </summary>
        AlreadyEnrolledError = 0xA0000037,

        /// <summary>
        /// Enrollment error.
        /// </summary>
        EnrollmentError = 0xA0000038,

        /// <summary>
        /// Enrollment pin error.
        /// </summary>
        EnrollmentPinError = 0xA0000039,

        /// <summary>
        /// Enrollment limit reached.
        /// </summary>
        EnrollmentLimitReachedError = 0xA0000040,

        /// <summary>
        /// Not Enrolled error.
        /// </summary>
        NotEnrolledError = 0xA0000041,

        /// <summary>
        /// Administration data error.
        /// </summary>
        AdministrationDataError = 0xA0000042,

        /// <summary>
        /// The maximum number of concurrent MFA sessions have been established.
        /// </summary>
        TooManyHandles = 0xA0000043,

        /// <summary>
        /// Administration operation error.
        /// </summary>
        AdministrationOperationError = 0xA0000044,

        /// <summary>
        /// Admin credential already set.
        /// </summary>
        AdminCredentialAlreadySet = 0xA0000045,

        /// <summary>
        /// Admin credential not set.
        /// </summary>
        AdminCredentialNotSet = 0xA0000046,

        /// <summary>
        /// Signature verification failed.
        /// </summary>
        SignatureVerificationFailed = 0xA0000047,

        /// <summary>
        /// MFA API is currently busy.
        /// </summary>
        CurrentlyBusy = 0xA0000048,

        /// <summary>
        /// Setting certificate error.
        /// </summary>
        SetCertificateError = 0xA0000049,

        /// <summary>
        /// Policy not set.
        /// </summary>
        PolicyNotSetError = 0xA0000050,

        /// <summary>
        /// Authentication error.
        /// </summary>
        AuthenticationError = 0xA0000051,

        /// <summary>
        /// Attempting to enroll with a factor that is not supported for this client under the installed policy.
        /// </summary>
        UnsupportedFactor = 0xA0000052,

        /// <summary>
        /// Attempting to authenticate with a factor that has not been pre-enrolled.
        /// </summary>
        FactorNotPreEnrolled = 0xA0000053,

        /// <summary>
        /// non-matching user name between parameters or invalid use of pGet/SetCredential callbacks.
        /// </summary>
        ImproperUser = 0xA0000055,

        /// <summary>
        /// External factor error.
        /// </summary>
        ExternalFactorError = 0xA0000056,
    }
}
