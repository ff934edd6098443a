/*
 * Shows whether the current user operation has verified the Pin credential, and lets the user run
 * Pin authentication. On activation, State is derived from the operation's verified credential
 * flags. Authenticate hands the shared IAuthenticationState's UserOperation to
 * IntelPinTokenProvider and switches State to AuthenticatedState once that call returns.
 */
using System;
using Caliburn.Micro;
using NorteNor.Interop;


namespace NorteNor.OBVIZA.Pin.IA
{
    [Extension("A6D2020B-CDA9-4C6B-BA3E-6760B333E7F2", "31183B31-37D0-4AFA-B581-FDAC3E3A239D")]
    public class AuthenticationViewModel : Screen, IExtension
    {
        private readonly IAuthenticationState authenticationState;
        private readonly IntelPinTokenProvider intelPinTokenProvider;
        private string _state;

        public AuthenticationViewModel(IAuthenticationState authenticationState, IntelPinTokenProvider intelPinTokenProvider)
        {
            this.authenticationState = authenticationState;
            this.intelPinTokenProvider = intelPinTokenProvider;
        }

        public string State
        {
            get { return _state; }
            // Assigning the current value again raises no PropertyChanged, so listeners are
            // notified only on a real change.
            private set
            {
                if (_state == value)
                {
                    return;
                }
                _state = value;
                NotifyOfPropertyChange(nameof(State));
            }
        }

        public const string DefaultState = "DefaultState";
        public const string AuthenticatedState = "AuthenticatedState";

        protected override void OnActivate()
        {
            base.OnActivate();

            // With no operation yet, State keeps its previous value, which is null on first
            // activation.
            if (authenticationState.UserOperation == null)
            {
                return;
            }
            // HasFlag tests only the Pin bit, so other verified credentials set alongside it do
            // not change the outcome.
            State = authenticationState.UserOperation.VerifiedCredentials.HasFlag(CredentialTypes.Pin)
                ? AuthenticatedState
                : DefaultState;
        }

        public void Authenticate()
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    intelPinTokenProvider.Authenticate(authenticationState.UserOperation);
                    State = AuthenticatedState;
                }
                catch (Exception ex)
                {
                    // If the provider throws, State stays as it was and the exception is traced
                    // and passed to HandleException.
                    DP.Trace.Error(ex);
                    ex.HandleException();
                }
            }
        }
    }
}
