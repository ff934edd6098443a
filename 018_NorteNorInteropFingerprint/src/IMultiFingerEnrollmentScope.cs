using System;
using System.ComponentModel;
using System.Threading.Tasks;


namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Defines the multi finger enrollment operation.
    /// </summary>
    public interface IMultiFingerEnrollmentScope : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Provides scan number that is needed for currently enrolling finger fo at least 4 fps.
        /// Note: need +1 for greater then 3 fps
        /// </summary>
        int ScanNumber { get; }

        /// <summary>
        /// Provides scan quality that is needed after each scan that was successfully obtained for every currently enrolling finger 
        /// using at least 4 fps.
        /// </summary>
        ScanQuality[] ScanQuality { get; }

        /// <summary>
        /// Provides a number of fingers that can be scanned at one moment
        /// </summary>
        int ScanRange { get; }

        /// <summary>
        /// Provides a number of fingers that are currently being enrolled. Dependant on MaxFingers property that is hardware requirement.
        /// </summary>
        FingerPositions CurrentFingers { get; }

        /// <summary>
        /// Provides a maximum number of fingers that can be enrolled with the current reader
        /// At least 4 fps.
        /// </summary>
        FingerPositions MaximumFingers { get; }

        /// <summary>
        /// Provides a message for user that works.
        /// At least 3 fps.
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Gets a preview bitmap handle of the currently enrolling finger.
        /// The engine does not maintain scans reception and opens the controller connection until GetPreviewImage function is called. Upon the function return the controller is closed.
        /// </summary>
        IntPtr PreviewBitmapHandle { get; }

        /// <summary>
        /// Toogles the finger for enrollment operation
        /// </summary>
        /// <param name="fingerPosition">The finger position.</param>
        void ToogleFinger(FingerPositions fingerPosition);

        /// <summary>
        /// Cancel this instance.
        /// Note: The Complete event will fire after the task completed.
        /// </summary>
        Task Cancel();

        /// <summary>
        /// Occures when enrollment is completed.
        /// </summary>
        event EventHandler Completed;
    }
}
