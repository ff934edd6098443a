/*
 * Provides the shared card plumbing for the authentication views. Activating the tile opens a new
 * authentication scope from the token provider and subscribes to its card and connection events.
 * Each event is moved to the UI thread, filtered to the credential type set by Configure, and
 * mirrored into Cards before the derived OnCardAdded or OnCardRemoved hook runs. Deactivating the
 * tile tears the scope down and reports each remaining card as removed. State and the tile warning
 * follow whether this credential type is verified.
 */
using Caliburn.Micro;
using NorteNor.OBVIZA.Cards.Properties;
using NorteNor.Interop;
using NorteNor.Interop.Cards;
using System.Collections.ObjectModel;
using System.Linq;

namespace NorteNor.OBVIZA.Cards
{
    public abstract class AuthenticationViewModelBase : ScreenWithValidation
    {
        /// <summary>
        /// Pairs a reported card with the scope that produced it, plus display and automation names
        /// for the list.
        /// </summary>
        public class CardViewModel
        {
            public string Name { get; internal set; }
            public string AutomationName { get; internal set; }

            internal IAuthenticationCard Card { get; set; }
            internal IAuthenticationScope Scope { get; set; }
        }

        private readonly ICardsTokenProvider cardsTokenProvider;
        private readonly IPlatformProvider platformProvider;
        private readonly IAuthenticationState authenticationState;
        private readonly AuthenticationTileViewModel tile;

        private string _state;
        public const string AuthenticationState = "Authentication";
        public const string IdentifyState = "Identification";
        public const string SuccessState = "Success";
        /// <summary>
        /// Set by the derived constructor through Configure; it filters card events and is the flag
        /// tested against VerifiedCredentials.
        /// </summary>
        private CredentialTypes credentialType;

        /// <summary>
        /// Non-null only between tile activation and deactivation; the card and warning handlers
        /// return early while it is null.
        /// </summary>
        private IAuthenticationScope authenticationScope;

        protected AuthenticationViewModelBase(
            ICardsTokenProvider cardsTokenProvider,
            IPlatformProvider platformProvider,
            IAuthenticationState authenticationState,
            AuthenticationTileViewModel tile)
        {
            this.tile = tile;
            this.cardsTokenProvider = cardsTokenProvider;
            this.authenticationState = authenticationState;
            this.platformProvider = platformProvider;

            Ctor();
        }

        public string State
        {
            get { return _state; }
            protected set
            {
                if (_state == value)
                    return;

                _state = value;
                NotifyOfPropertyChange(() => State);
            }
        }

        public ObservableCollection<CardViewModel> Cards { get; internal set; }

        private void Ctor()
        {
            Cards = new ObservableCollection<CardViewModel>();
            tile.Activated += (s, args) => OnTileActivated();
            tile.Deactivated += (s, args) => OnTileDeactivated();
        }

        protected void Configure(CredentialTypes credentialType)
        {
            this.credentialType = credentialType;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            if (authenticationState.UserOperation != null)
            {
                // For example, if VerifiedCredentials holds only SmartCard and this view is
                // ContactlessCard, the view opens in the Authentication state rather than Success.
                State = authenticationState.UserOperation.VerifiedCredentials.HasFlag(credentialType) ? 
                    SuccessState : AuthenticationState;
            }
            else
            {
                State = IdentifyState;
            }
        }

        private void OnTileActivated()
        {
            // Each activation gets a new scope; the deactivation handler disposes the previous
            // one.
            authenticationScope = cardsTokenProvider.GetAuthenticationScope();
            authenticationScope.CardAdded += Scope_CardAdded;
            authenticationScope.CardRemoved += Scope_CardRemoved;
            authenticationScope.PropertyChanged += Scope_PropertyChanged;

            // Handlers are attached before Activate, so cards reported during activation are still
            // seen.
            authenticationScope.Activate();
            UpdateWarning();
        }

        private void OnTileDeactivated()
        {
            if (authenticationScope != null)
            {
                // Unsubscribing before Deactivate and Dispose stops events from a scope that is
                // shutting down.
                authenticationScope.CardAdded -= Scope_CardAdded;
                authenticationScope.CardRemoved -= Scope_CardRemoved;
                authenticationScope.PropertyChanged -= Scope_PropertyChanged;

                authenticationScope.Deactivate();
                authenticationScope.Dispose();
                // Nulling the field makes UI-thread callbacks already queued for this scope return
                // without effect.
                authenticationScope = null;
            }
            // The list is copied and Cards emptied first, so each derived OnCardRemoved call
            // already sees an empty collection.
            var removedCards = Cards.ToList();
            Cards.Clear();
            foreach (var removedCard in removedCards)
                OnCardRemoved(removedCard);
        }

        private void OnCardAddedCore(IAuthenticationCard card)
        {
            // Runs later on the UI thread, so the tile may have been deactivated since the event
            // fired.
            if (!tile.IsActive || authenticationScope == null)
                return;

            // Cards of other credential types belong to other views and are ignored here.
            if (card.CardType != credentialType)
                return;

            CardViewModel cardViewModel = new CardViewModel()
            {
                Card = card,
                Name = card.Name,
                Scope = authenticationScope,
                AutomationName = card.CardType.ToDisplayName() + " " + card.Name
            };

            // Added before the hook runs, so Cards.Count inside OnCardAdded includes this card.
            Cards.Add(cardViewModel);        
            OnCardAdded(cardViewModel);
        }

        private void OnCardRemovedCore(IAuthenticationCard card)
        {
            if (!tile.IsActive || authenticationScope == null)
                return;

            if (card.CardType != credentialType)
                return;

            // Matched by reference on the card object; a card never added here is ignored.
            var cardViewModel = Cards.FirstOrDefault(p => p.Card == card);
            if (cardViewModel != null)
            {
                Cards.Remove(cardViewModel);
                OnCardRemoved(cardViewModel);
            }
        }

        protected virtual void OnCardAdded(CardViewModel cardViewModel) { }
        protected virtual void OnCardRemoved(CardViewModel cardViewModel) { }

        private void Scope_CardAdded(object sender, CardEventArgs e)
        {
            if (!(e.Card is IAuthenticationCard card))
                return;

            // Cards is bound to the UI, so changes are posted to the UI thread instead of made on
            // the scope's event thread.
            platformProvider.BeginOnUIThread(() => OnCardAddedCore(card));
        }

        private void Scope_CardRemoved(object sender, CardEventArgs e)
        {
            if (!(e.Card is IAuthenticationCard card))
                return;

            platformProvider.BeginOnUIThread(() => OnCardRemovedCore(card));
        }

        private void Scope_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to IsConnected affect the warning; other property changes are ignored.
            if (e.PropertyName == nameof(authenticationScope.IsConnected))
            {
                platformProvider.BeginOnUIThread(UpdateWarning);
            }
        }

        protected bool IsAuthenticated()
        {
            // True only when a user is identified and this view's credential flag is set in their
            // verified credentials.
            return authenticationState.UserOperation != null && authenticationState.UserOperation.VerifiedCredentials.HasFlag(credentialType);
        }

        protected void UpdateWarning()
        {
            if (!tile.IsActive || authenticationScope == null)
                return;
            // Order of precedence: verified clears the warning, a disconnected scope shows the
            // not-connected triangle, otherwise no notification.
            if ( IsAuthenticated() )
            {
                tile.Notification = null;
                return;
            }
            if (!authenticationScope.IsConnected)
            {
                tile.Notification = new TriangleNotificationViewModel(Resources.Cards_Warning_NotConnected);
                return;
            }
            tile.Notification = null;
        }
    }
}
