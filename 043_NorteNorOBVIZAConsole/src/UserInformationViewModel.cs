/*
 * Caliburn screen showing the current user's name and whether they are an administrator, filled
 * once in OnInitialize from the application context.
 */
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Console
{
    /// <summary>
    /// Order is int.MinValue, so in an ascending sort by Order nothing can come before this
    /// extension.
    /// </summary>
    [Extension("B2900DFF-C1D3-4BF9-86DA-0582E4C8453F", "A4B1D6E7-0B5C-4990-BD53-AC0F2C3B35C9", Order = int.MinValue)]
    public class UserInformationViewModel : Screen, IExtension
    {
        public UserInformationViewModel(IApplicationContext applicationContext)
        {
            this.applicationContext = applicationContext;
        }

        public string UserName
        {
            get { return _userName; }
            private set
            {
                // Unchanged values return early, so NotifyOfPropertyChange fires only on a real
                // change; UserGroup follows the same rule.
                if (_userName == value) return;

                _userName = value;
                NotifyOfPropertyChange(nameof(UserName));
            }
        }

        public string UserGroup
        {
            get { return _userGroup; }
            private set
            {
                if (_userGroup == value) return;

                _userGroup = value;
                NotifyOfPropertyChange(nameof(UserGroup));
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            var userName = applicationContext.UserOperation.UserName;
            // Uses DisplayName when it is non-empty, otherwise the user name object's ToString.
            UserName = !string.IsNullOrEmpty(userName.DisplayName) ? userName.DisplayName : userName.ToString();

            // Picks the localized administrator label or the plain user label from resources.
            UserGroup = CurrentUserInformation.IsAdministrator() ?
                Properties.Resources.UserInformation_Text_Administrator : Properties.Resources.UserInformation_Text_User;
        }

        private readonly IApplicationContext applicationContext;
        private string _userName;
        private string _userGroup;
    }
}
