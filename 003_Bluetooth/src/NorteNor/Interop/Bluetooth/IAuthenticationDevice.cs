using System.ComponentModel;
using System;

namespace NorteNor.Interop.Bluetooth
{
    /// <summary>
    /// A device as seen during authentication; IsEnrolled asks about one user's credentials, not
    /// the device's overall state.
    /// </summary>
    public interface IAuthenticationDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when the device's pairing state changes; IsPaired in the arguments gives the new
        /// state.
        /// </summary>
        event EventHandler<DevicePairingEventArgs> PairingChanged;

        string Name { get; }

        /// <summary>
        /// Device user name if present.
        /// </summary>
        IUserName UserName { get; }

        /// <summary>
        /// Returns True if device is paired.
        /// </summary>
        bool IsPaired { get; }

        /// <summary>
        /// Returns true if the specified user has any credentials associated with the device.
        /// </summary>
        /// <param name="userOperation">User record in the device enrollment database.</param>
        bool IsEnrolled(IUserOperation userOperation);
    }
}
