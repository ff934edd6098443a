using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.Pin.Abstractions;
using NorteNor.OBVIZA.Pin.Properties;

namespace NorteNor.OBVIZA.Pin
{
    /// <summary>
    /// The PIN page: enrolls a new PIN (or changes the enrolled one) and deletes it. The user
    /// proves who they are when navigating here.
    /// </summary>
    [Extension("80D9D31D-8AA7-4D15-950B-102F4C5863A1", "731FBD9F-64BE-4167-BD87-D018A7D7D417")]
    public class EnrollmentViewModel : ScreenWithValidation, IExtension, INavigationExtension, IValidatableObject
    {
        private readonly IApplicationContext applicationContext;
        private readonly IUserOperationFactory userOperationFactory;
        private readonly IAuthenticationManager authenticationManager;
        private readonly IPinTokenProvider pinTokenProvider;
        private readonly IWindowManager windowManager;
        private readonly IBusyManager busyManager;

        private IUserOperation userOperation;
        private SecureString _pin;
        private SecureString _confirmPin;
        private bool _isEnrolled;

        public EnrollmentViewModel(
            IApplicationContext applicationContext,
            IUserOperationFactory userOperationFactory,
            IAuthenticationManager authenticationManager,
            IPinTokenProvider pinTokenProvider,
            IWindowManager windowManager,
            IBusyManager busyManager)
        {
            this.applicationContext = applicationContext;
            this.userOperationFactory = userOperationFactory;
            this.authenticationManager = authenticationManager;
            this.pinTokenProvider = pinTokenProvider;
            this.windowManager = windowManager;
            this.busyManager = busyManager;
            DisplayName = Resources.Enrollment_DisplayName;
        }

        public string Description => string.Format(Resources.Enrollment_Text_Description, pinTokenProvider.MinimumPinLength, pinTokenProvider.MaximumPinLength);

        public SecureString Pin
        {
            get { return _pin; }
            set
            {
                if (_pin == value)
                    return;
                _pin = value;
                NotifyOfPropertyChange(nameof(Pin));
                EnsureValidateProperty(value, nameof(Pin));
            }
        }

        public SecureString ConfirmPin
        {
            get { return _confirmPin; }
            set
            {
                if (_confirmPin == value)
                    return;
                _confirmPin = value;
                NotifyOfPropertyChange(nameof(ConfirmPin));
                EnsureValidateProperty(value, nameof(ConfirmPin));
            }
        }

        public bool IsEnrolled
        {
            get { return _isEnrolled; }
            private set
            {
                if (_isEnrolled == value)
                    return;
                _isEnrolled = value;
                NotifyOfPropertyChange(nameof(IsEnrolled));
                NotifyOfPropertyChange(nameof(CanDelete));
            }
        }

        public bool CanDelete => IsEnrolled;

        protected override void OnActivate()
        {
            base.OnActivate();

            // An operation authenticated during navigation is kept; the application's is used
            // only when none was set.
            if (userOperation == null)
            {
                userOperation = applicationContext.UserOperation;
            }
            IsEnrolled = userOperation.EnrolledCredentials.HasFlag(CredentialTypes.Pin);
            NotifyOfPropertyChange(nameof(Description));
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            Pin = null;
            ConfirmPin = null;
            Validator.ResetAll();
            ResetRealTimeValidation();
        }

        /// <summary>
        /// Navigation goes ahead only when the user has authenticated; a cancelled or failed
        /// authentication refuses it.
        /// </summary>
        public async Task<bool> NavigateToAsync(NavigationArgs navigationArgs)
        {
            using (DP.Trace.Hdr(this))
            {
                if (userOperation != null)
                {
                    return true;
                }

                userOperation = await new AuthenticationGuard(userOperationFactory, applicationContext, authenticationManager)
                    .Authenticate(CredentialTypes.Pin);
                return userOperation != null;
            }
        }

        public async Task Save()
        {
            using (DP.Trace.Hdr(this))
            {
                if (!Validator.ValidateAll())
                {
                    return;
                }

                try
                {
                    var wasEnrolled = IsEnrolled;
                    var pin = Pin;
                    using (busyManager.GetBusyScope())
                    {
                        await Task.Run(() => pinTokenProvider.Enroll(userOperation, pin));
                    }
                    IsEnrolled = true;
                    Pin = null;
                    ConfirmPin = null;
                    Validator.ResetAll();
                    ResetRealTimeValidation();

                    var popup = new PopupMessageViewModel(windowManager).ConductWith(this);
                    popup.Content = wasEnrolled ? Resources.Enrollment_Message_Changed : Resources.Enrollment_Message_Enrolled;
                    popup.Show();
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    ex.HandleException();
                }
            }
        }

        /// <summary>
        /// Index 0 of the confirmation is Delete; any other answer keeps the PIN.
        /// </summary>
        public async Task Delete()
        {
            using (DP.Trace.Hdr(this))
            {
                var confirmation = new MessageBoxViewModel(windowManager)
                {
                    Content = Resources.Enrollment_Message_ConfirmDelete,
                    Commands = { Resources.Button_Delete, Resources.Button_Cancel },
                    CancelIndex = 1,
                    IsDanger = true
                };
                if (confirmation.ShowDialog() != 0)
                {
                    return;
                }

                try
                {
                    using (busyManager.GetBusyScope())
                    {
                        await Task.Run(() => pinTokenProvider.Delete(userOperation));
                    }
                    IsEnrolled = false;

                    var popup = new PopupMessageViewModel(windowManager).ConductWith(this);
                    popup.Content = Resources.Enrollment_Message_Deleted;
                    popup.Show();
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    ex.HandleException();
                }
            }
        }

        public void Cancel()
        {
            TryClose();
        }

        /// <summary>
        /// The PIN must be typed twice alike, within the length that the policies allow.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var member = validationContext.MemberName;
            if (member == null || member == nameof(Pin))
            {
                if (Pin == null || Pin.Length == 0)
                    yield return new ValidationResult(Resources.Enrollment_Validation_Required, new[] { nameof(Pin) });
                else if (Pin.Length < pinTokenProvider.MinimumPinLength)
                    yield return new ValidationResult(string.Format(Resources.Enrollment_Validation_MinLength, pinTokenProvider.MinimumPinLength), new[] { nameof(Pin) });
                else if (Pin.Length > pinTokenProvider.MaximumPinLength)
                    yield return new ValidationResult(string.Format(Resources.Enrollment_Validation_MaxLength, pinTokenProvider.MaximumPinLength), new[] { nameof(Pin) });
            }
            if (member == null || member == nameof(ConfirmPin))
            {
                if (ConfirmPin == null || ConfirmPin.Length == 0)
                    yield return new ValidationResult(Resources.Enrollment_Validation_Confirmation_Required, new[] { nameof(ConfirmPin) });
                else if (Pin == null || Pin.ToUnicodeString() != ConfirmPin.ToUnicodeString())
                    yield return new ValidationResult(Resources.Enrollment_Validation_NotEqual, new[] { nameof(ConfirmPin) });
            }
        }
    }
}
