namespace Brivovik.WMI.Provider
{
    /// <summary>
    /// Each member carries its value as a string so it can be mapped to and from stored policy
    /// entries.
    /// </summary>
    public interface ICM_AuthenticationPolicy
    {
        /// <summary>
        /// Authentication rule for Administrators user to log on to Windows.
        /// </summary>
        string LogonPolicyAdmin { get; set; }

        /// <summary>
        /// Authentication rule for standard users to log on to Windows.
        /// </summary>
        string LogonPolicyUser { get; set; }

        /// <summary>
        /// Authentication rule for Administrators to run NorteNor applications.
        /// </summary>
        string RuntimePolicyAdmin { get; set; }

        /// <summary>
        /// Authentication rule for standard users to run NorteNor applications.
        /// </summary>
        string RuntimePolicyUser { get; set; }

        /// <summary>
        /// Authentication rule for all users to run recovery operations of NorteNor applications.
        /// </summary>
        string RecoveryPolicy { get; set; }

        /// <summary>
        /// Nagging period before expiration for Administrators.
        /// </summary>
        string NaggingPeriodReminderAdmin { get; set; }

        /// <summary>
        /// Nagging period before expiration for standard users
        /// </summary>
        string NaggingPeriodReminderUser { get; set; }

        /// <summary>
        /// Nagging period after password has expired for Administrators.
        /// </summary>
        string NaggingPeriodExpiresAdmin { get; set; }

        /// <summary>
        /// Nagging period after password has expired for standard users.
        /// </summary>
        string NaggingPeriodExpiresUser { get; set; }
        
    }
}
