using System;
using System.ComponentModel;

namespace NorteNor.Interop.Bluetooth
{
    /// <summary>
    /// Authentication scope represents the "context" for authentication operation.
    /// As opposed to calling database directly.
    /// 
    /// Scope can be created in any state(with or without paired device present), but it is only
    /// usable when it is returned from IBluetoothTokenProvider.GetAuthenticationScope(),
    /// i.e. after all prerequisites of authentication are fullfilled.
    /// 
    /// After using authentication scope should be disposed. This is to ensure not leaving stale state anywhere in
    /// the system.
    /// 
    /// No matter how many times auth scope were activated/deactivated, it will have the state set at the time when
    /// it's disposed.
    /// 
    /// NOTE: If an error condition has occured(i.e. connection lost or credential store is invalid),
    /// Identify or Authenticate should throw.
    /// </summary>
    public interface IAuthenticationScope : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Device added event.
        /// </summary>
        event EventHandler<DeviceEventArgs<IAuthenticationDevice>> DeviceAdded;
        /// <summary>
        /// Device removed event.
        /// </summary>
        event EventHandler<DeviceEventArgs<IAuthenticationDevice>> DeviceRemoved;

        /// <summary>
        /// Returns true if scope is connected.
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// Returns true if scope is enabled.
        /// </summary>
        bool IsEnabled { get; }
        /// <summary>
        /// Activates the scope (start authenticating engine), asynchronously.
        /// This makes the state of IsEnabled true, which in turn raises notification for binding framework.
        /// </summary>
        void Activate();
        /// <summary>
        /// Deactivates the scope (stops authenticating engine), asynchronously.
        /// This makes the state of IsEnabled false, which in turn notifies binding framework.
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Identifies the user (returns the user record from the enrollments database).
        /// </summary>
        /// <param name="device">Device to use for identification.</param>
        IUserOperation Identify(IAuthenticationDevice device);

        /// <summary>
        /// Verifies the credentials attribute (the authentication factor) with matching method
        /// of the authenticationDevice.
        /// </summary>
        /// <param name="userOperation">User row in the enrollments database.</param>
        /// <param name="device">Device to use for authentication.</param>
        void Authenticate(IUserOperation userOperation, IAuthenticationDevice device);
    }
}
