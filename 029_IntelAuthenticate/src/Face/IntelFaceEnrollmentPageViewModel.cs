/*
 * Drives the face enrollment page as a Caliburn.Micro screen. On activation it starts a Check
 * through the page control on a background task. The page control then calls UpdatePage, which
 * chooses the page state from the result, and that state decides whether the button enrolls or
 * unenrolls. A click disables the button and starts Enroll or UnEnroll the same way. Each bound
 * property raises PropertyChanged when it is set.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Intel.Authenticate.Face.Helpers;
using NorteNor.OBVIZA;
using Intel.Authenticate.Face.ExternalCalls;
using Caliburn.Micro;
using NorteNor.Interop;
using Application = System.Windows.Application;
using Settings = Intel.Authenticate.Face.Properties.Settings;

namespace Intel.Authenticate.Face
{
    /// <summary>
    /// Registers the page as an extension under this name and identifier.
    /// </summary>
    [Extension("Face.Page", "F06BF41A-882D-42B5-9C30-8948F62555F3")]
    // ReSharper disable once UnusedMember.Global
    public class IntelFaceEnrollmentPageViewModel : Screen, IExtension, IResultPage
    {
        /// <summary>
        /// Public field read by ExecuteClickForAction; until the first Check result arrives it
        /// holds Enrollment, the enum's zero value.
        /// </summary>
        public PageState PageState;
        private readonly IPageControl _pageControl;
        private Brush _resultTextForeColor;
        private string _enrollmentText = Intel.Authenticate.Properties.Resources.FaceEnrollmentPage_UnEnroll_Button_Content_Enroll;
        private string _resultText = string.Empty;
        /// <summary>
        /// Cleared on a click and set again at the end of most UpdatePage paths.
        /// </summary>
        private bool _isEnrollmentEnabled = true;

        // ReSharper disable once UnusedMember.Global
        public IntelFaceEnrollmentPageViewModel(IPageControl  enrollmentPageControl)
        {
            _pageControl = enrollmentPageControl;
            DisplayName = Intel.Authenticate.Properties.Resources.Plugin_FriendlyName;
        }

        // ReSharper disable once UnusedMember.Global
        public IntelFaceEnrollmentPageViewModel(IApplicationContext applicationContext)
        {
            // Passes itself as the IResultPage, so results from the control come back to
            // UpdatePage.
            _pageControl = new IntelFaceEnrollmentPageControl(this, applicationContext);
            DisplayName = Intel.Authenticate.Properties.Resources.Plugin_FriendlyName;
        }

        /// <summary>
        /// Clears old text and enables the button, then starts a Check without waiting for it.
        /// </summary>
        protected override void OnActivate()
        {
            ResultText = string.Empty;
            IsEnrollmentEnabled = true;
            Task.Run(() => 
            {
                // IA function executing in another thread parallel to _pageControl.ExecuteAction
                _pageControl.ExecuteAction(IaAction.Check);
            });

            base.OnActivate();
        }

        /// <summary>
        /// In UnknownState neither case matches, so a click does nothing.
        /// </summary>
        public void ExecuteClickForAction()
        {
            switch (PageState)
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

        /// <summary>
        /// Returns at once; the result arrives later through UpdatePage.
        /// </summary>
        private void Enroll()
        {
            Task.Run(() =>
            {
                // IA function executing in another thread parallel to _pageControl.Enroll
                _pageControl.ExecuteAction(IaAction.Enroll);
            });
        }

        private void Unenroll()
        {
            Task.Run(() =>
            {
                // IA function executing in another thread parallel to _pageControl.Unenroll
                _pageControl.ExecuteAction(IaAction.UnEnroll);
            });

        }

        public void Close()
        {
            TryClose();
        }

        #region IResultPage Members
        public Brush ResultTextForeColor
        {
            get { return _resultTextForeColor; }
            set
            {
                _resultTextForeColor = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ResultTextForeColor"));
            }
        }

        public string EnrollmentText
        {
            get { return _enrollmentText; }
            set
            {
                _enrollmentText = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EnrollmentText"));
            }
        }

        public string ResultText
        {
            get { return _resultText; }
            set
            {
                _resultText = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ResultText"));
            }
        }

        public bool IsEnrollmentEnabled
        {
            get { return _isEnrollmentEnabled; }
            set
            {
                _isEnrollmentEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsEnrollmentEnabled"));
            }
        }
        #endregion

        /// <summary>
        /// Stores the state and updates the button text; UnknownState keeps the old text and
        /// disables the button instead.
        /// </summary>
        private void SetPageState(PageState state)
        {
            PageState = state;

            switch (state)
            {
                case PageState.Enrollment:
                    EnrollmentText = Intel.Authenticate.Properties.Resources.FaceEnrollmentPage_UnEnroll_Button_Content_Enroll;
                    break;
                case PageState.UnEnrollment:
                    EnrollmentText = Intel.Authenticate.Properties.Resources.FaceEnrollmentPage_UnEnroll_Button_Content_Unenroll;
                    break;
                case PageState.UnknownState:
                    IsEnrollmentEnabled = false;
                    break;
            }
        }
        #region IResultPage Members
        /// <summary>
        /// Called by the page control after each action; the action that ran decides how the return
        /// code is read.
        /// </summary>
        public void UpdatePage(ControlResponse response)
        {
            switch (response.Action)
            {
                case IaAction.Check:
                    {
                        // 1) Face data hasn't been enrolled yet (IA_S_FALSE)
                        // 2) Face data exsits (IA_S_OK)
                        // 3) Some error
                        if (response.IaReturnCode != MfaReturnValue.SFalse && (uint)response.IaReturnCode != 0)
                        {
                            // Any code other than SFalse or 0 counts as an error: its message is
                            // shown in red and the page goes to UnknownState, and returning here
                            // skips the final re-enable, so the button stays disabled.
                            ResultText = response.Message;
                            ResultTextForeColor = Brushes.Red;
                            SetPageState(PageState.UnknownState);
                            return;
                        }
                        else if (response.IaReturnCode == MfaReturnValue.SFalse)
                        {
                            // SFalse means nothing is enrolled yet; the result text is left as it
                            // was.
                            SetPageState(PageState.Enrollment);
                        }
                        else
                        {
                            // Code 0 means face data already exists, so the page offers unenroll
                            // and shows the already-enrolled text in red.
                            ResultTextForeColor = Brushes.Red;
                            ResultText = Intel.Authenticate.Properties.Resources.FaceEnrollmentPage_Enrollment_AlreadyEnrolled;
                            SetPageState(PageState.UnEnrollment);
                        }

                        break;
                    }
                case IaAction.Enroll:
                    {
                        // Success switches the page to the opposite action; on failure the state,
                        // and so the button text, stays the same.
                        if ((uint)response.IaReturnCode == 0)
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
                    }
                case IaAction.UnEnroll:
                    {
                        if ((uint)response.IaReturnCode == 0)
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
            }

            // Re-enables the button for every Enroll and UnEnroll result and for a Check that
            // returned 0 or SFalse.
            IsEnrollmentEnabled = true;
        }
        #endregion

    }
}
