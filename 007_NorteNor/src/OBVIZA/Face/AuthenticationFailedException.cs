/*
 * Exception for a face sample that did not match. Constructors that take a message set HResult to
 * the no-match code, so callers can test it; the serialization constructor restores HResult from
 * the stored data.
 */
using System;
using System.Runtime.Serialization;

namespace NorteNor.OBVIZA.Face
{
    [Serializable]
    public class AuthenticationFailedException : Exception
    {
        //WINBIO_E_NO_MATCH
        private const int WINBIO_E_NO_MATCH = unchecked((int) 0x80098005);

        /// <summary>
        /// The parameterless form goes through the message constructor, so it also gets the
        /// no-match HResult.
        /// </summary>
        public AuthenticationFailedException() : this(
            "The biometric sample does not correspond to the specified Identity and SubFactor combination.")
        {
        }

        public AuthenticationFailedException(string message) : base(message)
        {
            HResult = WINBIO_E_NO_MATCH;
        }

        public AuthenticationFailedException(string message, Exception inner) : base(message, inner)
        {
            HResult = WINBIO_E_NO_MATCH;
        }

        protected AuthenticationFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
