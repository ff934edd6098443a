using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop.Core;
using NorteNor.Interop.Pin;
using NorteNor.OBVIZA.Pin.Properties;

namespace NorteNor.OBVIZA.Pin
{
    /// <summary>
    /// The advanced PIN page: the PIN length limits, written through the elevated settings. The
    /// values are shown read-only when a policy may not be edited here (group policy owns it).
    /// </summary>
    [Extension("C1A30DCC-796B-4A7E-A1C5-6C306F0E0676", "731FBD9F-64BE-4167-BD87-D018A7D7D417", Order = 1)]
    public class SettingsViewModel : ScreenWithValidation, IExtension, INavigationExtension, IValidatableObject
    {
        private readonly IElevationMoniker<IPinElevatedSettings> elevatedSettingsMoniker;
        private readonly IWindowManager windowManager;

        private IElevated<IPinElevatedSettings> elevatedSettings;
        private int minLength;
        private int maxLength;
        private bool _isEditable;

        /// <summary>
        /// Set by the length setters and read by CanClose; cleared after load, save, restore and
        /// deactivation.
        /// </summary>
        private bool isChanged;

        public SettingsViewModel(IElevationMoniker<IPinElevatedSettings> elevatedSettingsMoniker, IWindowManager windowManager)
        {
            this.elevatedSettingsMoniker = elevatedSettingsMoniker;
            this.windowManager = windowManager;
            DisplayName = Resources.Settings_DisplayName;
        }

        public int MinLength
        {
            get { return minLength; }
            set
            {
                if (minLength == value)
                    return;
                minLength = value;
                isChanged = true;
                NotifyOfPropertyChange(nameof(MinLength));
                // The min ≤ max error is reported on MaxLength only.
                EnsureValidateProperty(MaxLength, nameof(MaxLength));
            }
        }

        public int MaxLength
        {
            get { return maxLength; }
            set
            {
                if (maxLength == value)
                    return;
                maxLength = value;
                isChanged = true;
                NotifyOfPropertyChange(nameof(MaxLength));
                EnsureValidateProperty(value, nameof(MaxLength));
            }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            private set
            {
                if (_isEditable == value)
                    return;
                _isEditable = value;
                NotifyOfPropertyChange(nameof(IsEditable));
                NotifyOfPropertyChange(nameof(CanSave));
                NotifyOfPropertyChange(nameof(CanRestoreDefaults));
            }
        }

        public bool CanSave => IsEditable;

        public bool CanRestoreDefaults => IsEditable;

        protected override void OnActivate()
        {
            base.OnActivate();
            LoadData();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            // The next navigation creates a new elevated instance.
            if (elevatedSettings != null)
            {
                elevatedSettings.Dispose();
                elevatedSettings = null;
            }
            Validator.ResetAll();
            ResetRealTimeValidation();
            isChanged = false;
        }

        public override void CanClose(Action<bool> callback)
        {
            if (isChanged)
            {
                callback(new UnsavedChangedViewModel(windowManager).ShowDialog());
                return;
            }
            base.CanClose(callback);
        }

        /// <summary>
        /// Navigation succeeds only if the elevated instance is created; a cancelled elevation
        /// refuses quietly.
        /// </summary>
        public Task<bool> NavigateToAsync(NavigationArgs navigationArgs)
        {
            try
            {
                elevatedSettings = elevatedSettingsMoniker.Create();
                return Task.FromResult(true);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                DP.Trace.Error(e);
                e.HandleException();
            }
            return Task.FromResult(false);
        }

        public void Save()
        {
            Validator.ResetAll();
            if (!Validator.ValidateAll())
            {
                return;
            }

            try
            {
                elevatedSettings.Instance.Save(MinLength, MaxLength);
                isChanged = false;
                ResetRealTimeValidation();

                var popup = new PopupMessageViewModel(windowManager).ConductWith(this);
                popup.Content = Resources.Settings_Message_Saved;
                popup.Show();
            }
            catch (Exception e)
            {
                e.HandleException();
            }
        }

        public void RestoreDefaults()
        {
            try
            {
                elevatedSettings.Instance.RestoreDefaults();
                // Read back so the page shows the values now in effect.
                LoadData();

                var popup = new PopupMessageViewModel(windowManager).ConductWith(this);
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
            TryClose();
        }

        private void LoadData()
        {
            var minPolicy = DPEnvironment.DPApiCore.GetPolicy(PolicyKeysPin.MinimumLength);
            var maxPolicy = DPEnvironment.DPApiCore.GetPolicy(PolicyKeysPin.MaximumLength);
            MinLength = (int)minPolicy.Read(PolicySource.Any);
            MaxLength = (int)maxPolicy.Read(PolicySource.Any);
            IsEditable = minPolicy.EditRights.HasFlag(PolicyEditRights.CanEditByAdmin) && maxPolicy.EditRights.HasFlag(PolicyEditRights.CanEditByAdmin);

            // The setters above mark the page changed, so this comes after them.
            isChanged = false;
            Validator.ResetAll();
        }

        /// <summary>
        /// Equal limits pass, e.g. min 6 and max 6.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if ((validationContext.MemberName == null || validationContext.MemberName == nameof(MaxLength)) && MaxLength < MinLength)
            {
                yield return new ValidationResult(Resources.Settings_Validation_MinGreatedMax, new[] { nameof(MaxLength) });
            }
        }
    }
}
