namespace Brivovik.WMI.Provider
{
    /// <summary>
    /// Password bypass policy, exposed as strings like the other policy members.
    /// </summary>
    public interface ICM_PasswordBypass
    {
        /// <summary>
        /// Groups whose members may bypass the password.
        /// </summary>
        string PasswordBypassGroups { get; set; }

        /// <summary>
        /// Maximum number of password bypasses.
        /// </summary>
        string PasswordBypassMaxAttempts { get; set; }
    }
}
