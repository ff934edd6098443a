/*
 * Backs an admin settings screen for three fingerprint policies: the minimum and maximum number of
 * enrolled fingers and the false accept rate level. On activation it reads each policy's value and
 * whether it can be edited at product level. Edits mark the screen as changed, and Validate checks
 * the min/max pair. All writes go through an elevated settings instance, which NavigateToAsync
 * creates before the screen is shown and OnDeactivate disposes. Save, RestoreDefaults and
 * CleanupReader therefore rely on navigation having succeeded first. Closing the screen with
 * unsaved edits asks the user through a dialog.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using NorteNor.Interop.Core;
using NorteNor.Interop.Fingerprint;
using LansaTo;

namespace NorteNor.OBVIZA.Fingerprint {
  [Extension("31C9A1FA-8AE9-4F61-87B9-6DA0F9790B95", "9E162136-3A38-43C0-8A50-6F713CC3F823", Order = 2)]
  public class AdminSettingsViewModel : ScreenWithValidation, IExtension, INavigationExtension, IValidatableObject {
    /// <summary>
    /// Factory for the elevated settings object; Create is called on every navigation to this
    /// screen.
    /// </summary>
    private readonly IElevationMoniker<IFingerprintElevatedSettings> elevatedSettingsMoniker;
    private readonly IWindowManager windowManager;

    private int minimumFingers;
    private bool _isEditableMinimumFingers;

    private int maximumFingers;
    private bool _isEditableMaximumFingers;

    private int falseAcceptRateValue;
    private bool _isEditableFalseAcceptRateValue;

    private bool _canCleanupReader;
    private IFingerprintSettings fingerprintSettings;
    private IElevated<IFingerprintElevatedSettings> elevatedSettings;

    /// <summary>
    /// Set by each value setter and cleared after loading, saving, restoring or deactivating;
    /// CanClose reads it to decide whether to warn about unsaved changes.
    /// </summary>
    private bool isChanged;

    public AdminSettingsViewModel(IElevationMoniker<IFingerprintElevatedSettings> elevatedSettingsMoniker, IWindowManager windowManager) {
      this.elevatedSettingsMoniker =elevatedSettingsMoniker;
      this.windowManager = windowManager;

      Ctor();
    }

    /// <summary>
    /// The choices 1 to 10 offered for both finger counts, filled in Ctor.
    /// </summary>
    public IList<int> Numbers { get; set; }

    public int MinimumFingers {
      get { return minimumFingers; }
      set {
        if (minimumFingers == value) {
          return;
        }

        minimumFingers = value;

        isChanged = true;

        NotifyOfPropertyChange(nameof(MinimumFingers));
        // The cross-field rule in Validate is reported on MaximumFingers, so raising the minimum
        // must revalidate the maximum too: with Maximum 3, setting Minimum to 5 puts the error on
        // MaximumFingers.
        EnsureValidateProperty(value, nameof(MinimumFingers));
        EnsureValidateProperty(MaximumFingers, nameof(MaximumFingers));
      }
    }

    public bool IsEditableMinimumFingers {
      get { return _isEditableMinimumFingers; }
      set {
        if (_isEditableMinimumFingers == value) {
          return;
        }

        _isEditableMinimumFingers = value;
        NotifyOfPropertyChange(nameof(IsEditableMinimumFingers));
      }
    }

    public int MaximumFingers {
      get { return maximumFingers; }
      set {
        if (maximumFingers == value) {
          return;
        }

        maximumFingers = value;

        isChanged = true;

        NotifyOfPropertyChange(nameof(MaximumFingers));
        EnsureValidateProperty(MaximumFingers, nameof(MaximumFingers));
      }
    }

    public bool IsEditableMaximumFingers {
      get { return _isEditableMaximumFingers; }
      set {
        if (_isEditableMaximumFingers == value) {
          return;
        }

        _isEditableMaximumFingers = value;
        NotifyOfPropertyChange(nameof(IsEditableMaximumFingers));
      }
    }

    public int FalseAcceptRateValue {
      get { return falseAcceptRateValue; }
      set {
        if (falseAcceptRateValue == value) {
          return;
        }

        falseAcceptRateValue = value;
        NotifyOfPropertyChange(nameof(FalseAcceptRateValue));

        isChanged = true;
      }
    }

    public bool IsEditableFalseAcceptRateValue {
      get { return _isEditableFalseAcceptRateValue; }
      set {
        if (_isEditableFalseAcceptRateValue == value) {
          return;
        }

        _isEditableFalseAcceptRateValue = value;
        NotifyOfPropertyChange(nameof(IsEditableFalseAcceptRateValue));
      }
    }

    public bool CanCleanupReader {
      get { return _canCleanupReader; }
      private set {
        if (_canCleanupReader == value) {
          return;
        }

        _canCleanupReader = value;
        NotifyOfPropertyChange(nameof(CanCleanupReader));
      }
    }

    /// <summary>
    /// True when at least one of the three policies is editable at product level; by Caliburn.Micro
    /// convention these guard the Save and RestoreDefaults actions.
    /// </summary>
    public bool CanRestoreDefaults => IsEditableFalseAcceptRateValue || IsEditableMaximumFingers || IsEditableMinimumFingers;
    public bool CanSave => IsEditableFalseAcceptRateValue || IsEditableMaximumFingers || IsEditableMinimumFingers;

    private void Ctor() {
      fingerprintSettings = new FingerprintSettings();

      DisplayName = Properties.Resources.AdminSettings_DisplayName;

      Numbers = Enumerable.Range(1, 10).ToArray();
      // This goes through the setter, so isChanged becomes true here; OnActivate clears it after
      // loading the real values.
      FalseAcceptRateValue = 1;
    }

    protected override void OnActivate() {
      base.OnActivate();

      // Each policy is read from any source, and the ProductPolicy flag in its edit rights decides
      // whether the matching control is editable.
      var minimumFingersPolicy = DPEnvironment.DPApiCore.GetPolicy("60186104-3EC2-4DA0-A0F5-7EC4E89AB935");
      MinimumFingers = (int)minimumFingersPolicy.Read(PolicySource.Any);
      IsEditableMinimumFingers = minimumFingersPolicy.EditRights.HasFlag(PolicyEditRights.ProductPolicy);


      var maximumFingersPolicy = DPEnvironment.DPApiCore.GetPolicy("D8332693-1D40-4712-9ACA-145B35DE1A61");
      MaximumFingers = (int)maximumFingersPolicy.Read(PolicySource.Any);

      IsEditableMaximumFingers = maximumFingersPolicy.EditRights.HasFlag(PolicyEditRights.ProductPolicy);


      var falseAcceptRatePolicy = DPEnvironment.DPApiCore.GetPolicy("060182B1-D616-48B8-B44B-97BC84A6EEFD");
      // The stored value is a FalseAcceptRateLevel and is kept here as its integer value.
      FalseAcceptRateValue = (int)(FalseAcceptRateLevel)falseAcceptRatePolicy.Read(PolicySource.Any);

      IsEditableFalseAcceptRateValue = falseAcceptRatePolicy.EditRights.HasFlag(PolicyEditRights.ProductPolicy);

      // The setters above marked the screen as changed while loading; this reset keeps merely
      // opening the screen from triggering the unsaved-changes prompt.
      isChanged = false;

      // Reader cleanup is offered only when the reader supports it and Intel Authenticate is not
      // enabled.
      CanCleanupReader = !SynoVex.IsIntelAuthenticateEnabled && fingerprintSettings.IsReaderCleanupSupported;
    }

    protected override void OnDeactivate(bool close) {
      base.OnDeactivate(close);

      // Releases the elevated instance obtained in NavigateToAsync; the next navigation creates a
      // fresh one.
      if (elevatedSettings != null) {
        elevatedSettings.Dispose();
        elevatedSettings = null;
      }

      Validator.ResetAll();
      ResetRealTimeValidation();

      isChanged = false;
    }

    /// <summary>
    /// With unsaved edits, the dialog's result goes straight to the callback and the base check is
    /// skipped; otherwise the base Screen decides.
    /// </summary>
    public override void CanClose(Action<bool> callback) {
      if (isChanged) {
        callback(new UnsavedChangedViewModel(windowManager).ShowDialog());
        return;
      }

      base.CanClose(callback);
    }

    /// <summary>
    /// Navigation proceeds only if the elevated settings instance was created. A cancellation
    /// returns false without further handling; any other error is handled first and then also
    /// returns false.
    /// </summary>
    Task<bool> INavigationExtension.NavigateToAsync(NavigationArgs navigationArgs) {
      try {
        elevatedSettings = elevatedSettingsMoniker.Create();
        return Task.FromResult(true);
      }
      catch (OperationCanceledException) {
        // continue
      }
      catch (Exception e) {
        e.HandleException();
      }

      return Task.FromResult(false);
    }

    public void Save() {
      // Old errors are cleared before a full validation so stale results do not linger; an invalid
      // min/max pair returns without writing anything.
      Validator.ResetAll();

      if (!Validator.ValidateAll()) {
        return;
      }

      try {
        // All three values go to the elevated instance in one call; on failure the exception goes
        // to HandleException and isChanged stays set.
        elevatedSettings.Instance.Save(MinimumFingers, MaximumFingers, FalseAcceptRateValue);

        isChanged = false;
        ResetRealTimeValidation();

        var pmm = new PopupMessageViewModel(windowManager).ConductWith(this);
        pmm.Content = Properties.Resources.AdminSettings_Message_SettingsSaved;

        pmm.Show();
      }
      catch (Exception e) {
        e.HandleException();
      }
    }

    public void Cancel() {
      TryClose();
    }

    public void RestoreDefaults() {
      try {
        // The stored values are deleted on the elevated side and then re-read with GetPolicyValue,
        // passing 0 for the finger counts and FalseAcceptRateLevel.Low as the defaults.
        elevatedSettings.Instance.RestoreDefaults();


        MinimumFingers = DPEnvironment.DPApiCore.GetPolicyValue("60186104-3EC2-4DA0-A0F5-7EC4E89AB935",0);

        MaximumFingers = DPEnvironment.DPApiCore.GetPolicyValue("D8332693-1D40-4712-9ACA-145B35DE1A61", 0);

        FalseAcceptRateValue = (int)DPEnvironment.DPApiCore.GetPolicyValue("060182B1-D616-48B8-B44B-97BC84A6EEFD", FalseAcceptRateLevel.Low);

        // The setters above marked the screen as changed; this reset and the validation reset make
        // the restored values the new clean state.
        isChanged = false;
        Validator.ResetAll();
        ResetRealTimeValidation();

        var pmm = new PopupMessageViewModel(windowManager).ConductWith(this);
        pmm.Content = Properties.Resources.AdminSettings_Message_SettingsRestored;

        pmm.Show();
      }
      catch (Exception e) {
        e.HandleException();
      }
    }

    public void CleanupReader() {
      var cm = new MessageBoxViewModel(windowManager) {
        Content = Properties.Resources.AdminSettings_Message_ReaderCleanupConfirm,
        Commands = {
          Properties.Resources.Button_Delete,
          Properties.Resources.Button_Cancel
        },
        CancelIndex = 1,
        IsDanger = true
      };

      // ShowDialog returns the index of the chosen command; only 0, the Delete button, continues,
      // while Cancel at index 1 returns.
      if (cm.ShowDialog() != 0) {
        return;
      }

      try {
        elevatedSettings.Instance.CleanupReader();

        var pmm = new PopupMessageViewModel(windowManager).ConductWith(this);
        pmm.Content = Properties.Resources.AdminSettings_Message_ReaderCleanup;

        pmm.Show();
      }
      catch (Exception e) {
        e.HandleException();
      }
    }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
      // A null MemberName means the whole object is being validated; a per-property check runs the
      // rule only for MaximumFingers. For example, Minimum 4 and Maximum 2 yield one error
      // attached to MaximumFingers.
      if (validationContext.MemberName == null ||
          validationContext.MemberName == nameof(MaximumFingers)) {
        if (MaximumFingers < MinimumFingers) {
          yield return new ValidationResult(Properties.Resources.AdminSettings_Validation_MinGreatedMax, new[] {
            nameof(MaximumFingers)
          });
        }
      }
    }
  }
}
