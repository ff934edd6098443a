/*
 * Describes one authentication domain with an enabled flag that raises change notification when it
 * really changes and a read-only flag fixed at construction. Two static methods map the three
 * known domain strings to the enum and back, and both throw ArgumentOutOfRangeException for
 * anything else, so an unknown name also makes the constructor fail.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NorteNor.Interop.Core
{
    internal class AuthenticationDomainInfo : IAuthenticationDomainInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the IsEnabled setter reports
        /// "IsEnabled" without passing it.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]String propertyName = null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starting with an empty handler keeps the event non-null, so OnPropertyChanged can invoke
        /// it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (c, e) => { };

        public AuthenticationDomains AuthenticationDomain { get; }

        private Boolean _isEnabled;
        public Boolean IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Assigning the current value again raises no notification.
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        public Boolean IsReadOnly { get; }

        public AuthenticationDomainInfo(String domainName, Boolean isEnabled, Boolean isReadOnly)
        {
            // This goes through the setter, but no one can have subscribed yet, so only the empty
            // handler runs.
            IsEnabled = isEnabled;
            IsReadOnly = isReadOnly;
            AuthenticationDomain = Parse(domainName);
        }

        public static AuthenticationDomains Parse(String domainName)
        {
            // Matching is exact and case-sensitive: "OS" maps to OperationSystem, while "os" or
            // null falls to the default branch and throws.
            switch (domainName)
            {
                case "OS":
                    return AuthenticationDomains.OperationSystem;

                case "FVE":
                    return AuthenticationDomains.FVE;

                case "BIOS":
                    return AuthenticationDomains.BIOS;

                default:
                    throw new ArgumentOutOfRangeException(nameof(domainName), domainName, "Unknow authentication domain.");
            }
        }

        /// <summary>
        /// Inverse of Parse; any value other than the three named members throws.
        /// </summary>
        public static String GetDomainName(AuthenticationDomains authenticationDomain)
        {
            switch (authenticationDomain)
            {
                case AuthenticationDomains.OperationSystem:
                    return "OS";

                case AuthenticationDomains.BIOS:
                    return "BIOS";

                case AuthenticationDomains.FVE:
                    return "FVE";

                default:
                    throw new ArgumentOutOfRangeException(nameof(authenticationDomain), authenticationDomain, null);
            }
        }
    }
}
