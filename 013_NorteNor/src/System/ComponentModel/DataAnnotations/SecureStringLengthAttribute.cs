/*
 * Length validation for SecureString values: null or non-SecureString values pass; otherwise
 * Length must lie within MinimumLength and MaximumLength inclusive, so a maximum of 8 rejects
 * length 9.
 */
using System.Security;

namespace System.ComponentModel.DataAnnotations
{
    public class SecureStringLengthAttribute : StringLengthAttribute
    {
        public SecureStringLengthAttribute(int maximumLength): base(maximumLength) { }

        public override bool IsValid(object value)
        {
            var securePassword = value as SecureString;
            if (securePassword == null)
                return true;

            if ((securePassword.Length < MinimumLength) || (securePassword.Length > MaximumLength))
                return false;

            return true;
        }
    }
}
