using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using NorteNor.Interop.Core;
using TalleLia;

namespace NorteNor.Interop.Cards
{
    /// <summary>
    /// The cards token provider over the card engine (TalleLia): cards presented in the readers,
    /// identified by the user written on them, verified (with the card's PIN where it has one),
    /// enrolled, deleted and cleared.
    /// </summary>
    public class CardsTokenProvider : ICardsTokenProvider
    {
        public IEnrollmentScope GetEnrollmentScope(IUserOperation userOperation)
        {
            return new EnrollmentScope(userOperation.ValidateUserOperationCore());
        }

        public IAuthenticationScope GetAuthenticationScope()
        {
            return new AuthenticationScope();
        }

        /// <summary>The engine's cards as they come and go; each is reported as added or removed.</summary>
        private abstract class Scope : IDisposable, INotifyPropertyChanged
        {
            private readonly List<Card> cards = new List<Card>();
            private CardEngine engine;

            public event EventHandler<CardEventArgs> CardAdded;
            public event EventHandler<CardEventArgs> CardRemoved;
            public event PropertyChangedEventHandler PropertyChanged;

            public bool IsConnected => engine != null;

            protected IEnumerable<Card> Current
            {
                get { lock (cards) return cards.ToArray(); }
            }

            public void Activate()
            {
                this.ValidateNotActivated(engine != null);
                engine = new CardEngine(); // CLSID of the TalleLia card engine
                engine.OnCardPresented += Presented;
                engine.OnCardRemoved += Removed;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
                engine.Start(GetHashCode());
            }

            public void Deactivate()
            {
                if (engine == null)
                    return;
                engine.Stop();
                engine = null;
                foreach (var card in Current)
                    Removed(card.ReaderName);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
            }

            public void Dispose()
            {
                Deactivate();
            }

            protected Card Validate(object card)
            {
                this.ValidateActivated(engine != null);
                var known = card as Card;
                if (known == null || !Current.Contains(known))
                    throw new ArgumentException("The card is not a card of this scope.", nameof(card));
                return known;
            }

            protected IUserOperation Identify(Card card)
            {
                var name = engine.Identify(card.ReaderName, (int)UserNameType.DomainSamName);
                return name == null ? null : DPEnvironment.UserOperationFactory.Create(UserName.Parse(name));
            }

            private void Presented(int listenerHash, string readerName, object inserted)
            {
                var card = new Card((IUserInsertedCard)inserted);
                lock (cards)
                    cards.Add(card);
                CardAdded?.Invoke(this, new CardEventArgs(card));
            }

            private void Removed(string readerName)
            {
                Card card;
                lock (cards)
                {
                    card = cards.FirstOrDefault(p => p.ReaderName == readerName);
                    cards.Remove(card);
                }
                if (card == null)
                    return;
                card.Disconnect();
                CardRemoved?.Invoke(this, new CardEventArgs(card));
            }
        }

        private sealed class AuthenticationScope : Scope, IAuthenticationScope
        {
            public IUserOperation IdentifyCard(IAuthenticationCard card)
            {
                return card == null ? null : Identify(Validate(card));
            }

            public void AuthenticateCard(IUserOperation userOperation, IAuthenticationCard card)
            {
                Authenticate(userOperation, Validate(card), null);
            }

            public void AuthenticateCard(IUserOperation userOperation, IAuthenticationCard card, SecureString pin)
            {
                Authenticate(userOperation, Validate(card), pin?.ToUnicodeString());
            }

            private static void Authenticate(IUserOperation userOperation, Card card, string pin)
            {
                var core = userOperation.ValidateUserOperationCore();
                card.Inserted.Authenticate(core.ComOperation, pin);
                core.RaiseVerifiedCredentialsChanged(card.CardType);
            }
        }

        private sealed class EnrollmentScope : Scope, IEnrollmentScope
        {
            private readonly IUserOperationCore userOperation;

            public EnrollmentScope(IUserOperationCore userOperation)
            {
                this.userOperation = userOperation;
            }

            public IEnumerable<IEnrollmentCard> Cards => Current;

            public void Enroll(IEnrollmentCard card)
            {
                Enroll(card, null);
            }

            public void Enroll(IEnrollmentCard card, SecureString pin)
            {
                var known = Validate(card);
                known.Inserted.Enroll(userOperation.ComOperation, known.Name, pin?.ToUnicodeString());
                userOperation.SetCredentialEnrollmentState(known.CardType, true);
                known.Refresh();
            }

            public void Unenroll(IEnrollmentCard card)
            {
                var known = Validate(card);
                known.Inserted.Delete(userOperation.ComOperation);
                userOperation.SetCredentialEnrollmentState(known.CardType, false);
                known.Refresh();
            }

            /// <summary>An enrolled card keeps its new name once enrolled again.</summary>
            public void ChangeCardName(IEnrollmentCard card, string newCardName)
            {
                Validate(card).Name = newCardName;
            }

            public void ClearData(IEnrollmentCard card)
            {
                ClearData(card, null);
            }

            public void ClearData(IEnrollmentCard card, SecureString pin)
            {
                var known = Validate(card);
                known.Inserted.ClearData(userOperation.OperationHandle, pin?.ToUnicodeString(), false);
                known.Refresh();
            }
        }

        /// <summary>A card in a reader; it stays known after removal, disconnected.</summary>
        private sealed class Card : IAuthenticationCard, IEnrollmentCard
        {
            private string name;

            public Card(IUserInsertedCard inserted)
            {
                Inserted = inserted;
                ReaderName = inserted.ReaderName;
                name = inserted.Name;
                IsConnected = true;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public IUserInsertedCard Inserted { get; }
            public bool IsReadOnly => Inserted.ReadOnly;
            public bool CanEnroll => IsConnected && !Inserted.ReadOnly;
            public CredentialTypes CardType => (CredentialTypes)Inserted.Type;
            public bool IsEnrolled => Inserted.EnrollmentStatus == CARD_ENROLLMENT_STATUS.CES_TRUE;
            public string ReaderName { get; private set; }
            public bool IsConnected { get; private set; }
            public Guid TokenId => new Guid(Inserted.TokenId);

            public string Name
            {
                get { return name; }
                set
                {
                    name = value;
                    Notify(nameof(Name));
                }
            }

            public void Refresh()
            {
                Notify(nameof(IsEnrolled));
                Notify(nameof(TokenId));
            }

            public void Disconnect()
            {
                IsConnected = false;
                ReaderName = null;
                Notify(nameof(IsConnected));
                Notify(nameof(ReaderName));
            }

            private void Notify(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
