/*
 * Review-page extension that shows whether the current user is enrolled with recovery questions.
 * Each time the page is activated, it reads the user's enrolled credential flags from the
 * application context. It sets IsEnrolled when the questions flag is among them, and the setter
 * raises a change notification only when the value actually changes.
 */
using Autofac;
using Caliburn.Micro;
using NorteNor.OBVIZA.RecoveryQuestions.Properties;
using NorteNor.Interop;

namespace NorteNor.OBVIZA.RecoveryQuestions
{
    [Extension(
        "CB0D82B0-F4C4-4D70-AA5D-17F780A074D2",
        "A3C6B257-4E76-486D-BAEE-CA159AFFF04D",
        Order = 8)]
    public class SecuritySetupReviewViewModel : Screen, IExtension
    {
        readonly IApplicationContext applicationContext;

        public SecuritySetupReviewViewModel(IApplicationContext applicationContext)
        {
            this.applicationContext = applicationContext;
        }

        bool _isEnrolled;
        public bool IsEnrolled
        {
            get { return _isEnrolled; }
            private set
            {
                if (_isEnrolled == value) return;
                _isEnrolled = value;
                NotifyOfPropertyChange(() => IsEnrolled);
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            IsEnrolled = applicationContext.UserOperation.EnrolledCredentials.HasFlag(CredentialTypes.Questions);
        }
    }
}
