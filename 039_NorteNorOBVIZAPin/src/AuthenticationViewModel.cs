using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security;
using System.Threading.Tasks;
using NorteNor.Interop;
using NorteNor.Interop.Pin.Abstractions;
using NorteNor.OBVIZA.Pin.Properties;

namespace NorteNor.OBVIZA.Pin
{
    /// <summary>
    /// The PIN sign-in pane. With no user identified yet it asks for the user name as well and
    /// identifies the user by the PIN.
    /// </summary>
    [Extension("0072C6A0-28A7-48F9-9A66-50EED007C1BE", "31183B31-37D0-4AFA-B581-FDAC3E3A239D")]
    public class AuthenticationViewModel : ScreenWithValidation, IExtension, IValidatableObject
    {
        /// <summary>
        /// Values of State; the view switches its layout on these strings.
        /// </summary>
        public const string IdentifyState = "Identification";
        public const string AuthenticationState = "Authentication";
        public const string VerifiedState = "Verified";

        private readonly IPinTokenProvider pinTokenProvider;
        private readonly IUserOperationFactory userOperationFactory;
        private readonly IAuthenticationState authenticationState;
        private readonly IBusyManager busyManager;

        private string _state;
        private string _userName;
        private SecureString _pin;

        public AuthenticationViewModel(IPinTokenProvider pinTokenProvider, IUserOperationFactory userOperationFactory, IAuthenticationState authenticationState, IBusyManager busyManager)
        {
            this.pinTokenProvider = pinTokenProvider;
            this.userOperationFactory = userOperationFactory;
            this.authenticationState = authenticationState;
            this.busyManager = busyManager;
            DisplayName = Resources.Pin_DisplayName;
        }

        public string State
        {
            get { return _state; }
            private set
            {
                if (_state == value)
                    return;
                _state = value;
                NotifyOfPropertyChange(nameof(State));
            }
        }

        public string Domain => string.Format(Resources.Authentication_Text_SignInToDomainName, NorteNor.Interop.UserName.GetDomainName());

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName == value)
                    return;
                _userName = value;
                // Kept in the shared state so the other panes show the typed name.
                authenticationState.UserName = value;
                Validator.ResetAll();
                NotifyOfPropertyChange(nameof(UserName));
            }
        }

        public SecureString Pin
        {
            get { return _pin; }
            set
            {
                if (_pin == value)
                    return;
                _pin = value;
                // A failed-PIN message goes away once the user types again.
                Validator.ResetAll();
                NotifyOfPropertyChange(nameof(Pin));
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            UserName = authenticationState.UserName;
            if (authenticationState.UserOperation == null)
            {
                State = IdentifyState;
                return;
            }
            State = authenticationState.UserOperation.VerifiedCredentials.HasFlag(CredentialTypes.Pin) ? VerifiedState : AuthenticationState;
        }

        /// <summary>
        /// The identified user is recorded only after the PIN was accepted; the PIN is cleared on
        /// success and on failure, and a refusal is shown on the PIN field.
        /// </summary>
        public async Task Enter()
        {
            if (!Validator.ValidateAll())
                return;

            var userOperation = authenticationState.UserOperation;
            IUserName userName = null;
            if (userOperation == null)
            {
                try
                {
                    userName = NorteNor.Interop.UserName.Parse(UserName);
                }
                catch (ArgumentException)
                {
                    Validator.SetError(Resources.Authentication_Validation_InvalidNameFormat, nameof(UserName));
                    return;
                }
            }

            var pin = Pin;
            try
            {
                using (busyManager.GetBusyScope())
                {
                    if (userOperation == null)
                    {
                        userOperation = await Task.Run(() => userOperationFactory.Create(userName));
                    }
                    await Task.Run(() => pinTokenProvider.Authenticate(userOperation, pin));
                }
                if (authenticationState.UserOperation == null)
                {
                    authenticationState.SetIdentifiedUser(userOperation, CredentialTypes.Pin);
                }
                Pin = null;
                State = VerifiedState;
            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
                Pin = null;
                Validator.SetError(ex.GetDisplayMessage(), nameof(Pin));
            }
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // A user name is needed only while no user is identified.
            if (authenticationState.UserOperation == null && string.IsNullOrWhiteSpace(UserName))
            {
                yield return new ValidationResult(Resources.Authentication_Validation_UserNameRequired, new[] { nameof(UserName) });
            }
            if (Pin == null || Pin.Length == 0)
            {
                yield return new ValidationResult(Resources.Authentication_Validation_PinRequired, new[] { nameof(Pin) });
            }
        }
    }
}
