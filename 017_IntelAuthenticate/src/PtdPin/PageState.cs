namespace Intel.Authenticate.PtdPin
{
    /// <summary>
    /// An enumeration represent one of three positions for the Ptd Pin Enrollment Page State.
    /// </summary>
    public enum PageState
    {
        /// <summary>
        /// Not currently enrolled.
        /// </summary>
        Enrollment,

        /// <summary>
        /// Is currently enrolled.
        /// </summary>
        UnEnrollment,

        /// <summary>
        /// State is unknown, default.
        /// </summary>
        UnknownState
    }
}
