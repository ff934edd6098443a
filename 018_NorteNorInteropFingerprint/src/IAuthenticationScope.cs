using System;
using System.ComponentModel;

namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Authentication operation interface
    /// </summary>
    public interface IAuthenticationScope : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Returns readable message
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Checks reader connection
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Specifies performing user operation
        /// </summary>
        IUserOperation UserOperation { get; }

        /// <summary>
        /// AuthenticationFailed event
        /// </summary>
        event EventHandler<EventArgs> AuthenticationFailed;

        /// <summary>
        /// AuthenticationSucceeded event
        /// </summary>
        event EventHandler<EventArgs> AuthenticationSucceeded;

        /// <summary>
        /// Specifies user operation
        /// </summary>
        /// <param name="userOperation">User operation interface</param>
        void SetUserOperation(IUserOperation userOperation);

        /// <summary>
        /// Activates the authentication operation.
        /// </summary>
        void Activate();

        /// <summary>
        /// Deactivates the authentication operation.
        /// </summary>
        void Deactivate();
    }
}
