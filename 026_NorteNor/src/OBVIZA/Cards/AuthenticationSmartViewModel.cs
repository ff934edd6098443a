/*
 * Drives smart-card sign-in, which needs a selected card, a PIN and, when nobody is identified
 * yet, a user name. Card events from the base class update the selection and may navigate here.
 * The UserName, Pin and SelectedCard setters re-raise CanEnterPin, which gates EnterPin. EnterPin
 * builds a user operation from the typed name when the shared state has none, then verifies the
 * card with the PIN on a background thread. Failures are reported through the validator against
 * the name or the PIN field.
 */
using Caliburn.Micro;
using NorteNor.OBVIZA.Cards.Properties;
using NorteNor.OBVIZA.Framework;
using NorteNor.Interop;
using NorteNor.Interop.Cards;
using System;
using System.Security;
using System.Threading.Tasks;

namespace NorteNor.OBVIZA.Cards
{
    [Extension("5E76674C-31B3-4FCF-877D-7CB1EFAF457F", "31183B31-37D0-4AFA-B581-FDAC3E3A239D")]
    public class AuthenticationSmartViewModel : AuthenticationViewModelBase, IExtension
    {
        private readonly IBusyManager busyManager;
        private readonly INavigationManager navigationManager;
        private readonly IAuthenticationState authenticationState;
        private readonly IUserOperationFactory userOperationFactory;
        private readonly AuthenticationTileViewModel tile;

        private CardViewModel _selectedCard;
        private string _userName;
        private SecureString _pin;
        /// <summary>
        /// Set whenever the tile raises Activated; OnCardAdded measures the delay since then.
        /// </summary>
        private DateTime tileActivationTime;

        public AuthenticationSmartViewModel(
            IBusyManager busyManager, 
            INavigationManager navigationManager,
            ICardsTokenProvider cardsTokenProvider,
            IPlatformProvider platformProvider, 
            IAuthenticationState authenticationState,
            IUserOperationFactory userOperationFactory,
            AuthenticationTileViewModel tile)
            : base(cardsTokenProvider, platformProvider, authenticationState, tile)
        {
            this.busyManager = busyManager;
            this.navigationManager = navigationManager;
            this.authenticationState = authenticationState;
            this.userOperationFactory = userOperationFactory;
            this.tile = tile;

            Configure(CredentialTypes.SmartCard);

            Ctor();
        }

        public CardViewModel SelectedCard
        {
            get { return _selectedCard; }
            private set
            {
                if (_selectedCard == value)
                    return;

                _selectedCard = value;

                // CanEnterPin depends on the selection, so bindings on it must refresh too.
                NotifyOfPropertyChange(() => SelectedCard);
                NotifyOfPropertyChange(() => CanEnterPin);
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                if (_userName == value)
                    return;

                _userName = value;
                // Mirrors the name into the shared state, and OnActivate reads it back.
                if (authenticationState != null) authenticationState.UserName = _userName;
                // Any change to the name clears old validation errors, including a format error
                // set by EnterPin.
                Validator.ResetAll();
                NotifyOfPropertyChange(() => UserName);
                NotifyOfPropertyChange(() => CanEnterPin);
                // Domain is computed from UserName, so its binding must refresh too.
                NotifyOfPropertyChange(() => Domain);
            }
        }

        /// <summary>
        /// Fills the sign-in caption with the domain that GetDomainName extracts from the current
        /// UserName.
        /// </summary>
        public string Domain => string.Format(Resources.Authentication_SmartCard_Text_SignInToDomainName, NorteNor.Interop.UserName.GetDomainName(UserName));

        public SecureString Pin
        {
            get { return _pin; }
            set
            {
                if (_pin == value)
                    return;

                _pin = value;
                // A new PIN clears earlier validation errors, such as a failed-authentication
                // message.
                Validator.ResetAll();                
                NotifyOfPropertyChange(() => Pin);
                NotifyOfPropertyChange(() => CanEnterPin);
            }
        }

