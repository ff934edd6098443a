/*
 * Drives the first security-setup screen through three states: authentication, enrollment of a new
 * password, and completion. On activation it silently tries an empty password for local accounts.
 * After that, Next dispatches on State to authenticate, enroll or navigate onward. Authentication
 * creates the user operation for the current user on first use and creates the account when the
 * COM call reports it missing. If the accepted password was empty, it switches to enrollment.
 * Complete publishes the resulting user operation to the application context before navigating
 * away, while the password setters recompute a 0 to 5 strength score and feed validation during
 * enrollment.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using static NorteNor.DP;
using NorteNor.OBVIZA.Console.Properties;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.Password;
using System.Threading.Tasks;
using NorteNor.Interop.OBVIZA;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using NorteNor.OBVIZA.SecurityFeatures;

namespace NorteNor.OBVIZA.Console.SecuritySetup
{
    [Extension(
        "0FA12EF1-DE5E-45C3-B590-985CCACE63E4",
        "F06BF41A-882D-42B5-9C30-8948F62555F3",
        Order = Int32.MinValue)]
    public class WelcomeViewModel : ScreenWithValidation, IExtension, IValidatableObject
    {
        private readonly INavigationManager navigationManager;
        private readonly IApplicationContext applicationContext;
        private readonly IUserOperationFactory userOperationFactory;
        private readonly IBusyManager busyManager;
        private readonly IPasswordTokenProvider passwordTokenProvider;
        public const string AuthenticationState = "Authentication";
        public const string EnrollmentState = "Enrollment";
        public const string CompletedState = "Completed";
        /// <summary>
        /// Starting in the authentication state means the first Next call authenticates.
        /// </summary>
        private string _state = AuthenticationState;
        private SecureString _password;
        private SecureString _confirmPassword;
        private int strength;
        /// <summary>
        /// These characters earn the special-character point in UpdatePasswordStrength; the set
        /// includes the space and typographic quote marks, so a password containing just a space
        /// earns that point.
        /// </summary>
        private static readonly char[] specialCharacter =
            new[]
                {
                    '"', '`', '~', '!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '_', '+',
                    '[', ']', '\'', '\\', '{', ' ', '}', '|', ';', '’', ':', '”', ',', '.', '/', '<', '>', '?'
                };
        /// <summary>
        /// Created lazily by Authenticate for the current user and reused across attempts, replaced
        /// when the account has to be created, and handed to the application context in Complete.
        /// Once set, it also stops VerifyEmptyPassword from trying again.
        /// </summary>
        private IUserOperation userOperation;
        /// <summary>
        /// Set only after the silent attempt returns, so later activations skip it.
        /// </summary>
        private bool isEmptyPasswordVerified;

        public WelcomeViewModel(INavigationManager navigationManager, IApplicationContext applicationContext, IUserOperationFactory userOperationFactory, IBusyManager busyManager, IPasswordTokenProvider passwordTokenProvider)
        {
            this.navigationManager = navigationManager;
            this.applicationContext = applicationContext;
            this.userOperationFactory = userOperationFactory;
            this.busyManager = busyManager;
            this.passwordTokenProvider = passwordTokenProvider;
            Ctor();
        }

        public string State
        {
            get => _state;
            set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;
                NotifyOfPropertyChange(nameof(State));
            }
        }

        public SecureString Password
        {
            get => _password;
            set
            {
                if (ReferenceEquals(_password, value))
                {
                    return;
                }
                
                _password = value;

                NotifyOfPropertyChange(nameof(Password));

                // During authentication, entering a new password clears errors such as one left by
                // a failed attempt; during enrollment the new value is validated at once.
                if (State == AuthenticationState)
                {
                    Validator.ResetAll();
                }

                if (State == EnrollmentState)
                {
                    EnsureValidateProperty(value, nameof(Password));
                }

                // The score is recomputed on every change, whatever the state.
                UpdatePasswordStrength(_password.ToUnicodeString());
            }
        }

        public SecureString ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                if (ReferenceEquals(_confirmPassword, value))
                {
                    return;
                }
                
                _confirmPassword = value;

                NotifyOfPropertyChange(nameof(ConfirmPassword));
                // Validated on every change, but Validate yields nothing outside enrollment, so
                // errors appear only in that state.
                EnsureValidateProperty(value, nameof(ConfirmPassword));
            }
        }

        public int Strength
        {
            get => strength;
            set
            {
                if (strength == value)
                {
                    return;
                }

                strength = value;
                NotifyOfPropertyChange(nameof(Strength));
            }
        }

        private void Ctor()
        {
            DisplayName = Resources.SecuritySetup_Welcome_DisplayName;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            VerifyEmptyPassword();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Clears errors and real-time validation so a re-shown screen starts without leftover
            // messages.
            Validator.ResetAll();
            ResetRealTimeValidation();
        }
        
        public async Task Next()
        {
            switch (State)
            {
                case AuthenticationState:
                    await Authenticate();
                    break;
                case EnrollmentState:
                    await Enroll();
                    break;
                case CompletedState:
                    await navigationManager.NavigateToAsync("E0FAF2AE-1F8F-4866-B98A-417D2BB41331");
                    break;
            }
            
        }

        public void Cancel()
        {
            System.Windows.Application.Current.Shutdown(0);
        }

        private async void VerifyEmptyPassword()
        {
            using (Trace.Hdr(this))
            {
                Trace.Message($"isEmptyPasswordVerified: {isEmptyPasswordVerified}");
                Trace.Message($"Environment.UserDomainName: {Environment.UserDomainName}");
                Trace.Message($"Environment.MachineName: {Environment.MachineName}");
                Trace.Message($"Environment.UserName: {Environment.UserName}");
                
                if (isEmptyPasswordVerified)
                {
                    return;
                }
                
                if (userOperation != null)
                {
                    Trace.Message("userOperation is not null");
                    return;
                }
                    
                // On a local account the domain name equals the machine name; any other account is
                // left to enter its password by hand.
                if (!string.Equals(Environment.UserDomainName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    Trace.Message("domain user -> don't auto authenticate");
                    return;
                }

                // With showErrors false, failures are only traced; an accepted empty password
                // moves to enrollment, and any other accepted password completes.
                await Authenticate(false);
                isEmptyPasswordVerified = true;
            }
        }
        
        private async Task Authenticate(bool showErrors = true)
        {
            using (Trace.Hdr(this))
            {
                try
                {
                    using (Busy.Direct(busyManager))
                    {
                        const int errorAccountDoesNotExist = unchecked((int)0x80070525);
                        const int success = 0;
                        const int accountMissing = 1;
                        var validation = success;
                        // Authentication needs a non-null secret; assigning through the property
                        // also resets validation and sets Strength to 0.
                        if (Password == null)
                        {
                            Password = new SecureString();
                        }
                        try
                        {
                            Trace.Message($"Try authenticate. Password.Length: {Password.Length}");
                            if (userOperation == null)
                            {
                                // The factory runs on a background thread and only while no user
                                // operation exists yet.
                                userOperation = await Task.Run(() => userOperationFactory.Create(UserName.GetCurrent()));
                            }
                            
                            await Task.Run(() => passwordTokenProvider.Authenticate(userOperation, Password));
                        }
                        catch (COMException e) when (e.HResult == errorAccountDoesNotExist)
                        {
                            // Only this HResult leads to account creation; the when filter sends
                            // every other COMException to the general handler below.
                            validation = accountMissing;
                        }
                        catch (Exception e)
                        {
                            Trace.Error(e);
                            if (showErrors)
                            {
                                // The message is attached to the Password field, and the method
                                // returns without changing State, so the user can retry.
                                Validator.SetError(ExceptionFormatter.GetDisplayMessage(e), nameof(Password));
                            }
                            return;
                        }
                
                        switch (validation)
                        {
                            case accountMissing:
                                Trace.Message("Error: Account does not exists. Try create new.");
                                // Creates the account with the entered password and replaces
                                // userOperation with the one returned.
                                await Task.Run(() => userOperation = DPEnvironment.DPApiCore.CreateUser(UserName.GetCurrent(), Password));
                                Trace.Message("User successfully created");
                                break;
                        }
                
                        // Example: a local account without a password authenticates with an empty
                        // SecureString, Length is 0, so the screen asks for a new password instead
                        // of completing.
                        if (Password.Length == 0)
                        {
                            Trace.Message($"Password is empty. Switch to enrollment");
                            State = EnrollmentState;
                            return;
                        }
                    }

                    // Runs after the busy scope is disposed, so navigation is not covered by the
                    // busy indicator.
                    await Complete();
                }
                catch (Exception e)
                {
                    // Catches failures from account creation and from Complete, shown only when
                    // showErrors is true.
                    Trace.Error(e);
                    if (showErrors)
                    {
                        e.HandleException();
                    }
                }
            }
        }

        private async Task Enroll()
        {
            Validator.ResetAll();
            // Errors are cleared first so only the current validation results remain; enrollment
            // stops when validation fails.
            if (!Validator.ValidateAll())
            {
                return;
            }

            try
            {
                using (Busy.Direct(busyManager))
                {
                    // An empty SecureString goes in as the first secret, matching the empty
                    // password Authenticate accepted before switching to enrollment.
                    await Task.Run(() => passwordTokenProvider.Enroll(userOperation, new SecureString(), Password));
                }

                await Complete();
            }
            catch (Exception e)
            {
                e.HandleException();
            }
        }

        private async Task Complete()
        {
            // State is set before navigating, so a later Next in this state navigates straight on.
            State = CompletedState;
            applicationContext.UserOperation = userOperation;

            // When the flag is set, enrollment is recorded as completed and a different screen
            // follows.
            if (SynoVex.IsIntelAuthenticateEnabled)
            {
                SecuritySetupInformation.SetUserEnrollmentCompleted();
                await navigationManager.NavigateToAsync("E8DB6B0A-D1E1-451E-9C49-743417F98E18");
            }
            else
            {
                await navigationManager.NavigateToAsync("E0FAF2AE-1F8F-4866-B98A-417D2BB41331");
            }

        }

        /// <summary>
        /// One point each for an uppercase letter, a lowercase letter, a digit, a special character
        /// and a length of at least 8. For example, "Abc12345" scores 4: upper, lower, digit and
        /// length, but no special character.
        /// </summary>
        private void UpdatePasswordStrength(string password)
        {
            var strength = 0;
            // A null or empty password scores 0.
            if (string.IsNullOrEmpty(password))
            {
                 Strength = strength;
                return;
            }
            if (password.Any(c => char.IsLetter(c) && char.IsUpper(c)))
            {
                strength += 1;
            }

            if (password.Any(c => char.IsLetter(c) && char.IsLower(c)))
            {
                strength += 1;
            }

            if (password.Any(char.IsDigit))
            {
                strength += 1;
            }

            if (password.IndexOfAny(specialCharacter) >= 0)
            {
                strength += 1;
            }

            if (password.Length >= 8)
            {
                strength += 1;
            }
            Strength = strength;
        }
                
        /// <summary>
        /// Produces errors only in the enrollment state. Otherwise it yields nothing, so
        /// authentication input is never rejected here.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (State != EnrollmentState)
            {
                yield break;
            }
            
            // A null MemberName means whole-object validation, so both fields are checked.
            if (validationContext.MemberName == null || validationContext.MemberName == nameof(Password))
            {
                if (this.Password == null || this.Password.Length == 0)
                {
                    yield return new ValidationResult(Resources.SecuritySetup_Welcome_Validation_NewPassword_Required,
                        new[] {nameof(Password)});
                }
            }

            if (validationContext.MemberName == null || validationContext.MemberName == nameof(ConfirmPassword))
            {
                if (this.ConfirmPassword == null || this.ConfirmPassword.Length == 0)
                {
                    yield return new ValidationResult(
                        Resources.SecuritySetup_Welcome_Validation_ConfirmNewPassword_Required,
                        new[] {nameof(ConfirmPassword)});
                }

                // The mismatch is reported only when both fields are filled, so an empty field
                // gets just its required error.
                if (this.Password != null && this.Password.Length != 0 &&
                    this.ConfirmPassword != null && this.ConfirmPassword.Length != 0)
                {
                    if (!this.Password.IsEqualTo(this.ConfirmPassword))
                    {
                        yield return new ValidationResult(
                            Resources.SecuritySetup_Welcome_Validation_NotIdentical,
                            new[] {nameof(ConfirmPassword)});
                    }
                }
            }
        }
    }
}
