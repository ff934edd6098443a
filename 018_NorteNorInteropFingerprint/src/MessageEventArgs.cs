using System;

namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// A message returned in response.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the message scope.
        /// </summary>
        /// <value>
        /// The message scope.
        /// </value>
        public IMessageScope MessageScope { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageEventArgs"/> class.
        /// </summary>
        /// <param name="messageScope">The message scope.</param>
        /// <exception cref="System.ArgumentNullException">messageScope</exception>
        public MessageEventArgs(IMessageScope messageScope)
        {
            // Checked here so handlers of MessageReceived can read Message, MessageType and
            // buttons without a null test.
            if (messageScope == null)
            {
                throw new ArgumentNullException("messageScope");
            }
            // The setter is private, so the scope cannot be swapped after construction.
            MessageScope = messageScope;
        }
    }
}
