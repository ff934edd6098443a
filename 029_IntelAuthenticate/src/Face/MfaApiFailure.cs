/*
 * Exception that carries an MfaReturnValue, so code that catches it, such as ExecuteAction, can
 * report the native code along with the message; each constructor defaults the code to
 * SystemError.
 */
using System;

namespace Intel.Authenticate.Face
{
    public class MfaApiFailure : Exception
    {
        private readonly MfaReturnValue _errorCode;

        public MfaReturnValue ErrorCode => _errorCode;

        public MfaApiFailure(MfaReturnValue errorCode = MfaReturnValue.SystemError)
        {
            _errorCode = errorCode;
        }

        public MfaApiFailure(string message, MfaReturnValue errorCode = MfaReturnValue.SystemError) :
            base(message)
        {
            _errorCode = errorCode;
        }

        public MfaApiFailure(string message, Exception inner, MfaReturnValue errorCode = MfaReturnValue.SystemError) :
            base(message, inner)
        {
            _errorCode = errorCode;
        }

        /// <summary>
        /// Returns the same value as ErrorCode.
        /// </summary>
        public MfaReturnValue GetErrorCode()
        {
            return _errorCode;
        }
    }
}
