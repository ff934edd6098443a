using System.ComponentModel;

namespace NorteNor.Interop.Cards
{
    /// <summary>
    /// An authentication smart card.
    /// </summary>
    public interface IAuthenticationCard : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns true when the card is read-only and enrollment is not permitted.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// The card's credential type.
        /// </summary>
        CredentialTypes CardType { get; }

        /// <summary>
        /// This card's name if one has been assigned to it; or null otherwise.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// This card's reader name if it is a PC/SC token; or null otherwise.
        /// </summary>
        string ReaderName { get; }
    }
}
