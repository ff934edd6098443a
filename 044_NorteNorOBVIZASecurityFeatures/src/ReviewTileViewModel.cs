/*
 * Backs one review tile that reports whether a chosen authentication domain is turned on. A
 * registration calls one of the Configure overloads before use. That call fixes the title, the
 * domain to look up, and either a geometry or a resource key for the icon; the tile view reads
 * these when it loads. On activation the tile asks the API core for the domain list, keeps the
 * matching entry and publishes its enabled state. When the view then loads and no entry was found,
 * the tile closes itself, so a tile whose domain is absent from the list does not stay on screen.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Caliburn.Micro;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.SecurityFeatures
{
    public sealed class ReviewTileViewModel : Screen, IExtension
    {
        private readonly IDPApiCore apiCore;

        private bool _isEnabled;

        private AuthenticationDomains domainType;

        private IAuthenticationDomainInfo domain;

        public ReviewTileViewModel(IDPApiCore apiCore)
        {
            this.apiCore = apiCore;
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                // The equality guard raises a change notification only on a real change, so
                // bindings are not refreshed needlessly.
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                this.NotifyOfPropertyChange(nameof(IsEnabled));
            }
        }

        internal Geometry Icon
        {
            get;
            private set;
        }

        internal object IconResourceKey
        {
            get;
            private set;
        }

        public void Configure(string displayName, AuthenticationDomains domainType, object iconResourceKey)
        {
            if(displayName == null)
                throw new ArgumentNullException(nameof(displayName));

            if(iconResourceKey == null)
                throw new ArgumentNullException(nameof(iconResourceKey));

            this.domainType = domainType;

            this.DisplayName = displayName;
            this.IconResourceKey = iconResourceKey;
        }

        public void Configure(string displayName, AuthenticationDomains domainType, Geometry icon)
        {
            if(displayName == null)
                throw new ArgumentNullException(nameof(displayName));

            if(icon == null)
                throw new ArgumentNullException(nameof(icon));

            this.domainType = domainType;

            this.DisplayName = displayName;
            this.Icon = icon;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Takes the first entry for the configured domain; any further entries with the same
            // domain are ignored.
            this.domain = this.apiCore.GetAuthenticationDomains().FirstOrDefault(p => p.AuthenticationDomain == this.domainType);
            
            // A missing domain reads as disabled, e.g. no PreBoot entry gives IsEnabled false.
            this.IsEnabled = this.domain != null && this.domain.IsEnabled;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            if(this.domain == null)
                this.TryClose();
        }
    }
}
