namespace Intel.Authenticate.PtdPin
{
    using System;

    /// <summary>
    /// A specific exception for MFA api results.
    /// </summary>
    /// <inheritdoc />
    public class MfaApiFailure : Exception
    {
        /// <summary>
        /// Save the error code in a private field.
        /// </summary>
        private readonly MfaReturnValue _errorCode;

        /// <summary>
        /// Gets ErrorCode, the MfaReturnValue, the last value retrieved from the MFA Api.
        /// </summary>
        public MfaReturnValue ErrorCode
        {
            // Read-only; the code is fixed at construction and never changes afterwards.
            get { return _errorCode; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MfaApiFailure"/> class.
        /// </summary>
        /// <param name="errorCode">Provide an MfaReturnValue: default is SystemError.</param>
        public MfaApiFailure(MfaReturnValue errorCode = MfaReturnValue.SystemError)
        {
            // With no argument the code is SystemError, so a bare throw still carries a failure
            // code rather than SOk.
            this._errorCode = errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MfaApiFailure"/> class.
        /// </summary>
        /// <param name="message">The reason for the failure.</param>
        /// <param name="errorCode">The MfaReturnValure value representing the error.</param>
        public MfaApiFailure(string message, MfaReturnValue errorCode = MfaReturnValue.SystemError)
            : base(message)
        {
            // The message is kept by the base Exception; only the code is stored here.
            this._errorCode = errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MfaApiFailure"/> class.
        /// An exception that is thrown when a method call for an MFA is invalid for the specified arguments.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="inner">The Exception that originally was thrown.</param>
        /// <param name="errorCode">The corresponding MfaReturnValue that was thrown, parsed.</param>
        public MfaApiFailure(string message, Exception inner, MfaReturnValue errorCode = MfaReturnValue.SystemError)
            : base(message, inner)
        {
            // Keeps the inner exception so the native or loader failure stays visible alongside
            // the mapped code.
            this._errorCode = errorCode;
        }

        /// <summary>
        /// Implement a Getter for errorCode (necessary when using mock Object from NSubstitute).
        /// </summary>
        /// <returns>MfaApiErrors, The MFA Api Error.</returns>
        public MfaReturnValue GetErrorCode()
        {
            // Returns the same value as ErrorCode; a method rather than a property so it can be
            // substituted in tests.
            return this._errorCode;
        }
    }
}
