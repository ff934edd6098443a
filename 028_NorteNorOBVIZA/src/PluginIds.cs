/*
 * Fixed plugin identifiers, each built by appending a name to a registry-style root path. For
 * example, Console is root followed by Console.
 */
namespace NorteNor.OBVIZA
{
    public static class PluginIds
    {
        const string root = @"SOFTWARE\NorteNor\DPPT\Plugins\";

        public static string Console { get; } = $@"{root}Console";
        public static string VerifyIdentity { get; } = $@"{root}VerifyIdentity";
        public static string UserEnrollment { get; } = $@"{root}UserEnrollment";
        public static string SecuritySetup { get; } = $@"{root}SecuritySetup";
    }
}
