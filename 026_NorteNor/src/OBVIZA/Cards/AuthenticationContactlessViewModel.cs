/*
 * Handles contactless-card sign-in for one authentication view. The base class reports each
 * matching card on the UI thread through OnCardAdded. That method navigates to this view if it is
 * inactive, then runs Authenticate unless this credential is already verified. Authenticate reuses
 * or identifies the user, verifies the card on a background thread inside a busy scope, stores a
 * newly identified user and shows the success state.
 */
using Caliburn.Micro;
using NorteNor.OBVIZA.Cards.Properties;
using NorteNor.OBVIZA.Framework;
using NorteNor.Interop;
using NorteNor.Interop.Cards;
using System;
using System.Threading.Tasks;

namespace NorteNor.OBVIZA.Cards
{
    [Extension("5021D165-586A-4607-A557-CED5538B6557", "31183B31-37D0-4AFA-B581-FDAC3E3A239D")]
    public class AuthenticationContactlessViewModel : AuthenticationViewModelBase, IExtension
    {
        private readonly IBusyManager busyManager;
        private readonly INavigationManager navigationManager;
        private readonly IAuthenticationState authenticationState;
        private readonly AuthenticationTileViewModel tile;

        public AuthenticationContactlessViewModel(
            IBusyManager busyManager,
            INavigationManager navigationManager,
            ICardsTokenProvider cardsTokenProvider,
            IPlatformProvider platformProvider,
            IAuthenticationState authenticationState,
            AuthenticationTileViewModel tile)
            : base(cardsTokenProvider, platformProvider, authenticationState, tile)
        {
            this.busyManager = busyManager;
            this.navigationManager = navigationManager;
            this.authenticationState = authenticationState;
            this.tile = tile;

            // Restricts the base class to cards whose CardType is ContactlessCard and sets the
            // flag IsAuthenticated looks for.
            Configure(CredentialTypes.ContactlessCard);
        }

        protected override async void OnCardAdded(CardViewModel cardViewModel)
        {
            if (!IsActive)
            {
                // This id equals the first argument of this class's Extension attribute, so the
                // navigation targets this view.
                await navigationManager.NavigateToAsync("5021D165-586A-4607-A557-CED5538B6557");
            }
            // Authenticates when nobody is identified yet, or when a user is identified but
            // ContactlessCard is not among their verified credentials.
            if (authenticationState.UserOperation == null || !IsAuthenticated())
            {
                await Authenticate(cardViewModel);
            }
        }

        public async Task Authenticate(CardViewModel cardViewModel)
        {
            try
            {
                using (busyManager.GetBusyScope())
                {
                    IUserOperation userOperation = authenticationState.UserOperation;
                    if (userOperation == null)
                        userOperation = await Task.Run(() => cardViewModel.Scope.IdentifyCard(cardViewModel.Card));

                    // A null result means the card matched no user; the throw lands in the catch
                    // below.
                    if (userOperation == null)
                    {
                        throw new Exception(Resources.Cards_Error_NotIdentifyUser);
                    }

                    await Task.Run(() => cardViewModel.Scope.AuthenticateCard(userOperation, cardViewModel.Card));
                    if (authenticationState.UserOperation == null)
                    {
                        // Stored only when the shared state had no user, so an operation
                        // identified earlier is never replaced.
                        authenticationState.SetIdentifiedUser(userOperation, CredentialTypes.ContactlessCard);
                    }
                    tile.Notification = null;
                    State = SuccessState;
                }
            }
            catch (Exception ex)
            {
                if (IsActive)
                {
                    ex.HandleException(); // we are showing errors on click -> if scope is not activated then this exception handling was triggered by Authenticate call
                }
            }
        }
    }
}
