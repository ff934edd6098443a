namespace NorteNor.Interop.Fingerprint
{
  /// <summary>
  /// Policy keys.
  /// </summary>
  public static class PolicyKeysFingerprint
  {
    /// <summary>
    /// Minimums the enrolled fingers.
    /// </summary>
    public const string MinimumEnrolledFingers = "60186104-3EC2-4DA0-A0F5-7EC4E89AB935";

    /// <summary>
    /// Maximums the enrolled fingers.
    /// </summary>
    public const string MaximumEnrolledFingers = "D8332693-1D40-4712-9ACA-145B35DE1A61";

    /// <summary>
    /// The false accept rate verification option
    /// </summary>
    public const string FalseAcceptRateLevel = "060182B1-D616-48B8-B44B-97BC84A6EEFD";

    /// <summary>
    /// The power management level
    /// </summary>
    public const string PowerManagementLevel = "185D7728-9467-405C-908A-A9ED1FF79190";

    /// <summary>
    /// Flag indicating whether beeps
    /// </summary>
    public const string IsSoundFeedbackEnabled = "ADBE728B-8883-4931-A782-19F368CCA4B9";
  }
}
