/*
 * Holds observable authentication state, meaning the user name and the current user operation.
 * Each of these raises a change notification only when it is given a different value, and only
 * code in this assembly can set the operation. SetIdentifiedUser stores nothing itself. It only
 * raises UserIdentified with the operation and credential type, and leaves any further action to
 * subscribers.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using NorteNor.Interop;


namespace NorteNor.OBVIZA.Authentication
{
    internal class AuthenticationState: PropertyChangedBase, IAuthenticationState
    {
        private string _userName;
        private IUserOperation _userOperation;

        
        // IAuthenticationState

        public string UserName
        {
            get => _userName;

            set
            {
                // Strings compare by value, so assigning an equal name raises no notification.
                if (_userName == value) return;

                _userName = value;

                NotifyOfPropertyChange(nameof(UserName));
            }
        }

        public IUserOperation UserOperation
        {
            get => _userOperation;

            internal set
            {
                // Interface operands compare by reference, so only a different instance raises a
                // notification.
                if (_userOperation == value) return;

                _userOperation = value;

                NotifyOfPropertyChange(nameof(UserOperation));
            }
        }



        internal event EventHandler<UserIdentifiedEventArgs> UserIdentified;

        public void SetIdentifiedUser(IUserOperation userOperation, CredentialTypes credentialType)
        {
            if(userOperation == null) throw new ArgumentNullException(nameof(userOperation));

            var args = new UserIdentifiedEventArgs()
            {
                CredentialType = credentialType,
                UserOperation = userOperation
            };
            // With no subscribers the call does nothing, and the operation is not kept.
            UserIdentified?.Invoke(this, args);
        }
    }

    internal class UserIdentifiedEventArgs : EventArgs
    {
        public IUserOperation UserOperation { get; set; }

        public CredentialTypes CredentialType { get; set; }
    }
}
