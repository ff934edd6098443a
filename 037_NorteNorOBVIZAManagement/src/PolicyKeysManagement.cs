/*
 * Holds policy key identifiers as string constants.
 */
namespace NorteNor.OBVIZA.Management
{
    public static class PolicyKeysManagement
    {
        public const string RecoveryQuestionsAllowed = "EB6EF132-E01C-40C0-95D0-88854ABA26A9";
    }
}
