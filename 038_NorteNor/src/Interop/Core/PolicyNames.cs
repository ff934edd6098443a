/*
 * Holds the identifiers used to look up built-in policies, the friendly names most of them carry,
 * and a table that turns each identifier into the registry-style path that policy classes store as
 * their key. SelfEnrollmentPolicy and SupportedUserTypesPolicy index PolicyKeysMapping with an
 * identifier literal, so an identifier missing from the table makes their constructors throw
 * KeyNotFoundException.
 */
using System.Collections.Generic;

namespace NorteNor.Interop.Core
{
    /// <summary>
    /// Contains identifiers of policy names for which get policy settings API
    /// does not support receive by display name.
    /// </summary>
    internal static class PolicyNames
    {
        // Policy keys (the identifiers above) and the friendly names the built-in policies carry.
        public const string CredentialsRoamingKey = "70818DE2-F24E-4463-8314-2EAE2B15CEDA";
        public const string CredentialsRoaming = "CredentialsRoaming";
        /// <summary>
        /// Each friendly-name constant follows its Key constant, but the path actually used comes
        /// from the table; for the nagging-period keys that path sits under an Applications subkey.
        /// </summary>
        public const string LogonAdminNaggingPeriodKey = "FBDAA0D9-89F4-4059-92B0-ACD566ADCA71";
        public const string LogonAdminNaggingPeriod = "LogonAdminNaggingPeriod";
        public const string LogonAdminNaggingPeriodReminderKey = "06E4D827-6248-41B2-9B47-1457123D0BF7";
        public const string LogonAdminNaggingPeriodReminder = "LogonAdminNaggingPeriodReminder";
        public const string LogonAdminPolicyKey = "C091A9B6-8BAA-4379-85E5-C5AD112BF085";
        public const string LogonAdminPolicy = "LogonAdminPolicy";
        public const string LogonUserNaggingPeriodKey = "35ED007C-97A5-415E-8DA9-673BA08E340D";
        public const string LogonUserNaggingPeriod = "LogonUserNaggingPeriod";
        public const string LogonUserNaggingPeriodReminderKey = "362D8485-BC3B-4B04-8DE1-32A04A5EDBD1";
        public const string LogonUserNaggingPeriodReminder = "LogonUserNaggingPeriodReminder";
        public const string LogonUserPolicyKey = "56E81269-9504-412E-ABE5-71A1CA576EE4";
        public const string LogonUserPolicy = "LogonUserPolicy";
        public const string NetworkSupportKey = "27487547-DDE4-42B8-B69B-9E61CBC46144";
        public const string NetworkSupport = "NetworkSupport";
        public const string PasswordManagerDisabledKey = "31F6A323-1EC0-40FF-B15A-9C9191DAA86C";
        public const string PasswordManagerDisabled = "PasswordManagerDisabled";
        /// <summary>
        /// SelfEnrollmentKey and SupportedUserTypesKey have no friendly-name constant beside them;
        /// the classes using them pass their own name strings to the base constructor.
        /// </summary>
        public const string SelfEnrollmentKey = "58B77664-3602-406D-B428-23479CEBE4E3";
        public const string SessionAdminPolicyKey = "2AFAD9D6-6879-46EF-96C6-1F3FDA898564";
        public const string SessionAdminPolicy = "SessionAdminPolicy";
        public const string SessionUserPolicyKey = "559FCB1B-5483-42BF-9B70-2664C3AAA858";
        public const string SessionUserPolicy = "SessionUserPolicy";
        public const string StandaloneModeKey = "A77371F6-F63B-41E2-867A-F4372D2170E8";
        public const string StandaloneMode = "StandaloneMode";
        public const string SupportedUserTypesKey = "38F7350D-17F2-4FE0-84C8-61D47571ADA5";

        /// <summary>
        /// The table's keys are separate literals, not the Key constants, so changing a constant
        /// does not change the table and both must stay identical. Lookup uses the default ordinal
        /// comparer and is case sensitive: a lowercase "38f7350d-..." finds nothing. A duplicate
        /// key here throws during type initialization, which shows up as
        /// TypeInitializationException on the first use of PolicyNames. Values need not match the
        /// friendly names; for example, LogonAdminPolicy maps to "LogonPolicyAdmin".
        /// </summary>
        public static IReadOnlyDictionary<string, string> PolicyKeysMapping = new Dictionary<string, string>
        {
            { "70818DE2-F24E-4463-8314-2EAE2B15CEDA", @"CredentialsRoaming" },
            { "FBDAA0D9-89F4-4059-92B0-ACD566ADCA71", @"Applications\{5ED04F3F-AC3E-4BE0-A157-782B204E2B8C}\LogonPolicyAdminNaggingPeriodExpires" },
            { "06E4D827-6248-41B2-9B47-1457123D0BF7", @"Applications\{5ED04F3F-AC3E-4BE0-A157-782B204E2B8C}\LogonAdminNaggingPeriodReminder" },
            { "C091A9B6-8BAA-4379-85E5-C5AD112BF085", @"LogonPolicyAdmin" },
            { "35ED007C-97A5-415E-8DA9-673BA08E340D", @"Applications\{5ED04F3F-AC3E-4BE0-A157-782B204E2B8C}\LogonPolicyUserNaggingPeriodExpires" },
            { "362D8485-BC3B-4B04-8DE1-32A04A5EDBD1", @"Applications\{5ED04F3F-AC3E-4BE0-A157-782B204E2B8C}\LogonPolicyUserNaggingPeriodReminder" },
            { "56E81269-9504-412E-ABE5-71A1CA576EE4", @"LogonPolicyUser" },
            { "27487547-DDE4-42B8-B69B-9E61CBC46144", @"NetworkSupport" },
            { "31F6A323-1EC0-40FF-B15A-9C9191DAA86C", @"CommonSettings\{42F9948B-B690-4325-A073-63A8BF31FF32}\DisableApps" },
            { "58B77664-3602-406D-B428-23479CEBE4E3", @"DisableCredentials" },
            { "2AFAD9D6-6879-46EF-96C6-1F3FDA898564", @"RuntimePolicyAdmin" },
            { "559FCB1B-5483-42BF-9B70-2664C3AAA858", @"RuntimePolicyUser" },
            { "A77371F6-F63B-41E2-867A-F4372D2170E8", @"StandaloneMode" },
            { "38F7350D-17F2-4FE0-84C8-61D47571ADA5", @"SupportedUserTypes" }
        };
    }
}
