using System;
using System.Collections.Generic;
using System.Security;

namespace NorteNor.Interop.Cards
{
    /// <summary>
    /// A smart card enrollment scope.
    /// </summary>
    public interface IEnrollmentScope : IDisposable
    {
        /// <summary>
        /// Raised when a card is inserted.
        /// </summary>
        event EventHandler<CardEventArgs> CardAdded;

        /// <summary>
        /// Raised when a card is removed.
        /// </summary>
        event EventHandler<CardEventArgs> CardRemoved;

        /// <summary>
        /// A collection of enrollment cards.
        /// </summary>
        IEnumerable<IEnrollmentCard> Cards { get; }

        /// <summary>
        /// Opens a connection to the devices' data management managers. The enrollment scope (this interface) 
        /// is presumed inactive immediately after construction.
        /// </summary>
        void Activate();

        /// <summary>
        /// Closes a connection to the devices' data management managers. No operations can be performed on an 
        /// inactive scope. The scope is closed and disposed when explicitly disposed.
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Delete `smart_card_userid` directory from the smart card asynchronously.
        /// </summary>
        /// <param name="card">A card to unenroll.</param>
        void Unenroll(IEnrollmentCard card);

        /// <summary>
        /// Writes data from the <see cref="IEnrollmentCard.Name"/> property into the smart card's `card_name`
        /// object; creates`smart_card_userid` directory and writes `smartcarduid`, `protector.xxml` and `UPEK_TokenData`
        /// files into it, after successfully verifying a fingerprint. Adds the given card to the <see cref="Cards"/>
        /// collection. This method returns immediately; the actual operation is performed on a background thread. Any
        /// exceptions thrown on that thread are marshalled onto this thread and thrown from the <see cref="IDisposable.Dispose()"/>
        /// method. Exceptions may also be thrown from the <see cref="IDisposable.Dispose()"/> method by pending enrollment operations.
        /// </summary>
        /// <param name="card">An enrollment card to enroll.</param>
        void Enroll(IEnrollmentCard card);
    
        /// <summary>
        /// Perform authentication and enrollment using a PIN if the card requires it.
        /// </summary>
        /// <param name="card">A card to enroll.</param>
        /// <param name="pin">A smart card PIN.</param>
        void Enroll(IEnrollmentCard card, SecureString pin);

        /// <summary>
        /// Change the name of a given card. If the card has not yet been enrolled, its name will remain modified until
        /// the next <see cref="Enroll(IEnrollmentCard)"/> operation. If the card has been enrolled, its name will be immediately updated
        /// on the card.
        /// </summary>
        /// <param name="card">An enrolled card.</param>
        /// <param name="newCardName">A new card name.</param>
        void ChangeCardName(IEnrollmentCard card, string newCardName);

        /// <summary>
        /// Clears the `smart_card_userid`. The smart card is authenticated prior clearing it.
        /// </summary>
        /// <param name="card">A card to clear.</param>
        void ClearData(IEnrollmentCard card);

        /// <summary>
        /// Clears the `smart_card_userid`. The smart card is authenticated prior clearing it. Use PIN if the card requires it.
        /// </summary>
        /// <param name="card">A card to clear.</param>
        /// <param name="pin">A smart card PIN.</param>
        void ClearData(IEnrollmentCard card, SecureString pin);
    }
}
