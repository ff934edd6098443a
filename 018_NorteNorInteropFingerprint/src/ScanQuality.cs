namespace NorteNor.Interop.Fingerprint
{
  /// <summary>
  /// Scan quality (direction).
  /// </summary>
  /// <remarks>
  /// Exists information about real defined values.
  /// </remarks>
  public enum ScanQuality
  {
    /// <summary>
    /// No impression available from the sensor.
    /// </summary>
    None = 0,

    /// <summary>
    /// Move finger up.
    /// </summary>
    Up,

    /// <summary>
    /// Move finger down.
    /// </summary>
    Down,

    /// <summary>
    /// Move finger left.
    /// </summary>
    Left,

    /// <summary>
    /// Move finger right.
    /// </summary>
    Right,

    /// <summary>
    /// Insufficient quality for enrollment: excessive shift offset on one or more sides is detected
    /// </summary>
    Insufficient,

    /// <summary>
    /// Good quality: no offsets on each side on further processing that can affect authentication and verification.
    /// </summary>
    Good
  }
}
