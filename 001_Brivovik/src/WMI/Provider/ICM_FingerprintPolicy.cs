namespace Brivovik.WMI.Provider
{
    /// <summary>
    /// Counts and rates are exposed as strings and are only converted when stored.
    /// </summary>
    public interface ICM_FingerprintPolicy
    {
        /// <summary>
        /// False acceptance rate (up to 6 digits after the decimal point).
        /// </summary>
        string FingerprintsFalseAcceptRate { get; set; }

        /// <summary>
        /// Minimum number of fingerprints to be enrolled per user.
        /// </summary>
        string FingerprintsMinFingers { get; set; }

        /// <summary>
        /// Maximum number of enrolled fingerprints per user.
        /// </summary>
        string FingerprintsMaxFingers { get; set; }
    }
}
