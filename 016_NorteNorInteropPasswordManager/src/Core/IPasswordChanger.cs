/*
 * Checks a profile against a password policy and returns a string for each Field, changes the
 * profile's password under that policy, and lets the caller cancel.
 */
using NorteNor.Interop.PasswordManager.Core.Data;
using System.Collections.Generic;

namespace NorteNor.Interop.PasswordManager.Core
{
    internal interface IPasswordChanger
    {
        IReadOnlyDictionary<Field, string> ValidateProfile(Profile profile, PasswordPolicyPrivate passwordPolicy);
        void ChangePassword(Profile profile, PasswordPolicyPrivate passwordPolicy);
        void CancelOperation();
    }
}
