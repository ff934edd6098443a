namespace NorteNor.OBVIZA.Fingerprint
{
    /// <summary>
    /// Policy keys for fingerprint policies.
    /// </summary>
    public static class PolicyKeysFingerprint
    {
        /// <summary>
        /// Minimum enrolled Fingerprints policy key.
        /// </summary>
        public const string MinimumEnrolledFingers = "60186104-3EC2-4DA0-A0F5-7EC4E89AB935";

        /// <summary>
        /// Maximum enrolled Fingerprints policy key.
        /// </summary>
        public const string MaximumEnrolledFingers = "D8332693-1D40-4712-9ACA-145B35DE1A61";

        /// <summary>
        /// False Accept Rate policy key for Fingerprint unified authentication.
        /// </summary>
        public const string FalseAcceptRateLevel = "060182B1-D616-48B8-B44B-97BC84A6EEFD";

        /// <summary>
        /// PowerManagementLevel policy key for the Fingerprint reader.
        /// </summary>
        public const string PowerManagementLevel = "185D7728-9467-405C-908A-A9ED1FF79190";


        /// <summary>
        /// Enable or disable Sound feedback in Fingerprint unified authentication.
        /// </summary>
        public const string IsSoundFeedbackEnabled = "ADBE728B-8883-4931-A782-19F368CCA4B9";
    }
}
