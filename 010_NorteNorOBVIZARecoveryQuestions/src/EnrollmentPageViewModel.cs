/*
 * Drives a page where the user picks three recovery questions, answers them, and enrolls the
 * answers through the recovery questions provider, or deletes an existing enrollment. The
 * constructor creates three answer slots and subscribes to their changes. Each activation adopts
 * the context's user operation if none is held yet, rebuilds the question list, resets the slots,
 * and gives each slot a filter that hides preset questions already chosen in another slot.
 * NavigateToAsync authenticates through AuthenticationGuard when no user operation exists yet.
 * Slot edits set isChanged, which CanClose uses to prompt about unsaved changes in console mode;
 * Save and Delete clear the slots and the flag after they succeed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using static NorteNor.DP;
using NorteNor.OBVIZA.RecoveryQuestions.Properties;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.RecoveryQuestions;
using NorteNor.Toolkit.Wpf;

namespace NorteNor.OBVIZA.RecoveryQuestions
{
    [Extension("9DD640A2-FECF-4945-8D34-9350E8229650", "60993403-DD19-4885-B6DC-B26A83711405", Order = 1)]
    public class EnrollmentPageViewModel : ScreenWithValidation, IExtension, INavigationExtension, IValidatableObject
    {
        /// <summary>
        /// Source of the preset questions and of custom question objects; Save also enrolls through
        /// it.
        /// </summary>
        private readonly IRecoveryQuestionsProvider tokenProvider;
        private readonly IUserOperationFactory userOperationFactory;
        private readonly IAuthenticationManager authenticationManager;
        private readonly IWindowManager windowManager;
        private readonly INavigationManager navigationManager;
        private readonly IApplicationContext applicationContext;
        private readonly IBusyManager busyManager;
        /// <summary>
        /// Null until NavigateToAsync authenticates or OnActivate copies it from
        /// applicationContext; Save, Delete and the CanDelete check all go through it.
        /// </summary>
        private IUserOperation userOperation;

        #region properties
        /// <summary>
        /// Filled once in Ctor with three slots and never replaced, so the PropertyChanged handlers
        /// attached there stay in effect for the page's lifetime.
        /// </summary>
        public List<RecoveryAnswerViewModel> Answers { get; private set; }

        private bool _canDelete;
        /// <summary>
        /// True when recovery answers are enrolled for the current user. OnActivate reads it from
        /// the enrolled credential flags, a successful Save sets it, and a successful Delete clears
        /// it.
        /// </summary>
        public bool CanDelete
        {
            get { return _canDelete; }
            private set
            {
                if (_canDelete == value) return;
                _canDelete = value;
                NotifyOfPropertyChange(() => CanDelete);
            }
        }

        private bool _isSecuritySetup;
        /// <summary>
        /// Chooses console mode or security setup mode. It controls whether CanClose prompts about
        /// unsaved changes and what Save does after it succeeds.
        /// </summary>
        public bool IsSecuritySetup
        {
            get { return _isSecuritySetup; }
            private set
            {
                if (_isSecuritySetup == value) return;
                _isSecuritySetup = value;
                NotifyOfPropertyChange(() => IsSecuritySetup);
            }
        }
        #endregion

        public EnrollmentPageViewModel(
            IRecoveryQuestionsProvider tokenProvider,
            IUserOperationFactory userOperationFactory,
            IAuthenticationManager authenticationManager,
            IWindowManager windowManager,
            INavigationManager navigationManager,
            IApplicationContext applicationContext,
            IBusyManager busyManager)
        {
            this.tokenProvider = tokenProvider;
            this.userOperationFactory = userOperationFactory;
            this.authenticationManager = authenticationManager;
            this.windowManager = windowManager;
            this.navigationManager = navigationManager;
            this.applicationContext = applicationContext;
            this.busyManager = busyManager;

            Ctor();
        }

        private void Ctor()
        {
            DisplayName = Resources.RecoveryQuestions_DisplayName;

            Answers = new List<RecoveryAnswerViewModel>();
            // Always three slots, named with a 1-based index, so the second slot's name is
            // formatted with 2.
            for (var i = 0; i < 3; i++)
            {
                var answer = new RecoveryAnswerViewModel
                {
                    Name = string.Format(Resources.RecoveryAnswer_QuestionName, i + 1)
                };
                // This subscription feeds change tracking, filter refreshes and the CanSave
                // notification for every slot.
                answer.PropertyChanged += OnAnswerPropertyChanged;
                Answers.Add(answer);
            }
        }

        #region Configuration
        /// Configures as a console step (with cancel).
        public void ConfigureForConsole()
        {
            IsSecuritySetup = false;
            DisplayName = Resources.Enrollment_DisplayName;
        }

        /// Configures as a step in security setup (no cancel).
        public void ConfigureForSecuritySetup()
        {
            IsSecuritySetup = true;
            DisplayName = Resources.RecoveryQuestions_DisplayName;
        }
        #endregion

        #region Activation
        protected override void OnActivate()
        {
            base.OnActivate();
            // Keeps an operation already obtained by NavigateToAsync and only falls back to the
            // context's operation when none is held.
            if (userOperation == null)
            {
                userOperation = applicationContext.UserOperation;
            }

            // Rebuild questions
            var viewModelQuestions = new List<RecoveryQuestionViewModel>();
            // Preset questions are sorted by their text with the default string comparer before
            // being wrapped.
            foreach (var question in tokenProvider.GetQuestions().OrderBy(p => p.Text))
            {
                viewModelQuestions.Add(new RecoveryQuestionViewModel
                {
                    Question = question,
                    Text = question.Text
                });
            }
            // The write-your-own entry is appended last, and only when this boolean policy reads
            // true; it defaults to false. The entry has no Question object.
            if (DPEnvironment.DPApiCore.GetPolicyValue<bool>("C77066C6-C7A4-4887-9BF6-4A73D202F58C", false))
            {
                viewModelQuestions.Add(new RecoveryQuestionViewModel
                {
                    IsCustom = true,
                    Text = Resources.RecoveryQuestion_Text_WriteQuestion
                });
            }

            // Reset answers
            foreach (var answer in Answers)
            {
                // Clearing the slot raises PropertyChanged, and OnAnswerPropertyChanged then sets
                // isChanged; that is why the flag is reset at the end of this method.
                answer.SelectedQuestion = null;
                answer.CustomQuestion = null;
                answer.Answer = null;
                // ToArray gives each slot its own array, and with it its own default collection
                // view, so each slot's filter does not affect the other slots.
                answer.Questions = viewModelQuestions.ToArray();
                // The lambda captures the foreach variable, which C# scopes per iteration, so each
                // filter refers to its own slot.
                CollectionViewSource.GetDefaultView(answer.Questions).Filter =
                    p => QuestionsFilter(answer, (RecoveryQuestionViewModel)p);
                answer.Validator.ResetAll();
            }

            // Delete is offered only when the RecoveryAnswers flag is among the user's enrolled
            // credentials.
            CanDelete = userOperation.EnrolledCredentials.HasFlag(CredentialTypes.RecoveryAnswers);
            Validator.ResetAll();
            // Runs after the resets above have marked the page as changed, so a freshly opened
            // page counts as unedited.
            isChanged = false;
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            isChanged = false;
        }

        /// <summary>
        /// In security setup mode, or when nothing changed, the base close logic decides. Otherwise
        /// the unsaved-changes dialog result goes straight to the callback.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            // Security setup always have finish/next
            if (!IsSecuritySetup && isChanged)
            {
                var unsavedChanged = new UnsavedChangedViewModel(windowManager);
                callback(unsavedChanged.ShowDialog());
            }
            else
            {
                base.CanClose(callback);
            }
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Returns true at once when an operation is already held. Otherwise the result reports
        /// whether authentication for RecoveryAnswers produced one.
        /// </summary>
        public async Task<bool> NavigateToAsync(NavigationArgs navigationArgs)
        {
            if (userOperation != null)
            {
                return true;
            }

            var authentication = new AuthenticationGuard(userOperationFactory, applicationContext, authenticationManager);
            this.userOperation = await authentication.Authenticate(CredentialTypes.RecoveryAnswers);
            return this.userOperation != null;
        }
        #endregion

        #region Logic
        public async Task Save()
        {
            using (Trace.Hdr(this, "Save"))
            {
                // Stops without enrolling when any slot or the page-level Validate reports an
                // error.
                if (!Validator.ValidateAll())
                {
                    return;
                }

                // Validation has passed, so every slot has a SelectedQuestion. A custom slot turns
                // its typed text into a question through CreateCustomQuestion, and a preset slot
                // reuses the stored Question.
                try
                {
                    // Generate answers
                    var answers = Answers.Select(p => p.SelectedQuestion.IsCustom ? new RecoveryAnswer(
                        p.Answer,
                        tokenProvider.CreateCustomQuestion(p.CustomQuestion)
                        ) : new RecoveryAnswer(
                        p.Answer,
                        p.SelectedQuestion.Question
                        )).ToArray();

                    // Enroll answers
                    using (Busy.Direct(busyManager))
                    {
                        // Enroll runs on a thread-pool thread while the busy scope is open, and
                        // the method resumes after it completes.
                        await Task.Run(() => tokenProvider.Enroll(userOperation, answers));
                    }

                    // Clear answers
                    foreach (var answer in Answers)
                    {
                        // These resets raise change events that set isChanged again, so the flag
                        // is cleared below after them.
                        answer.SelectedQuestion = null;
                        answer.Answer = null;
                        answer.CustomQuestion = null;
                    }

                    // Update view
                    CanDelete = true;

                    isChanged = false;

                    // Console mode confirms with a popup; security setup mode moves on to the next
                    // page instead.
                    if (!IsSecuritySetup)
                    {
                        var message = new PopupMessageViewModel(windowManager)
                            .ConductWith(this);
                        message.Content = Resources.Enrollment_Message_Enrolled;
                        message.Show();
                    }
                    else
                    {
                        await navigationManager.NavigateToAsync("E0FAF2AE-1F8F-4866-B98A-417D2BB41331");
                    }
                }
                catch (Exception exception)
                {
                    // Any failure from building answers, enrolling or navigating ends up here.
                    // Slots are cleared only when Enroll did not throw.
                    Trace.Error(exception);
                    exception.HandleException();
                }
            }
        }

        /// <summary>
        /// Recomputed by the view whenever OnAnswerPropertyChanged raises the notification. It is
        /// true only when all three slots pass their own CanSave.
        /// </summary>
        public bool CanSave { get { return Answers.All(p => p.CanSave()); } }

        public async Task Delete()
        {
            // Protects against a call made while nothing is enrolled.
            if (!CanDelete)
            {
                return;
            }

            var warning = new MessageBoxViewModel(windowManager)
            {
                Content = Resources.Enrollment_Message_DeleteConfirm,
                Commands = { Resources.Button_Yes, Resources.Button_No },
                CancelIndex = 1,
                IsDanger = true
            };
            // Index 0 is Yes. Any other result, including the cancel index 1, aborts without
            // deleting.
            if (warning.ShowDialog() != 0)
            {
                return;
            }

            try
            {
                using (Busy.Direct(busyManager))
                {
                    // The credential removal runs off the UI thread under the busy scope, and the
                    // slots are cleared only after it succeeds.
                    await Task.Run(() => userOperation.DeleteCredential(CredentialTypes.RecoveryAnswers));
                }

                // Clear answers
                foreach (var answer in Answers)
                {
                    answer.SelectedQuestion = null;
                    answer.Answer = null;
                    answer.CustomQuestion = null;
                }

                // Update view
                CanDelete = false;

                isChanged = false;

                var message = new PopupMessageViewModel(windowManager)
                    .ConductWith(this);
                message.Content = Resources.Enrollment_Message_DeleteSuccess;
                message.Show();
            }
            catch (Exception exception)
            {
                exception.HandleException();
            }
        }

        public void Cancel()
        {
            TryClose();
        }

        public async Task Skip()
        {
            // Treats pending edits as discarded before leaving, so they do not count as unsaved.
            isChanged = false;
            await navigationManager.NavigateToAsync("E0FAF2AE-1F8F-4866-B98A-417D2BB41331");
        }

        public async Task Back()
        {
            // Leaves isChanged as it is.
            await navigationManager.NavigateToAsync("4247C9E4-305F-4B01-BA31-8AF672626FFF");
        }

        /// <summary>
        /// Visibility rule for one slot's list. For example, if slot 1 picks preset A, slot 2's
        /// view hides A while slot 1 still shows it, and the custom entry stays visible in all
        /// slots.
        /// </summary>
        private bool QuestionsFilter(RecoveryAnswerViewModel answer, RecoveryQuestionViewModel question)
        {
            // This question's selected for itself
            if (answer.SelectedQuestion == question)
            {
                return true;
            }

            // Custom questions are allowed for all
            if (question.IsCustom)
            {
                return true;
            }

            // This question's selected for another
            if (Answers.Any(p => p.SelectedQuestion == question))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Tracking
        private bool isChanged;

        /// <summary>
        /// Any property change on a slot clears the validation messages of all slots.
        /// </summary>
        private void OnAnswerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reset validation of all answers
            foreach (var answer in Answers)
            {
                answer.Validator.ResetAll();
            }

            // Update all answers to select different questions
            if (e.PropertyName == "SelectedQuestion")
            {
                foreach (var answer in Answers)
                {
                    // The filter depends on other slots' selections, which the views do not
                    // observe, so every view is re-filtered by hand.
                    CollectionViewSource.GetDefaultView(answer.Questions).Refresh();
                }
            }

            // Changes to Name or Questions are not counted as user edits.
            if (e.PropertyName == "SelectedQuestion" || e.PropertyName == "CustomQuestion" || e.PropertyName == "Answer")
            {
                isChanged = true;
            }

            NotifyOfPropertyChange(() => CanSave);
        }
        #endregion

        #region Validation
        /// Validates all answers.
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // ToArray forces all three validators to run before the check, so every slot shows its
            // own errors instead of stopping at the first failure.
            var results = Answers.Select(p => p.Validator.ValidateAll()).ToArray();
            var hasError = results.Any(p => !p);
            if (hasError)
            {
                // At most one result is yielded, attached to the Answers member, with the message
                // taken from the first slot's Validator.Error.
                yield return new ValidationResult(Answers.Select(p => p.Validator.Error).First(), new[] { "Answers" });
            }
        }

        /// <summary>
        /// One entry in a slot's question list. Preset entries carry an IRecoveryQuestion, while
        /// the custom entry has IsCustom set and no Question.
        /// </summary>
        public class RecoveryQuestionViewModel : PropertyChangedBase
        {
            private string _text;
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

            private IRecoveryQuestion _question;
            public IRecoveryQuestion Question
            {
                get { return _question; }
                set
                {
                    if (_question == value) return;
                    _question = value;
                    NotifyOfPropertyChange(() => Question);
                }
            }

            private bool _isCustom;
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
        }

        /// <summary>
        /// One answer slot holding the selected question, optional custom text and the answer; the
        /// data annotations below drive its Validator.
        /// </summary>
        public class RecoveryAnswerViewModel : ScreenWithValidation
        {
            private string _name;
            public string Name
            {
                get { return _name; }
                set
                {
                    if (_name == value) return;
                    _name = value;
                    NotifyOfPropertyChange(() => Name);
                }
            }

            private RecoveryQuestionViewModel _selectedQuestion;
            [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "Enrollment_Validation_Question_Required")]
            public RecoveryQuestionViewModel SelectedQuestion
            {
                get { return _selectedQuestion; }
                set
                {
                    if (_selectedQuestion == value) return;
                    _selectedQuestion = value;
                    NotifyOfPropertyChange(() => SelectedQuestion);
                }
            }

            private string _customQuestion;
            /// <summary>
            /// Enforced only when the selected entry is the custom one; see the attribute below.
            /// </summary>
            [CustomQuestionRequired]
            public string CustomQuestion
            {
                get { return _customQuestion; }
                set
                {
                    if (_customQuestion == value) return;
                    _customQuestion = value;
                    NotifyOfPropertyChange(() => CustomQuestion);
                }
            }

            private string _answer;
            [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "Enrollment_Validation_Answer_Required")]
            public string Answer
            {
                get { return _answer; }
                set
                {
                    if (_answer == value) return;
                    _answer = value;
                    NotifyOfPropertyChange(() => Answer);
                }
            }

            /// <summary>
            /// Set per slot in OnActivate; its default collection view carries the slot's filter.
            /// </summary>
            private IEnumerable<RecoveryQuestionViewModel> _questions;
            public IEnumerable<RecoveryQuestionViewModel> Questions
            {
                get { return _questions; }
                set
                {
                    if (_questions == value) return;
                    _questions = value;
                    NotifyOfPropertyChange(() => Questions);
                }
            }

            /// <summary>
            /// A light check for enabling Save. A custom question made only of spaces passes here
            /// but fails CustomQuestionRequired, so Save's validation still stops it.
            /// </summary>
            public bool CanSave()
            {
                if (SelectedQuestion == null)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(Answer))
                {
                    return false;
                }
                if (SelectedQuestion.IsCustom && string.IsNullOrEmpty(CustomQuestion))
                {
                    return false;
                }
                return true;
            }

            private class CustomQuestionRequiredAttribute : ValidationAttribute
            {
                protected override ValidationResult IsValid(object value, ValidationContext validationContext)
                {
                    // The attribute reads the owning slot to learn whether custom text is needed
                    // at all.
                    var parent = (RecoveryAnswerViewModel) validationContext.ObjectInstance;
                    if (parent.SelectedQuestion == null || !parent.SelectedQuestion.IsCustom)
                    {
                        return ValidationResult.Success;
                    }

                    var content = value as string;
                    // IsNullOrWhiteSpace also covers null and empty, so both null and
                    // whitespace-only text fail.
                    if (string.IsNullOrEmpty(content) || string.IsNullOrWhiteSpace(content))
                    {
                        return new ValidationResult(Resources.Enrollment_Validation_CustomQuestion_Required, new[] {validationContext.MemberName});
                    }

                    return ValidationResult.Success;
                }
            }
        }
        #endregion
    }
}
