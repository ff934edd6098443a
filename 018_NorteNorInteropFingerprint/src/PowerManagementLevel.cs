namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Specifies possible vallues for PowerManagementLevel verification option
    /// </summary>
    public enum PowerManagementLevel
  {
        /// <summary>
        /// Disable SelectiveSuspend.
        /// </summary>
        SelectiveSuspendOff = 0,

        /// <summary>
        /// Optimized setting with enabled SelectiveSuspend.
        /// </summary>
        SelectiveSuspendOptimized = 1,

        /// <summary>
        /// Max timeout setting with enabled SelectiveSuspend.
        /// </summary>
        SelectiveSuspendOn = 2,
    }
}
