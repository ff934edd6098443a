/*
 * Backs the enrollment settings page. Each time it activates, it runs a Check on a worker thread.
 * The button then enrolls or unenrolls depending on PageState. Every action goes through
 * IPageControl.ExecuteAction, which later calls UpdatePage on this object. UpdatePage moves the
 * page between the Enrollment, UnEnrollment and unknown states and sets the result text, its
 * colour and whether the button is enabled.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using NorteNor.OBVIZA;
using Intel.Authenticate.PtdPin.Helpers;

namespace Intel.Authenticate.PtdPin.Helpers
{
    public interface IPageControl
    {
        IIaAccessor GetIaAccessor();
        void SetIaAccessor(IIaAccessor iaAccessor);
        void ExecuteAction(IaAction action);
    }
}

namespace Intel.Authenticate.PtdPin
{
    [Extension("PtdPin.Page", "F06BF41A-882D-42B5-9C30-8948F62555F3")]
    public class IntelPtdPinEnrollmentPageViewModel : Screen, IExtension, IResultPage
    {
        private readonly IPageControl _pageControl;
        private Brush _resultTextForeColor;
        /// <summary>
        /// Starts with the Enroll label until a Check result sets the state.
        /// </summary>
        private string _enrollmentText = Resources.PtdPinEnrollmentPage_UnEnroll_Button_Content_Enroll;
        private string _resultText = string.Empty;
        private bool _isEnrollmentEnabled = true;
        /// <summary>
        /// Chooses what the button does in ExecuteClickForAction; it is changed only by
        /// SetPageState.
        /// </summary>
        public PageState PageState;

        public IntelPtdPinEnrollmentPageViewModel(IPageControl enrollmentPageControl)
        {
            _pageControl = enrollmentPageControl;
            DisplayName = Resources.Plugin_FriendlyName;
        }

        /// <summary>
        /// Builds its own page control and passes itself as the IResultPage, so results from the
        /// control come back to this instance.
        /// </summary>
        public IntelPtdPinEnrollmentPageViewModel(IApplicationContext applicationContext)
        {
            _pageControl = new IntelPtdPinEnrollmentPageControl(this, applicationContext);
            DisplayName = Resources.Plugin_FriendlyName;
        }

        /// <summary>
        /// Clears the previous result on each activation. The Check runs through Task.Run, so the
        /// native call does not block the UI thread, and UpdatePage is later called from that
        /// worker thread.
        /// </summary>
        protected override void OnActivate()
        {
            ResultText = string.Empty;
            IsEnrollmentEnabled = true;

            Task.Run(() => _pageControl.ExecuteAction(IaAction.Check));

            base.OnActivate();
        }

        /// <summary>
        /// The button is disabled before the action starts and re-enabled when UpdatePage runs. Any
        /// state other than Enrollment or UnEnrollment does nothing.
        /// </summary>
        public void ExecuteClickForAction()
        {
            switch (this.PageState)
            {
                case PageState.Enrollment:
                    IsEnrollmentEnabled = false;
                    Enroll();
                    break;

                case PageState.UnEnrollment:
                    IsEnrollmentEnabled = false;
                    Unenroll();
                    break;
            }
        }

        private void Enroll()
        {
            Task.Run(() => _pageControl.ExecuteAction(IaAction.Enroll));
        }

        private void Unenroll()
        {
            Task.Run(() => _pageControl.ExecuteAction(IaAction.UnEnroll));
        }

        public void Close()
        {
            TryClose();
        }

        public Brush ResultTextForeColor
        {
            get { return _resultTextForeColor; }
            set
            {
                _resultTextForeColor = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ResultTextForeColor)));
            }
        }

        public string EnrollmentText
        {
            get { return _enrollmentText; }
            set
            {
                _enrollmentText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EnrollmentText)));
            }
        }

        public string ResultText
        {
            get { return _resultText; }
            set
            {
                _resultText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ResultText)));
            }
        }

        public bool IsEnrollmentEnabled
        {
            get { return _isEnrollmentEnabled; }
            set
            {
                _isEnrollmentEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEnrollmentEnabled)));
            }
        }

        /// <summary>
        /// Besides storing the state, switches the button label between Enroll and Unenroll.
        /// UnknownState leaves the label as it is and disables the button.
        /// </summary>
        private void SetPageState(PageState state)
        {
            PageState = state;
            switch (state)
            {
                case PageState.Enrollment:
                    EnrollmentText = Resources.PtdPinEnrollmentPage_UnEnroll_Button_Content_Enroll;
                    break;

                case PageState.UnEnrollment:
                    EnrollmentText = Resources.PtdPinEnrollmentPage_UnEnroll_Button_Content_Unenroll;
                    break;

                case PageState.UnknownState:
                    IsEnrollmentEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Translates a response into page state, message and colour, dispatching on the action
        /// that produced it.
        /// </summary>
        public void UpdatePage(ControlResponse response)
        {
            switch (response.Action)
            {
                case IaAction.Check:
                    // For Check, SFalse means not yet enrolled, so the page offers Enroll. SOk
                    // means enrolled: the page replaces the message EnrollResultManager built with
                    // the already-enrolled text in red and offers Unenroll. Any other code shows
                    // the response message and sets the unknown state.
                    if (response.IaReturnCode == MfaReturnValue.SFalse ||
                        response.IaReturnCode == MfaReturnValue.SOk)
                    {
                        if (response.IaReturnCode == MfaReturnValue.SFalse)
                        {
                            // Status : okay
                            SetPageState(PageState.Enrollment);
                        }
                        else
                        {
                            // Status : Error already enrolled
                            ResultTextForeColor = Brushes.Red;
                            ResultText = Resources.PtdPinEnrollmentPage_Enrollment_AlreadyEnrolled;
                            SetPageState(PageState.UnEnrollment);
                        }
                    }
                    else
                    {
                        ResultText = response.Message;
                        ResultTextForeColor = Brushes.Red;
                        SetPageState(PageState.UnknownState);
                    }

                    break;

                // Only SOk moves the page to the opposite state; any failure keeps the current
                // state and shows the message in red.
                case IaAction.Enroll:
                    if (response.IaReturnCode == MfaReturnValue.SOk)
                    {
                        ResultTextForeColor = Brushes.Green;
                        SetPageState(PageState.UnEnrollment);
                    }
                    else
                    {
                        ResultTextForeColor = Brushes.Red;
                    }

                    ResultText = response.Message;
                    break;
                case IaAction.UnEnroll:
                    if (response.IaReturnCode == MfaReturnValue.SOk)
                    {
                        ResultTextForeColor = Brushes.Green;
                        SetPageState(PageState.Enrollment);
                    }
                    else
                    {
                        ResultTextForeColor = Brushes.Red;
                    }

                    ResultText = response.Message;
                    break;
            }

            // Runs after every branch, so the button is enabled again once any response has been
            // handled.
            IsEnrollmentEnabled = true;
        }
    }
}
