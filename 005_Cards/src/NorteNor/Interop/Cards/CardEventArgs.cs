using System;

namespace NorteNor.Interop.Cards
{
    /// <summary>
    /// Event parameters relating to a smart card.
    /// </summary>
    public class CardEventArgs : EventArgs
    {
        /// <summary>
        /// A token handle.
        /// </summary>
        public object Card { get; private set; }

        /// <param name="card"> A token handle. </param>
        public CardEventArgs(object card)
        {
            // Stored as given; a null card is not rejected here, so handlers must allow for it.
            Card = card;
        }
    }
}
