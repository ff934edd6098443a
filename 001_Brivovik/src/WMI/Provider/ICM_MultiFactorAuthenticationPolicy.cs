namespace Brivovik.WMI.Provider
{
    /// <summary>
    /// Each factor option is exposed as a string and converted only when stored.
    /// </summary>
    public interface ICM_MultiFactorAuthenticationPolicy
    {
        /// <summary>
        /// Do not allow users to verify their logon using the specified factor.
        /// </summary>
        string MFAUserVerificationDisabled { get; set; }

        /// <summary>
        /// They will be asked to authenticate once only when logging on to Windows and starting NorteNor applications.
        /// </summary>
        string MFAOneStepLogonEnabled { get; set; }

        /// <summary>
        /// Allow Windows Logon Using The Specified Factor.
        /// </summary>
        string MFAWindowsLogonEnabled { get; set; }

        /// <summary>
        /// Allow Pre-Boot Logon Using The Specified Factor
        /// </summary>
        string MFAPreBootLogonEnabled { get; set; }
    }
}
