/*
 * Drives the Pin enrollment screen through three states: Load while enrollment is being checked,
 * then Enrolled or Default. OnActivate, Enroll and Delete each run a blocking provider call for
 * the context's UserOperation on a thread-pool task while a busy scope is held, then set State
 * when it returns. Enroll and Delete confirm success with a popup conducted by this screen.
 * Failures with selected HResult codes get their own handling, and any other exception goes to
 * HandleException.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop;


namespace NorteNor.OBVIZA.Pin.IA
{
    [Extension("80D9D31D-8AA7-4D15-950B-102F4C5863A1", "F06BF41A-882D-42B5-9C30-8948F62555F3")]
    public class EnrollmentViewModel : Screen, IExtension
    {
        private readonly IntelPinTokenProvider intelPinTokenProvider;
        private readonly IWindowManager windowManager;
        private readonly IApplicationContext applicationContext;
        private readonly IBusyManager busyManager;
        private string _state;

        public EnrollmentViewModel(IntelPinTokenProvider intelPinTokenProvider, IWindowManager windowManager, IApplicationContext applicationContext, IBusyManager busyManager)
        {
            this.intelPinTokenProvider = intelPinTokenProvider;
            this.windowManager = windowManager;
            this.applicationContext = applicationContext;
            this.busyManager = busyManager;
        }

        public string State
        {
            get { return _state; }
            private set
            {
                if (_state == value)
                {
                    return;
                }
                _state = value;
                NotifyOfPropertyChange(nameof(State));
            }
        }

        public const string LoadState = "Load";
        public const string DefaultState = "Default";
        public const string EnrolledState = "Enrolled";

        protected override async void OnActivate()
        {
            base.OnActivate();

            // Load is set before any await, so the screen is already in the loading state when the
            // check starts.
            State = LoadState;

            // The busy scope spans both awaits and is disposed only when the check finishes or
            // fails.
            using (busyManager.GetBusyScope())
            {
                try
                {
                    // Task.Yield lets OnActivate return to its caller before the enrollment check
                    // begins; the rest resumes later on the captured context.
                    await Task.Yield();
                    // IsEnrolled runs on a pool thread via Task.Run; true maps to EnrolledState
                    // and false to DefaultState.
                    State = (await Task.Run(() => intelPinTokenProvider.IsEnrolled(applicationContext.UserOperation)))
                        ? EnrolledState
                        : DefaultState;
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                    // After the error is reported, the screen asks to close, because State is
                    // still Load and no result is available.
                    TryClose();
                }
            }
        }

        public async Task Enroll()
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    // The busy scope covers only the provider call, so it has ended before the
                    // success popup appears.
                    using (busyManager.GetBusyScope())
                    {
                        await Task.Run(() => intelPinTokenProvider.Enroll(applicationContext.UserOperation));
                    }

                    var popup = new PopupMessageViewModel(windowManager);
                    popup.ConductWith(this);
                    popup.Content = Properties.Resources.PtdPinEnrollmentPage_Enrollment_SuccesfullyEnrolled;
                    popup.Show();
                    // State changes only after the popup is shown; an exception anywhere earlier
                    // skips this and leaves State unchanged.
                    State = EnrolledState;
                }
                catch (Exception ex) when (ex.HResult == unchecked((int)0xA0000038))
                {
                    // The unchecked cast turns the hex code, which exceeds int.MaxValue, into the
                    // negative Int32 that HResult holds. A failure matching it is only traced and
                    // shows nothing to the user. The filtered catches must stay before the general
                    // one.
                    DP.Trace.Error(ex);
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    ex.HandleException();
                }
            }

        }

        public async Task Delete()
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    using (busyManager.GetBusyScope())
                    {
                        await Task.Run(() => intelPinTokenProvider.Delete(applicationContext.UserOperation));
                    }

                    var popup = new PopupMessageViewModel(windowManager);
                    popup.ConductWith(this);
                    popup.Content = Properties.Resources.PtdPinEnrollmentPage_Enrollment_SuccesfullyUnenrolled;
                    popup.Show();

                    // DefaultState is set only after the provider call succeeded and the popup was
                    // shown.
                    State = DefaultState;
                }
                catch (Exception ex) when (ex.HResult == unchecked((int)0xA0000051))
                {
                    // A failure with this code is only traced, so the screen silently keeps its
                    // current state.
                    DP.Trace.Error(ex);
                }
                catch (Exception ex) when (ex.HResult == unchecked((int)0xA0000031))
                {
                    DP.Trace.Error(ex);

                    // For this code the user gets a modal dialog with the Unenrollment_LockedOut
                    // resource text and a single OK command, and State is left unchanged.
                    new MessageBoxViewModel(windowManager)
                    {
                        Content = Properties.Resources.PtdPinEnrollmentPage_Unenrollment_LockedOut,
                        Commands =
                        {
                            Properties.Resources.Button_OK
                        }
                    }.ShowDialog();
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    ex.HandleException();
                }
            }
        }
    }
}
