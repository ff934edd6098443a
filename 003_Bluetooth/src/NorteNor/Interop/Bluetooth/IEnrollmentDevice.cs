using System.ComponentModel;
using System;
namespace NorteNor.Interop.Bluetooth
{
    /// <summary>
    /// A device as seen during enrollment; visible, paired and enrolled are separate flags, so a
    /// paired device may still be unenrolled.
    /// </summary>
    public interface IEnrollmentDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// Fires when device's enrollment state changes (unenrolled &lt;-&gt; enrolled).
        /// </summary>
        event EventHandler<DevicePairingEventArgs> PairingChanged;

        /// <summary>
        /// Device name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns true if device visible/discoverable.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Returns true if device is paired.
        /// </summary>
        bool IsPaired { get; }

        /// <summary>
        /// Returns true if device is enrolled.
        /// </summary>
        bool IsEnrolled { get; }
    }
}
