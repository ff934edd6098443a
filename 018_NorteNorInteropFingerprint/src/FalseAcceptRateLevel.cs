namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Specifies possible values for FalseAcceptRate verification option
    /// </summary>
    public enum FalseAcceptRateLevel
    {
        /// <summary>
        /// Default verification option setting.
        /// </summary>
        Low = 0,

        /// <summary>
        /// Strickt verification option setting.
        /// </summary>
        Medium = 1,

        /// <summary>
        /// Super strickt verification option setting.
        /// </summary>
        High = 2,
    }
}
