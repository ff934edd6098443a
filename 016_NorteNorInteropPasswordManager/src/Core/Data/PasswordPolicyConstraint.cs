/*
 * Extra rules a new password may have to meet; None is first, so it is the zero default value.
 */
namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal enum PasswordPolicyConstraint
    {
        None,
        DifferentThatTheWindowsPassword,
        UniqueWithinPasswordManagerManagedLogons,
        DifferentThanTheCurrentPassword
    }
}
