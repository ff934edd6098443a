namespace NorteNor.OBVIZA.Fingerprint
{
    /// <summary>
    /// False Accept Rate Level values used by the policy.
    /// </summary>
    public enum FalseAcceptRateLevel
    {
        /// <summary>
        /// Low False Accept Rate level which has lower recognition threshold and higher False Accept Rate.
        /// </summary>
        Low = 0,

        /// <summary>
        /// Medium False Accept Rate level with medium recognition threshold and False Accept Rate.
        /// </summary>
        Medium = 1,

        /// <summary>
        /// High False Accept Rate level with higher recognition threshold and lower False Accept Rate.
        /// </summary>
        High = 2,
    }
}
