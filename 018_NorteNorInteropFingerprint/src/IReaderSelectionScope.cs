using System;
using System.ComponentModel;

namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Defines reader type selection.
    /// </summary>
    public interface IReaderSelectionScope : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        FeedbackStatus Status { get; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        string Message { get; }

        /// <summary>
        /// Occurs when reader is selected.
        /// </summary>
        event EventHandler ReaderSelected;
    }
}
