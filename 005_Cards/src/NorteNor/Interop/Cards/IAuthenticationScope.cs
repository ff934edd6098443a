using System;
using System.Security;

namespace NorteNor.Interop.Cards
{
    /// <summary>
    /// An authentication scope.
    /// </summary>
    public interface IAuthenticationScope : IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// True while the scope is connected to the devices' data management managers.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Raised when a smart card is added.
        /// </summary>
        event EventHandler<CardEventArgs> CardAdded;

        /// <summary>
        /// Raised when a smart card is removed.
        /// </summary>
        event EventHandler<CardEventArgs> CardRemoved;

        /// <summary>
        /// Opens a connection to the devices' data management managers. This scope is presumed inactive 
        /// immediately after construction and while <see cref="IsConnected"/> is false.
        /// </summary>
        void Activate();

        /// <summary>
        /// Closes a connection to the devices' data management managers. No operations can be performed 
        /// on an inactive scope. This scope is closed and disposed when explicitly disposed.
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Opens a new session with a user associated with a given card.
        /// </summary>
        /// <param name="card">A card to identify a user by. The card must be among the cards in <see cref="IEnrollmentScope.Cards"/>
        /// order to identify the user.</param>
        /// <returns>A user operation object to enroll or authenticate the user;
        /// or <strong>null</strong> if no card was passed or the card was not recognized.</returns>
        IUserOperation IdentifyCard(IAuthenticationCard card);

        /// <summary>
        /// Authenticates a user on the enrolled smart card.
        /// </summary>
        /// <param name="userOperation">An operation to authenticate. The <see cref="IUserOperation.User"/> must have 
        /// valid <see cref="IUserOperation.SecurityId"/> associated.</param>
        /// <param name="card">A card to authenticate on.</param>
        void AuthenticateCard(IUserOperation userOperation, IAuthenticationCard card);

        /// <summary>
        /// Authenticates a user on the enrolled smart card using a PIN.
        /// </summary>
        /// <param name="userOperation">An operation to authenticate. The <see cref="IUserOperation.User"/> must have 
        /// valid <see cref="IUserOperation.SecurityId"/> associated.</param>
        /// <param name="card">A card to authenticate on.</param>
        /// <param name="pin">A smart card PIN.</param>
        void AuthenticateCard(IUserOperation userOperation, IAuthenticationCard card, SecureString pin);
    }
}
