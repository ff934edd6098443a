using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Defines the single finger enrollment operation.
    /// Use for: Touch sensor.
    /// </summary>
    public interface ISingleFingerEnrollmentScope : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets the scan range needed for enrollment of currently enrolling finger.
        /// </summary>
        int ScanRange { get; }

        /// <summary>
        /// Gets the scan number needed for currently enrolling finger.<see cref="IMultiFingerEnrollmentScope.ScanRange"/>
        /// </summary>
        int ScanNumber { get; }

        /// <summary>
        /// Provides a message for user.
        /// Use instead of ScanQuality.
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Provides information about scan validity for current using full frame preview image.
        /// Use instead of ScanQuality.
        /// </summary>
        bool IsScanFailure { get; }

        /// <summary>
        /// Gets the current finger.
        /// </summary>
        FingerPositions CurrentFinger { get; }

        /// <summary>
        /// Occurs when enrollment is completed.
        /// </summary>
        event EventHandler<EventArgs> Completed;

        /// <summary>
        /// Cancel this instance.
        /// Note: The Complete event will fire after the task completed.
        /// </summary>
        Task Cancel();
    }
}
