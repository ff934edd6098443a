/*
 * Backs a Caliburn.Micro screen that shows whether the current user operation has a verified face
 * credential, switching State between DefaultState and AuthenticatedState. OnActivate mirrors the
 * operation's VerifiedCredentials. Authenticate asks the token provider to run face authentication
 * and moves to AuthenticatedState only on success.
 */
using System;

namespace NorteNor.OBVIZA.Face.IA
{
    using Interop;

    [Extension("5D46FD9D-097F-44BF-8CD5-0399E975EB55", "31183B31-37D0-4AFA-B581-FDAC3E3A239D")]
    public class AuthenticationViewModel : Caliburn.Micro.Screen, IExtension
    {
        public const string DefaultState = "DefaultState";
        public const string AuthenticatedState = "AuthenticatedState";

        public AuthenticationViewModel(IAuthenticationState authenticationState, ISecureFaceTokenProvider tokenProvider)
        {
            this.authenticationState = authenticationState;
            this.tokenProvider = tokenProvider;
        }

        public string State
        {
            get { return _state; }
            private set
            {
                // Skips duplicate assignments so bindings are notified only on real changes.
                if (_state == value) return;

                _state = value;
                NotifyOfPropertyChange(nameof(State));
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Without a user operation, State keeps its current value, which is initially null.
            if (authenticationState.UserOperation == null) return;

            State = authenticationState.UserOperation.VerifiedCredentials.HasFlag(CredentialTypes.Face) ?
                AuthenticatedState : DefaultState;
        }

        public void Authenticate()
        {
            using var _ = DP.Trace.Hdr(this, nameof(Authenticate));

            try
            {
                // A false result leaves State unchanged; exceptions are traced and passed to
                // HandleException instead of reaching the view.
                if (tokenProvider.Authenticate(this.authenticationState.UserOperation))
                { State = AuthenticatedState; }
            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
                ex.HandleException();
            }
        }

        private readonly IAuthenticationState authenticationState;
        private readonly ISecureFaceTokenProvider tokenProvider;
        private string _state;
    }
}
