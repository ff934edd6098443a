using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.OBVIZA.Console.Properties;

namespace NorteNor.OBVIZA.Console.Extensions
{
    /// <summary>The review tile of the password (authentication options): whether the user has enrolled one.</summary>
    [Extension("5C4E8B0D-2D7A-4F3E-9B61-0E8C3A7D52F1", "AAE60FB3-CDEF-45D4-ACAE-BD007E0971D9")]
    public class PasswordReviewTileViewModel : Screen, IExtension
    {
        private readonly IApplicationContext applicationContext;
        private bool _isEnrolled;

        public PasswordReviewTileViewModel(IApplicationContext applicationContext)
        {
            this.applicationContext = applicationContext;

            DisplayName = Resources.SecuritySetup_Review_Password_DisplayName;
        }

        public bool IsEnrolled
        {
            get { return _isEnrolled; }
            private set
            {
                if (_isEnrolled == value) return;
                _isEnrolled = value;
                NotifyOfPropertyChange(nameof(IsEnrolled));
            }
        }

        /// <summary>Read on every activation: the welcome step sets the user operation before the review opens.</summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            IsEnrolled = applicationContext.UserOperation?.EnrolledCredentials.HasFlag(CredentialTypes.Password) ?? false;
        }
    }
}
