/*
 * Complexity levels a password policy may demand, numbered from zero in declaration order.
 */
namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal enum PasswordPolicyComplexity
    {
        LettersNumbers,
        Letter,
        Numbers,
        LettersNumbersWithSpecialCharacters,
        LettersNumbersWithOneNumber
    }
}
