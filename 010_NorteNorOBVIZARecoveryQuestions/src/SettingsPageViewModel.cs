/*
 * Drives the recovery-question settings page: it lists predefined and custom questions from the
 * effective policy, tracks unsaved edits, validates them and writes them through an elevated
 * settings object. NavigateToAsync must succeed first, because it creates the elevated object that
 * Save and RestoreDefaults use; OnDeactivate disposes it. OnActivate reloads the data and clears
 * the changed state, and per-question PropertyChanged events set that state again. CanClose asks
 * the user before leaving with unsaved changes. Saving runs on a worker thread behind a busy
 * indicator, then shows a popup and resets validation.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using NorteNor.OBVIZA.RecoveryQuestions.Properties;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.RecoveryQuestions;
using Action = System.Action;

namespace NorteNor.OBVIZA.RecoveryQuestions
{
    [Extension(
        "A6A905F3-1243-468F-8748-24A05079C5C6",
        "60993403-DD19-4885-B6DC-B26A83711405",
        Order = 2)]
    public class SettingsPageViewModel : ScreenWithValidation, IExtension, INavigationExtension, IValidatableObject
    {
        readonly IWindowManager windowManager;
        readonly IBusyManager busyManager;
        readonly IElevationMoniker<IRecoveryQuestionsElevatedSettings> elevatedSettingsMoniker;

        bool _questionsCanEdit;
        bool isCustomQuestionAllowed;
        bool _isCustomQuestionAllowedCanEdit;

        /// <summary>
        /// Handle created in NavigateToAsync and disposed in OnDeactivate; it is null outside that
        /// window.
        /// </summary>
        IElevated<IRecoveryQuestionsElevatedSettings> elevatedSettings;

        /// <summary>
        /// Set by any edit to a question's text or enabled flag, or to IsCustomQuestionAllowed; it
        /// drives CanSave and the unsaved-changes prompt in CanClose.
        /// </summary>
        bool isChanged;

        public SettingsPageViewModel(IElevationMoniker<IRecoveryQuestionsElevatedSettings> elevatedSettingsMoniker, IWindowManager windowManager, IBusyManager busyManager)
        {
            this.elevatedSettingsMoniker = elevatedSettingsMoniker;
            this.windowManager = windowManager;
            this.busyManager = busyManager;
            Ctor();
        }

        public ObservableCollection<RecoveryQuestionSettingViewModel> Questions { get; private set; }

        public bool QuestionsCanEdit 
        {
            get { return _questionsCanEdit; }
            private set 
            {
                if (_questionsCanEdit == value) return;
                _questionsCanEdit = value;
                NotifyOfPropertyChange(() => QuestionsCanEdit);
            }
        }

        public bool IsCustomQuestionAllowed
        {
            get { return isCustomQuestionAllowed; }
            // Unlike the read-only flags, a real change here marks the page as changed and
            // refreshes CanSave; assigning the current value does nothing.
            set
            {
                if (isCustomQuestionAllowed == value) return;
                isCustomQuestionAllowed = value;
                NotifyOfPropertyChange(() => IsCustomQuestionAllowed);
                isChanged = true;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public bool IsCustomQuestionAllowedCanEdit
        {
            get { return _isCustomQuestionAllowedCanEdit; }
            private set
            {
                if (_isCustomQuestionAllowedCanEdit == value) return;
                _isCustomQuestionAllowedCanEdit = value;
                NotifyOfPropertyChange(() => IsCustomQuestionAllowedCanEdit);
            }
        }

        public bool CanSave => isChanged;

        /// <summary>
        /// Restoring defaults touches all three policy values, so it needs both edit flags: the
        /// custom-question flag and the write rights on both lists.
        /// </summary>
        public bool CanRestoreDefaults
        {
            get
            {
                return IsCustomQuestionAllowedCanEdit && QuestionsCanEdit;
            }
        }

        private void Ctor()
        {
            DisplayName = Resources.Settings_DisplayName;
            Questions = new ObservableCollection<RecoveryQuestionSettingViewModel>();
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            LoadData();
            // Reset after LoadData because LoadData assigns IsCustomQuestionAllowed through its
            // setter, and that setter marks the page changed.
            isChanged = false;
            Validator.ResetAll();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            if (elevatedSettings != null)
            {
                elevatedSettings.Dispose();
                elevatedSettings = null;
            }

            isChanged = false;
        }

        /// <summary>
        /// With unsaved changes, the dialog's result is passed to the callback, so closing depends
        /// on the user's answer; otherwise the base rule applies.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            if (isChanged)
            {
                var unsavedChangedViewModel = new UnsavedChangedViewModel(windowManager);
                callback(unsavedChangedViewModel.ShowDialog());
            }
            else
            {
                base.CanClose(callback);
            }
        }

        /// <summary>
        /// Returns true once the elevated settings object is created. Cancellation is swallowed
        /// silently, while other errors are traced and handled, and both paths return false.
        /// </summary>
        public Task<bool> NavigateToAsync(NavigationArgs navigationArgs)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    elevatedSettings = elevatedSettingsMoniker.Create(); // request privileges for save/restore
                    return Task.FromResult(true);
                }
                catch (OperationCanceledException) { /* operation was canceled due to app context in unsuitable state */}
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    ex.HandleException();
                }
            }
            return Task.FromResult(false);
        }

        public async Task Save()
        {
            // All checks run first; an invalid page saves nothing and leaves isChanged set.
            var areAllValid = Validator.ValidateAll();
            if (!areAllValid)
            {
                return;
            }

            // Without custom questions, at least 3 entries in Questions must be enabled, and the
            // count covers every entry, custom ones included. Example: with 2 enabled, a message
            // box appears and nothing is saved.
            if (!IsCustomQuestionAllowed)
            {
                var count = Questions.Count(q => q.IsEnabled);
                if (count < 3)
                {
                    var message = new MessageBoxViewModel(windowManager)
                        {
                            Content = string.Format(Resources.Settings_Message_RequiredMinimumNumberOfQuestions, 3),
                            Commands = { Resources.Button_OK }
                        };
                    message.ShowDialog();
                    return;
                }
            }

            try
            {
                using (Busy.Direct(busyManager))
                {
                    // SaveCore runs on a thread-pool thread under the busy indicator. isChanged is
                    // cleared only after it completes, so a failure leaves the page marked as
                    // changed.
                    await Task.Run(() => SaveCore());
                }
                isChanged = false;

                var notification = new PopupMessageViewModel(windowManager).ConductWith(this);
                notification.Content = Resources.Settings_Message_Saved;
                notification.Show();

                Validator.ResetAll();
            }
            catch ( Exception ex )
            {
                ex.HandleException();
            }
        }

        public async Task RestoreDefaults()
        {
            try
            {
                using (Busy.Direct(busyManager))
                {
                    // Uses the elevated object from NavigateToAsync. After the delete, LoadData
                    // rereads the effective policy, and isChanged is reset afterwards for the same
                    // reason as in OnActivate.
                    await Task.Run(elevatedSettings.Instance.RestoreDefaults);
                }

                var notification = new PopupMessageViewModel(windowManager).ConductWith(this);
                notification.Content = Resources.Settings_Message_Restored;
                notification.Show();

                LoadData();

                isChanged = false;
                Validator.ResetAll();
                NotifyOfPropertyChange(() => CanSave);
            }
            catch ( Exception ex )
            {
                ex.HandleException();
            }
        }

        public void Cancel()
        {
            TryClose();
        }

        /// <summary>
        /// Rebuilds Questions from the effective policy, with predefined entries first and then
        /// custom ones marked IsCustom.
        /// </summary>
        void LoadData()
        {
            // questions data
            var predefinedQuestionsPolicy = DPEnvironment.DPApiCore.GetPolicy("133D6508-3DB2-40B1-A194-F3F8593713C2");
            var preQuestions = (IReadOnlyList<IRecoveryQuestionSetting>)predefinedQuestionsPolicy.Read(PolicySource.EffectivePolicy);
            var customQuestionsPolicy = DPEnvironment.DPApiCore.GetPolicy("F20B3AAD-5BBC-4216-AEA8-66C6BCA34325");
            var customQuestions = (IReadOnlyList<IRecoveryQuestionSetting>)customQuestionsPolicy.Read(PolicySource.EffectivePolicy);

            // Handlers are detached from the old items before clearing, so discarded view models
            // can no longer mark the page changed.
            foreach (var q in Questions)
            {
                q.PropertyChanged -= OnPropertyChanged;
            }
            Questions.Clear();
            foreach (var q in preQuestions)
            {
                // Values are set in the initializer before the handler is attached, so loading
                // does not count as an edit.
                var vm = new RecoveryQuestionSettingViewModel
                {
                    Text = q.Text,
                    IsEnabled = q.IsEnabled
                };
                vm.PropertyChanged += OnPropertyChanged;
                Questions.Add(vm);
            }
            foreach (var q in customQuestions)
            {
                var vm = new RecoveryQuestionSettingViewModel
                {
                    Text = q.Text,
                    IsEnabled = q.IsEnabled,
                    IsCustom = true
                };
                vm.PropertyChanged += OnPropertyChanged;
                Questions.Add(vm);
            }
            // Question text and flags are editable only when the policies for both lists grant
            // write rights.
            QuestionsCanEdit = predefinedQuestionsPolicy.EditRights.HasFlag(PolicyEditRights.Write) && customQuestionsPolicy.EditRights.HasFlag(PolicyEditRights.Write);

            // is custom  question allowed
            var policy = DPEnvironment.DPApiCore.GetPolicy("C77066C6-C7A4-4887-9BF6-4A73D202F58C");
            IsCustomQuestionAllowed = (bool) policy.Read(PolicySource.EffectivePolicy);
            IsCustomQuestionAllowedCanEdit = policy.EditRights.HasFlag(PolicyEditRights.Write);

        }

        /// <summary>
        /// Queues every question, predefined and custom in list order, then saves once; the custom
        /// order becomes the stored slot order.
        /// </summary>
        void SaveCore()
        {
            foreach (var q in Questions)
            {
                elevatedSettings.Instance.AddModifiedQuestion(q.Text, q.IsEnabled, q.IsCustom);
            }

            elevatedSettings.Instance.Save(isCustomQuestionAllowed);
        }

        /// <summary>
        /// Only IsEnabled and Text changes count as edits. A Text change also resets that
        /// question's validator so an earlier error is cleared.
        /// </summary>
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsEnabled"))
            {
                isChanged = true;
                NotifyOfPropertyChange(() => CanSave);
            }

            if (e.PropertyName.Equals("Text"))
            {
                (sender as RecoveryQuestionSettingViewModel)?.Validator.ResetAll();

                isChanged = true;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // ToArray forces ValidateAll on every question before Any checks the results, so each
            // invalid question gets its own errors instead of stopping at the first. A single
            // page-level result is then reported under Questions.
            if (Questions.Select(q => q.Validator.ValidateAll()).ToArray().Any(q => !q))
            {
                yield return new ValidationResult(Questions.Select(q => q.Validator.Error).First(), new[] { "Questions" });
            }
        }

        public class RecoveryQuestionSettingViewModel : ScreenWithValidation, IValidatableObject
        {
            string _text;
            public string Text
            {
                get { return _text; }
                set
                {
                    if (_text == value) return;
                    _text = value;
                    NotifyOfPropertyChange(() => Text);
                }
            }

            bool _isCustom;
            public bool IsCustom
            {
                get { return _isCustom; }
                set
                {
                    if (_isCustom == value) return;
                    _isCustom = value;
                    NotifyOfPropertyChange(() => IsCustom);
                }
            }

            bool _isEnabled;
            public bool IsEnabled
            {
                get { return _isEnabled; }
                set
                {
                    if (_isEnabled == value) return;
                    _isEnabled = value;
                    NotifyOfPropertyChange(() => IsEnabled);
                }
            }

            /// <summary>
            /// Only an enabled custom question needs text, and null, empty or whitespace-only text
            /// fails. Example: an enabled custom question of "  " fails, a disabled custom question
            /// with empty text passes, and predefined questions never fail.
            /// </summary>
            public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
            {
                if (IsCustom && IsEnabled)
                {
                    if (string.IsNullOrEmpty(Text) || string.IsNullOrWhiteSpace(Text))
                    {
                        yield return new ValidationResult(Resources.Settings_CustomQuestion_Text_Required, new[] { "Text" });
                    }
                }
            }
        }
    }
}
