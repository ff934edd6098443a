using System;
using System.ComponentModel;

namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Defines Enroll or Save operation according to the reader type.
    /// </summary>
    public interface IEnrollmentScope : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets the enrolled fingers.
        /// </summary>
        /// <value>
        /// The enrolled fingers.
        /// </value>
        FingerPositions EnrolledFingers { get; }

        /// <summary>
        /// Indicates whether enough fingers is enrolled so Save() operation can begin.
        /// </summary>
        /// <value>
        ///   <c>true</c> if minimum required fingers is enrolled; otherwise, <c>false</c>.
        /// </value>
        bool CanSave { get; }

        /// <summary>
        /// Indicates whether reader is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if reader is connected; otherwise, <c>false</c>.
        /// </value>
        bool IsConnected { get; }

        /// <summary>
        /// Required fingers count for enrollment.
        /// </summary>
        /// <value>
        /// Requred fingers count for enrolment.
        /// </value>
        int RequiredFingersCount { get; }

        /// <summary>
        /// Occurs when any finger is selected for enrollment operation.
        /// </summary>
        /// <seealso cref="SelectFinger"/>
        event EventHandler<EventArgs> FingerSelecting;

        /// <summary>
        /// Occurs when user needs to select a physical reader.
        /// </summary>
        event EventHandler<ReaderSelectionEventArgs> ReaderSelecting;

        /// <summary>
        /// Occurs when new message is received.
        /// </summary>
        event EventHandler<MessageEventArgs> MessageReceived;

        /// <summary>
        /// Occures when <see cref="SelectFinger"/> method is called.
        /// </summary>
        event EventHandler<FingerEnrollmentEventArgs> FingerEnrollmentStarted;

        /// <summary>
        /// Gets the reader type.
        /// </summary>
        /// <value>
        /// The reader type.
        /// </value>
        ReaderType ReaderType { get; }

        /// <summary>
        /// Gets the storage type.
        /// </summary>
        /// <value>
        /// The storage type.
        /// </value>
        StorageType StorageType { get; }

        /// <summary>
        /// Activates the enrollment operation.
        /// </summary>
        void Activate();

        /// <summary>
        /// Deactivates the enrollment operation.
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Selects the finger for enrolment.
        /// </summary>
        /// <param name="fingerPosition">The finger for enrolment.</param>
        void SelectFinger(FingerPositions fingerPosition);

        /// <summary>
        /// Saves the enrolled fingerprints.
        /// </summary>
        void Save();
    }
}
