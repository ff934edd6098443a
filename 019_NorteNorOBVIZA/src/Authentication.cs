using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop;

namespace NorteNor.OBVIZA
{
    /// <summary>What an authentication dialog shows and which credential it starts with.</summary>
    public class AuthenticationOptions
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string DefaultUserName { get; set; }

        /// <summary>Credential types that the operation switches to enrollment for before the dialog.</summary>
        public CredentialTypes EnrollingCredentialsTypes { get; set; }

        public CredentialTypes SelectedCredential { get; set; }

        public CredentialTypes SelectedPolicy { get; set; }
    }

    public interface IAuthenticationManager
    {
        /// <summary>Authenticates the operation's user against one of the policy entries.</summary>
        Task<bool> AuthenticateAsync(IUserOperation userOperation, CredentialTypes[] policy, AuthenticationOptions options);

        /// <summary>Finds out who the user is, then authenticates them; null when cancelled or failed.</summary>
        Task<IUserOperation> IdentifyAsync(CredentialTypes[] identificationPolicy, Func<IUserOperation, CredentialTypes[]> authenticationPolicyFactory, AuthenticationOptions options);
    }

    /// <summary>The user that an authentication dialog works on, shared by its pages.</summary>
    public interface IAuthenticationState
    {
        string UserName { get; set; }

        IUserOperation UserOperation { get; }

        void SetIdentifiedUser(IUserOperation userOperation, CredentialTypes credentialType);
    }

    /// <summary>
    /// The dialog window around an authentication shell: it blocks input while the shell is busy
    /// and closes with a positive result once the shell has closed itself.
    /// </summary>
    public class AuthenticationWindowViewModel : Conductor<Screen>, IBusyManager
    {
        private int busyCount;

        public bool IsBusy => busyCount > 0;

        public string Description { get; private set; }

        public void Configure(Screen shell, AuthenticationOptions options)
        {
            if (shell == null) throw new ArgumentNullException(nameof(shell));
            if (options == null) throw new ArgumentNullException(nameof(options));

            DisplayName = string.IsNullOrEmpty(options.Title) ? shell.DisplayName : options.Title;
            Description = options.Description;
            ActivateItem(shell);
        }

        public override void DeactivateItem(Screen item, bool close)
        {
            var wasActive = item != null && item.Equals(ActiveItem);
            base.DeactivateItem(item, close);
            if (close && wasActive && ActiveItem == null) TryClose(true);
        }

        void IBusyManager.Block()
        {
            busyCount++;
            NotifyOfPropertyChange(nameof(IsBusy));
        }

        void IBusyManager.Unblock()
        {
            if (busyCount == 0) return;
            busyCount--;
            NotifyOfPropertyChange(nameof(IsBusy));
        }
    }

    /// <summary>The tile of one credential in an authentication dialog: a name, an icon and a notification.</summary>
    public class AuthenticationTileViewModel : CredentialTileViewModel
    {
        /// <summary>The first commit's modules create it with the dialog's navigation manager, which the tile does not need.</summary>
        public AuthenticationTileViewModel(INavigationManager navigationManager)
        {
        }

        /// <summary>What the credential's pane shows on its tile while the tile is active (null: nothing).</summary>
        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                NotifyOfPropertyChange(nameof(Content));
            }
        }

        private object content;
    }
}
