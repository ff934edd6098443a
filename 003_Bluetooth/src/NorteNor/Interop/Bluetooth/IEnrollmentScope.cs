using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace NorteNor.Interop.Bluetooth
{
    /// <summary>
    /// Enrollment scope is the "context" for enrollment of the token credential of the user in the enrollments database.
    /// Scope can be created in any state(with or without paired device present), but it is only
    /// usable when it is returned from IBluetoothTokenProvider.GetEnrollmentScope().
    /// 
    /// After using enrollment scope should be disposed. This is to ensure not leaving stale state anywhere in
    /// the system.
    /// </summary>
    public interface IEnrollmentScope : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Notifies when device was added to view.
        /// </summary>
        event EventHandler<DeviceEventArgs<IEnrollmentDevice>> DeviceAdded;

        /// <summary>
        /// Notifies when device has left the view.
        /// </summary>
        event EventHandler<DeviceEventArgs<IEnrollmentDevice>> DeviceRemoved;

        /// <summary>
        /// Returns list of devices.
        /// </summary>
        IEnumerable<IEnrollmentDevice> Devices { get; }

        /// <summary>
        /// Returns true if scope is connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Returns true if scope is enabled.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Activates the scope (start enumerating), asynchronously.
        /// This makes the state of IsEnabled true, which in turn raises notification for binding framework
        /// Notifies of device added/removed.
        /// </summary>
        void Activate();

        /// <summary>
        /// Deactivates the scope (stops enumerating), asynchronously.
        /// This makes the state of IsEnabled false, which in turn notifies binding framework.
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Deletes bluetooth credential from enrollment database.
        /// Device is disconnected after this call.
        /// </summary>
        /// <param name="device">Device whose credential will be deleted.</param>
        void Unenroll(IEnrollmentDevice device);

        /// <summary>
        /// Enrolls bluetooth credential in the enrollment database.
        /// Device is disconnected after this call.
        /// </summary>
        /// <param name="device">Device whose credential will be enrolled</param>
        void Enroll(IEnrollmentDevice device);
    }
}
