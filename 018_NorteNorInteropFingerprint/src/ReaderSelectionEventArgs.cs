using System;

namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Provides access to reader type selection.
    /// </summary>
    public class ReaderSelectionEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the reader selection scope.
        /// </summary>
        /// <value>
        /// The reader selection scope.
        /// </value>
        public IReaderSelectionScope ReaderSelectionScope { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReaderSelectionEventArgs"/> class.
        /// </summary>
        /// <param name="readerSelectionScope">The reader selection scope.</param>
        public ReaderSelectionEventArgs(IReaderSelectionScope readerSelectionScope)
        {
            // Unlike the other event args, null is not rejected here, so ReaderSelecting handlers
            // should check ReaderSelectionScope before use.
            ReaderSelectionScope = readerSelectionScope;
        }
    }
}
