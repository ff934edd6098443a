namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Enumeration of enrollment statuses.
    /// </summary>
  public enum FeedbackStatus
  {
    /// <summary>No status.</summary>
    None = 0,

    /// <summary>The reader is paused.</summary>
    Warning,

    /// <summary>Reader is disconnexted.</summary>
    Disconnected,

    /// <summary>Reader is connected and ready to use.</summary>
    Ready,

    /// <summary>Reader is touched.</summary>
    Touched,

    /// <summary>Enrolment operation is successfully completed.</summary>
    Success,

    /// <summary>Enrolment operation is finished with failure.</summary>
    Failure,

    /// <summary>Reader is locked.</summary>
    Locked
  }
}
