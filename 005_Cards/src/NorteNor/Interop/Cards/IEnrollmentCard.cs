using System;
using System.ComponentModel;

namespace NorteNor.Interop.Cards
{
    /// <summary>
    /// An enrollment smart card.
    /// </summary>
    public interface IEnrollmentCard : INotifyPropertyChanged
    {
        /// <summary>
        /// The card name. This property is always changeable even if the card is read-only. However, the
        /// new value is stored on the card only if it is not read-only and the name is validated.
        /// The card's <see cref="INotifyPropertyChanged.PropertyChanged"/> event is raised when the new
        /// value is stored on the card.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Returns true when the card can be enrolled: when it is present, has enough space and its data is not locked.
        /// </summary>
        bool CanEnroll { get; }

        /// <summary>
        /// The card's credential type.
        /// </summary>
        CredentialTypes CardType { get; }

        /// <summary>
        /// Returns true when the card is enrolled with a finger; false otherwise.
        /// </summary>
        bool IsEnrolled { get; }

        /// <summary>
        /// This card's reader name if it is a PC/SC token; or null otherwise.
        /// </summary>
        string ReaderName { get; }

        /// <summary>
        /// Returns true when the card is connected to a reader.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// A unique smart card identifier.
        /// </summary>
        Guid TokenId { get; }
    }
}
