namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Sends a message to the user.
    /// </summary>
    public interface IMessageScope
    {
        /// <summary>
        /// Gets the message content.
        /// </summary>
        /// <value>
        /// The message content.
        /// </value>
        string Message { get; }

        /// <summary>
        /// Gets the message type.
        /// </summary>
        /// <value>
        /// The message type.
        /// </value>
        MessageType MessageType { get; }

        /// <summary>
        /// Gets the buttons.
        /// </summary>
        /// <value>
        /// The buttons.
        /// </value>
        MessageButtons MessageButtons { get; }

        /// <summary>
        /// Selects the message button.
        /// </summary>
        /// <param name="button">The selected button.</param>
        void Select(MessageButtons button);
    }
}
