/*
 * Settings screen that edits one boolean policy, silent authentication, through a privileged
 * helper. Navigating to the screen creates the elevated settings object. Activation then reads the
 * policy's edit rights and its effective value. User edits mark the screen dirty. Save and
 * RestoreDefaults write through the elevated object and clear that mark. Deactivation disposes the
 * elevated object and drops the dirty state, so each visit needs a fresh navigation before saving
 * works.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.OBVIZA.Bluetooth.Properties;
using NorteNor.Interop.Bluetooth;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Bluetooth
{
    /// <summary>
    /// The first GUID identifies this extension, and the second ties it to the tab screen id with
    /// an ordering value of 2.
    /// </summary>
    [Extension("87F792D5-82A4-4823-9CD4-518AD34A5BAE", BluetoothKnownIds.TabScreen, Order = 2)]
    public class SettingsViewModel : ScreenWithValidation, IExtension, INavigationExtension
    {
        private readonly IBluetoothTokenProvider tokenProvider;
        /// <summary>
        /// Its Create method runs on each navigation to this screen, and the result is stored in
        /// elevatedSettings.
        /// </summary>
        private readonly IElevationMoniker<IBluetoothElevatedSettings> elevatedSettingsMoniker;
        private readonly IWindowManager windowManager;

        public SettingsViewModel(IBluetoothTokenProvider tokenProvider, IElevationMoniker<IBluetoothElevatedSettings> elevatedSettingsMoniker, IWindowManager windowManager)
        {
            this.tokenProvider = tokenProvider;
            this.elevatedSettingsMoniker = elevatedSettingsMoniker;
            this.windowManager = windowManager;

            Ctor();
        }

        private bool _isSilentAuthenticationEnabled;

        public bool IsSilentAuthenticationEnabled
        {
            get { return _isSilentAuthenticationEnabled; }
            set
            {
                // Equal values return early, so no change notification fires and the dirty flag is
                // left alone.
                if (_isSilentAuthenticationEnabled == value) return;
                _isSilentAuthenticationEnabled = value;

                NotifyOfPropertyChange(nameof(IsSilentAuthenticationEnabled));
                // A real change marks the screen dirty for CanClose. OnActivate and
                // RestoreDefaults clear the flag right after assigning this property.
                isChanged = true;
            }
        }

        /// <summary>
        /// Set from the policy's edit rights in OnActivate; it gates both write actions.
        /// </summary>
        private bool _isEditableSilentAuthenticationEnabled;
        public bool IsEditableSilentAuthenticationEnabled
        {
            get { return _isEditableSilentAuthenticationEnabled; }
            set
            {
                if (_isEditableSilentAuthenticationEnabled == value) return;
                _isEditableSilentAuthenticationEnabled = value;

                NotifyOfPropertyChange(nameof(IsEditableSilentAuthenticationEnabled));
            }
        }

        /// <summary>
        /// Caliburn.Micro matches these guards by name to the Save and RestoreDefaults actions, so
        /// both actions are disabled when the policy cannot be edited.
        /// </summary>
        public bool CanRestoreDefaults => IsEditableSilentAuthenticationEnabled;
        public bool CanSave => IsEditableSilentAuthenticationEnabled;

        private void Ctor()
        {
            DisplayName = Resources.Settings_DisplayName;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            var policy = DPEnvironment.DPApiCore.GetPolicy("F4FCE03E-BADE-4D5F-BF63-F0BF05D182A4");
            // Editing is allowed only when the edit rights include the Edit flag.
            IsEditableSilentAuthenticationEnabled = policy.EditRights.HasFlag(PolicyEditRights.Edit);
            // The effective value is cast through object, so it must be a boxed bool; any other
            // type throws InvalidCastException.
            IsSilentAuthenticationEnabled = (bool)(object)policy.Read(PolicySource.Effective);
            // The assignment above trips the dirty flag, and a freshly loaded value is not an
            // unsaved edit, so the flag is cleared here.
            isChanged = false;
        }
         
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Releases the instance created in NavigateToAsync; a later navigation creates a new
            // one.
            if (elevatedSettings != null)
            {
                elevatedSettings.Dispose();
                elevatedSettings = null;
            }
            // Leaving the screen discards the dirty state, so pending edits no longer block
            // closing.
            isChanged = false;
        }
               
        public override void CanClose(Action<bool> callback)
        {
            // With unsaved edits, the dialog's result decides whether closing goes ahead, instead
            // of the base check.
            if (isChanged)
            {
                var unsavedChanged = new UnsavedChangedViewModel(windowManager);
                callback(unsavedChanged.ShowDialog());
            }
            else
                base.CanClose(callback);
        }

        #region INavigationExtension Members

        Task<bool> INavigationExtension.NavigateToAsync(NavigationArgs navigationArgs)
        {
            try
            {
                // On success, the instance is kept for Save and RestoreDefaults and navigation
                // reports true.
                elevatedSettings = elevatedSettingsMoniker.Create();
                return Task.FromResult(true);
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                e.HandleException();
            }

            // Reached only when Create threw. A cancellation is swallowed silently, while other
            // exceptions pass through HandleException first.
            return Task.FromResult(false);
        }

        #endregion
       

        private IElevated<IBluetoothElevatedSettings> elevatedSettings;
        private bool isChanged;

        public void Save()
        {
            // If any validation fails, nothing is written and the dirty flag stays set.
            if (!Validator.ValidateAll()) return;

            try
            {
                // The dirty flag is cleared and the confirmation shown only if this write returns
                // without throwing.
                elevatedSettings.Instance.Save(IsSilentAuthenticationEnabled);

                isChanged = false;
                var popup = new PopupMessageViewModel(windowManager);
                popup.ConductWith(this);
                popup.Content = Resources.Settings_Message_Saved;
                popup.Show();
            }
            catch (Exception e)
            {
                // On failure the screen stays dirty and no popup appears.
                e.HandleException();
            }
        }

        public void RestoreDefaults()
        {
            try
            {
                elevatedSettings.Instance.RestoreDefaults();

                // Re-reads the policy with false as the fallback value. The setter then raises the
                // dirty flag, which the next line clears.
                IsSilentAuthenticationEnabled = DPEnvironment.DPApiCore.GetPolicyValue("F4FCE03E-BADE-4D5F-BF63-F0BF05D182A4", false);
                isChanged = false;
                var popup = new PopupMessageViewModel(windowManager);
                popup.ConductWith(this);
                popup.Content = Resources.Settings_Message_Restored;
                popup.Show();
            }
            catch (Exception e)
            {
                e.HandleException();
            }
        }

        public void Cancel()
        {
            // Requests closing, so the unsaved-changes check in CanClose can still apply.
            TryClose(null);
        }
    }
}
