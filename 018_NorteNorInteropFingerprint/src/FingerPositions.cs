using System;

namespace NorteNor.Interop.Fingerprint
{
  /// <summary>
  /// Positions of fingers.
  /// </summary>
  [Flags]
  public enum FingerPositions : uint
  {
    /// <summary>
    /// Finger is not identified.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Right thumb.
    /// </summary>
    RightThumb = 32,

    /// <summary>
    /// Right index finger.
    /// </summary>
    RightIndex = 64,

    /// <summary>
    /// Right middle finger.
    /// </summary>
    RightMiddle = 128,

    /// <summary>
    /// Right ring finger.
    /// </summary>
    RightRing = 256,

    /// <summary>
    /// Right little (pinky) finger.
    /// </summary>
    RightLittle = 512,

    /// <summary>
    /// Left thumb.
    /// </summary>
    LeftThumb = 16,

    /// <summary>
    /// Left index finger.
    /// </summary>
    LeftIndex = 8,

    /// <summary>
    /// Left middle finger.
    /// </summary>
    LeftMiddle = 4,

    /// <summary>
    /// Left ring finger.
    /// </summary>
    LeftRing = 2,

    /// <summary>
    /// Left little (pinky) finger.
    /// </summary>
    LeftLittle = 1,
  }
}
