using System;

namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Buttons that may be contained by the message box.
    /// </summary>
    [Flags]
    public enum MessageButtons
    {
        /// <summary>
        /// Button N/A.
        /// </summary>
        None = 0,

        /// <summary>
        /// Yes button.
        /// </summary>
        Yes = 1,

        /// <summary>
        /// No button.
        /// </summary>
        No = 2,

        /// <summary>
        /// OK button.
        /// </summary>
        OK = 4,

        /// <summary>
        /// Cancel button.
        /// </summary>
        Cancel = 8,
    }
}
