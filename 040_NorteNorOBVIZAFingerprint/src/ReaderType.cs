namespace NorteNor.OBVIZA.Fingerprint
{
    /// <summary>
    /// The readers types supported by Fingerprint SDK.
    /// </summary>
    public enum ReaderType
    {
        /// <summary>
        /// Reader type is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Swipe fingerprint reader.
        /// </summary>
        Swipe = 1,

        /// <summary>
        /// Touch fingerprint reader.
        /// </summary>
        Touch = 2,

        /// <summary>
        /// Touch fingerprint reader capable of acquiring slap/flat images.
        /// </summary>
        TouchMultifinger = 3,
    }
}