        private void Ctor()
        {
            // Subscribed after the base class has already attached its own Activated handler in
            // its constructor.
            tile.Activated += (s, args) => tileActivationTime = DateTime.Now;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Restores a name typed earlier in this or another view from the shared authentication
            // state.
            UserName = authenticationState.UserName;
        }

        protected override async void OnCardAdded(CardViewModel cardViewModel)
        {
            if (!IsActive)
            {
                // Seconds between tile activation and this card event. For example, a card
                // reported 1.5 s after activation gives 1.5 and causes no navigation, while one
                // reported after 3 s navigates here.
                var preActivation = (DateTime.Now - tileActivationTime).TotalSeconds;
                if ( preActivation >= 2 )
                    await navigationManager.NavigateToAsync("5E76674C-31B3-4FCF-877D-7CB1EFAF457F");
            }
            // The base class adds the card to Cards before calling this method. So the first card
            // gives Count 1 and is auto-selected, while a second card gives Count 2 and clears the
            // selection so the user must pick one through SelectCard.
            if (Cards.Count == 1 && SelectedCard == null)
            {
              SelectedCard = cardViewModel;
            }
            else
            {
                SelectedCard = null;
            }
        }

        protected override void OnCardRemoved(CardViewModel cardViewModel)
        {
            // When the base tears down on tile deactivation it empties Cards first, so Count is 0
            // here and the selection always clears.
            if (Cards.Count == 0 || SelectedCard == cardViewModel)
            {
                SelectedCard = null;
            }
        }

        public async Task EnterPin()
        {
            // Repeats the button guard, so a call made while inputs are incomplete does nothing.
            if (!CanEnterPin)
                return;

            if (!Validator.ValidateAll())
                return;

            try
            {
                IUserOperation userOperation = authenticationState.UserOperation;
                using (busyManager.GetBusyScope())
                {
                    // Without an identified user the typed name is parsed and turned into a user
                    // operation; with one, UserName is ignored.
                    if (userOperation == null)
                    {
                        var userName = NorteNor.Interop.UserName.Parse(UserName);
                        userOperation = await Task.Run(() => (userOperationFactory.Create(userName)));
                    }
                    // The PIN reaches AuthenticateCard as a SecureString; any failure from it is
                    // caught below and shown on the Pin field.
                    await Task.Run(() => SelectedCard.Scope.AuthenticateCard(userOperation, SelectedCard.Card, Pin));
                }
                if (authenticationState.UserOperation == null)
                {
                    // Only the first credential that identifies the user stores the operation in
                    // the shared state.
                    authenticationState.SetIdentifiedUser(userOperation, CredentialTypes.SmartCard);
                }
                tile.Notification = null;
                // Clearing the PIN after success makes CanEnterPin false until a new PIN is typed.
                Pin = null;
                State = SuccessState;
            }
            catch (FormatException)
            {
                // Every FormatException raised in the try block is shown against the UserName
                // field.
                Validator.SetError(Resources.Authentication_SmartCard_Validation_InvalidNameFormat, nameof(UserName));
            }
            catch (Exception ex)
            {
                // The PIN is dropped on failure, so a retry needs it typed again.
                Pin = null;
                Validator.SetError(ex.GetDisplayMessage(), nameof(Pin));
            }
        }

        public bool CanEnterPin
        {
            get
            {
                if (SelectedCard == null)
                    return false;

                // A user name is required only when no user has been identified yet.
                if (authenticationState.UserOperation == null)
                {
                    if (String.IsNullOrEmpty(UserName))
                        return false;
                }

                // A PIN counts as entered only when it holds at least one character.
                return Pin != null && Pin.Length > 0;
            }
        }

        public void SelectCard(CardViewModel cardViewModel)
        {
            // Explicit selection, used when more than one card is present and auto-selection was
            // cleared.
            SelectedCard = cardViewModel;
        }
    }
}
