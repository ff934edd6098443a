namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Engine that is based on different types of devices
    /// </summary>
    public enum ReaderType
    {
        /// <summary>
        /// Reader type has not been determined.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The swipe reader
        /// </summary>
        Swipe,

        /// <summary>
        /// The touch reader
        /// </summary>
        Touch,

        /// <summary>
        /// The multifinger touch reader
        /// </summary>
        TouchMultifinger,
    }
}
