namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Icon that appears in the message box.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// No icon is displayed.
        /// </summary>
        None = 0,

        /// <summary>
        /// Icon is a red circle with a white X.
        /// </summary>
        Error,

        /// <summary>
        /// Icon is a yellow triangle with a black exclamation point.
        /// </summary>
        Warning,

        /// <summary>
        /// Icon is a yellow question mark.
        /// </summary>
        Question,

        /// <summary>
        /// Icon is a white circle with a black letter i in it.
        /// </summary>
        Information
    }
}
