/*
 * Drives the security features settings screen, in either a console or a security setup flow. The
 * screen edits whether the Windows logon and pre-boot domains are enabled and the one-step logon
 * policy value. NavigateToAsync creates the elevated settings object through the moniker.
 * Activation loads the domains and the policy into bindable properties, and deactivation disposes
 * the elevated object. Edits to the three check marks set isChanged, which the console flow checks
 * before closing. Save and Next both push the three check marks to the elevated object on a worker
 * thread while the busy indicator shows. Save then confirms with a popup; Next moves on to another
 * setup page.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop.Core;
using NorteNor.Interop.Core.Policy;

namespace NorteNor.OBVIZA.SecurityFeatures
{
    [Extension("CDAB0D90-DE34-45B2-AEE3-19DD500C355D", "F06BF41A-882D-42B5-9C30-8948F62555F3")]
    public class SettingsViewModel : Screen, IExtension, INavigationExtension
    {
        private readonly INavigationManager navigationManager;
        private readonly IWindowManager windowManager;
        private readonly IBusyManager busyManager;
        private readonly IElevationMoniker<ISecurityFeaturesElevatedSettings> elevatedSettingsMoniker;
        private readonly IDPApiCore apiCore;

        private bool _isSecuritySetup;
        private bool _windowsLogonIsChecked;
        private bool _windowsLogonIsEnabled;
        private bool _windowsLogonIsEditable;
        private bool _preBootIsChecked;
        private bool _preBootIsEnabled;
        private bool _preBootIsEditable;
        private bool _oneStepLogonIsChecked;
        private bool _oneStepLogonIsEditable;
        /// <summary>
        /// Set by any real change to one of the three check marks. Cleared after loading, after a
        /// successful Save and on deactivation; only the console flow consults it when closing.
        /// </summary>
        private bool isChanged;
        /// <summary>
        /// List from the last LoadData; the elevated save fetches its own list rather than using
        /// this one.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<IAuthenticationDomainInfo> domains;
        /// <summary>
        /// Created in NavigateToAsync and disposed in OnDeactivate. SaveCore dereferences it, so
        /// Save and Next work only between a successful navigation and the next deactivation.
        /// </summary>
        private IElevated<ISecurityFeaturesElevatedSettings> elevatedSettings;

        public SettingsViewModel(INavigationManager navigationManager, IWindowManager windowManager, IBusyManager busyManager, IElevationMoniker<ISecurityFeaturesElevatedSettings> elevatedSettingsMoniker, IDPApiCore apiCore)
        {
            this.navigationManager = navigationManager;
            this.windowManager = windowManager;
            this.busyManager = busyManager;
            this.elevatedSettingsMoniker = elevatedSettingsMoniker;
            this.apiCore = apiCore;

            Ctor();
        }

        public bool IsSecuritySetup
        {
            get
            {
                return _isSecuritySetup;
            }

            set
            {
                if(_isSecuritySetup == value)
                    return;

                _isSecuritySetup = value;
                this.NotifyOfPropertyChange(nameof(IsSecuritySetup));
            }
        }

        public bool WindowsLogonIsChecked
        {
            get
            {
                return _windowsLogonIsChecked;
            }

            set
            {
                if(_windowsLogonIsChecked == value)
                    return;

                _windowsLogonIsChecked = value;
                this.NotifyOfPropertyChange(nameof(WindowsLogonIsChecked));
                // Marks the form dirty on any real change, including the changes LoadData makes;
                // OnActivate clears that afterwards.
                isChanged = true;
            }
        }

        public bool WindowsLogonIsEnabled
        {
            get
            {
                return _windowsLogonIsEnabled;
            }

            private set
            {
                if(_windowsLogonIsEnabled == value)
                    return;

                _windowsLogonIsEnabled = value;
                this.NotifyOfPropertyChange(nameof(WindowsLogonIsEnabled));
            }
        }

        public bool WindowsLogonIsEditable
        {
            get
            {
                return _windowsLogonIsEditable;
            }

            set
            {
                if(_windowsLogonIsEditable == value)
                    return;

                _windowsLogonIsEditable = value;
                this.NotifyOfPropertyChange(nameof(WindowsLogonIsEditable));
            }
        }

        public bool PreBootIsChecked
        {
            get
            {
                return _preBootIsChecked;
            }

            set
            {
                if(_preBootIsChecked == value)
                    return;

                _preBootIsChecked = value;
                this.NotifyOfPropertyChange(nameof(PreBootIsChecked));
                isChanged = true;
            }
        }

        public bool PreBootIsEnabled
        {
            get
            {
                return _preBootIsEnabled;
            }

            set
            {
                if(_preBootIsEnabled == value)
                    return;

                _preBootIsEnabled = value;
                this.NotifyOfPropertyChange(nameof(PreBootIsEnabled));
            }
        }

        public bool PreBootIsEditable
        {
            get
            {
                return _preBootIsEditable;
            }

            set
            {
                if(_preBootIsEditable == value)
                    return;

                _preBootIsEditable = value;
                this.NotifyOfPropertyChange(nameof(PreBootIsEditable));
            }
        }

        public bool OneStepLogonIsChecked
        {
            get
            {
                return _oneStepLogonIsChecked;
            }

            set
            {
                if(_oneStepLogonIsChecked == value)
                    return;

                _oneStepLogonIsChecked = value;
                this.NotifyOfPropertyChange(nameof(OneStepLogonIsChecked));
                isChanged = true;
            }
        }

        public bool OneStepLogonIsEditable
        {
            get
            {
                return _oneStepLogonIsEditable;
            }

            set
            {
                if(_oneStepLogonIsEditable == value)
                    return;

                _oneStepLogonIsEditable = value;
                this.NotifyOfPropertyChange(nameof(OneStepLogonIsEditable));
            }
        }

        private void Ctor()
        {
            DisplayName = Properties.Resources.SecurityFeatures_DisplayName;
        }

        /// <summary>
        /// Invoked from the module's activation hook when the container resolves the screen, which
        /// happens before OnActivate, so LoadData already sees the right mode.
        /// </summary>
        public void ConfigureForConsole()
        {
            IsSecuritySetup = false;
        }

        public void ConfigureForSecuritySetup()
        {
            IsSecuritySetup = true;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            LoadData();
            // LoadData goes through the check mark setters, which set isChanged; clearing it here
            // keeps freshly loaded values from counting as edits.
            isChanged = false;
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            // The elevated object lives only while the screen is active, so each return to the
            // screen needs a new navigation to recreate it.
            if(elevatedSettings != null)
            {
                elevatedSettings.Dispose();
                elevatedSettings = null;
            }

            isChanged = false;
        }

        public override void CanClose(Action<bool> callback)
        {
            // In console mode unsaved edits open a dialog, and its result decides whether closing
            // goes ahead; in setup mode, or with nothing changed, the base Screen decides.
            if(isChanged && !IsSecuritySetup)
            {
                callback(new UnsavedChangedViewModel(windowManager).ShowDialog());
            }
            else
                base.CanClose(callback);
        }

        Task<bool> INavigationExtension.NavigateToAsync(NavigationArgs navigationArgs)
        {
            try
            {
                // A cancellation yields false silently; any other failure is reported through
                // HandleException and also yields false, leaving elevatedSettings unset.
                elevatedSettings = elevatedSettingsMoniker.Create();
                return Task.FromResult(true);
            }
            catch(OperationCanceledException) { }
            catch(Exception exc) { exc.HandleException(); }
            return Task.FromResult(false);
        }

        private void LoadData()
        {
            this.domains = apiCore.GetAuthenticationDomains();

            var windowsDomain = this.domains.FirstOrDefault(p => p.AuthenticationDomain == AuthenticationDomains.Windows);
            if(windowsDomain != null)
            {
                WindowsLogonIsEnabled = true;
                // Parsed as (IsSecuritySetup && !isChanged) || windowsDomain.IsEnabled. In setup
                // mode with no pending edits the box starts checked even when the domain is off:
                // setup, isChanged false, domain disabled gives true. In console mode it mirrors
                // the domain's state.
                WindowsLogonIsChecked = IsSecuritySetup && !isChanged || windowsDomain.IsEnabled;
                WindowsLogonIsEditable = !windowsDomain.IsReadOnly;
            }
            else
            {
                // A missing domain shows unchecked and marked editable, but CanSave still ignores
                // it because WindowsLogonIsEnabled is false.
                WindowsLogonIsEnabled = false;
                WindowsLogonIsChecked = false;
                WindowsLogonIsEditable = true;
            }
            
            var preBootDomain = this.domains.FirstOrDefault(p => p.AuthenticationDomain == AuthenticationDomains.PreBoot);
            if(preBootDomain != null)
            {
                PreBootIsEnabled = true;
                PreBootIsChecked = preBootDomain.IsEnabled;
                PreBootIsEditable = !preBootDomain.IsReadOnly;
            }
            else
            {
                PreBootIsEnabled = false;
                PreBootIsChecked = false;
            }

            {
                var policy = new OneStepLogonPolicy();
                policy.Initialize();
                OneStepLogonIsChecked = (bool)policy.Read(PolicySource.GroupPolicy);
                OneStepLogonIsEditable = policy.EditRights.HasFlag(PolicyEditRights.ForceReadonly);
            }
        }

        private void SaveCore()
        {
            // Runs on a worker thread from Save or Next, and hands all three values to the
            // elevated object in a single call.
            elevatedSettings.Instance.Save(WindowsLogonIsChecked, PreBootIsChecked, OneStepLogonIsChecked);
        }

        public async Task Save()
        {
            try
            {
                // The busy scope ends once the save task finishes or throws, before isChanged is
                // cleared or the popup appears.
                using(Busy.Direct(busyManager))
                    await Task.Run(() => this.SaveCore());
                // Reached only after a successful save, so a failure keeps the form dirty and
                // shows no popup.
                this.isChanged = false;

                var popupVm = new PopupMessageViewModel(windowManager);
                // Conducting the popup with this screen activates and deactivates it together with
                // the screen.
                popupVm.ConductWith(this);
                popupVm.Content = Properties.Resources.SecurityFeatures_Settings_Message_Saved;

                popupVm.Show();
            }
            catch(Exception exc) { exc.HandleException(); }
        }

        public bool CanSave
        {
            get
            {
                // Saving is offered as soon as one condition holds, e.g. Windows present and
                // editable gives true even when pre-boot is absent; the last check requires the
                // pre-boot domain to be present.
                if(WindowsLogonIsEnabled && WindowsLogonIsEditable)
                    return true;
                if(PreBootIsEnabled && PreBootIsEditable)
                    return true;
                if(PreBootIsEnabled && OneStepLogonIsEditable)
                    return true;
                return false;
            }
        }

        public void Cancel()
        {
            TryClose();
        }

        public async Task Next()
        {
            try
            {
                // Any failure in the save is reported through HandleException and stops the
                // navigation below.
                using(Busy.Direct(busyManager))
                    await Task.Run(() => this.SaveCore());
                await this.navigationManager.NavigateToAsync("E0FAF2AE-1F8F-4866-B98A-417D2BB41331");
            }
            catch(Exception exc) { exc.HandleException(); }
        }

        public async Task Back()
        {
            // Leaves without saving and without checking for unsaved edits.
            await this.navigationManager.NavigateToAsync("4247C9E4-305F-4B01-BA31-8AF672626FFF");
        }
    }
}
