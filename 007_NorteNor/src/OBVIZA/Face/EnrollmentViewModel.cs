/*
 * Manages face enrollment for one user operation. Navigation first checks platform support and,
 * when no operation is held yet, authenticates the user to get one. Otherwise, activation falls
 * back to the application context's operation. Enroll and Delete run the blocking provider calls
 * on a worker thread inside a busy scope, then set State and show a popup. UpdateState derives
 * State from the operation's enrolled credentials, camera presence and pre-enrollment, in that
 * order.
 */
using System;
using Caliburn.Micro;
using System.Diagnostics;
using System.Threading.Tasks;
using NorteNor.OBVIZA.Face.Properties;
using NorteNor.Interop;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Face
{
    [Extension("80633E9F-FAF3-4CA4-96DE-07558B582F65", "F06BF41A-882D-42B5-9C30-8948F62555F3")]
    public class EnrollmentViewModel : ScreenWithValidation, IExtension, INavigationExtension
    {
        private readonly IApplicationContext applicationContext;

        private readonly IUserOperationFactory userOperationFactory;

        private readonly IAuthenticationManager authenticationManager;

        private readonly IFaceTokenProvider tokenProvider;

        private readonly IWindowManager windowManager;

        private readonly IBusyManager busyManager;

        public const string DefaultState = "DefaultState";
        public const string PreEnrolledState = "PreEnrolledState";
        public const string EnrolledState = "EnrolledState";
        public const string NoCompatibleCameraState = "NoCompatibleCameraState";

        private string _state;

        private IUserOperation userOperation;

        public string State
        {
            get => _state;

            private set => Set(ref _state, value);
        }

        public EnrollmentViewModel(
            IApplicationContext applicationContext,
            IUserOperationFactory userOperationFactory,
            IAuthenticationManager authenticationManager,
            IFaceTokenProvider tokenProvider,
            IWindowManager windowManager,
            IBusyManager busyManager)
        {
            this.applicationContext = applicationContext;
            this.userOperationFactory = userOperationFactory;
            this.authenticationManager = authenticationManager;
            this.tokenProvider = tokenProvider;
            this.windowManager = windowManager;
            this.busyManager = busyManager;
        }

        protected override void OnActivate()
        {
            using (DP.Trace.Hdr(this))
            {
                base.OnActivate();

                // An operation already set by NavigateToAsync is kept; the application context's
                // operation is used only when none exists.
                if (userOperation == null)
                {
                    userOperation = applicationContext.UserOperation;
                    DP.Trace.Message(
                        $"Using app context OperationHandle: {userOperation.ValidateUserOperationCore().OperationHandle}");
                }

                UpdateState();
            }
        }

        public async Task<bool> NavigateToAsync(NavigationArgs navigationArgs)
        {
            using (DP.Trace.Hdr(this))
            {
                // On an unsupported platform, a blocking dialog is shown and navigation is
                // refused.
                if (!tokenProvider.IsSupported())
                {
                    var viewModel = new MessageBoxViewModel(windowManager)
                    {
                        Content = Resources.Enrollment_Message_NotSupported,
                        Commands = { { Resources.Button_OK } }
                    };

                    viewModel.ShowDialog();

                    return false;
                }

                // An operation already held, for example from an earlier navigation, skips
                // authentication.
                if (userOperation != null)
                {
                    return true;
                }

                // A null result refuses navigation and leaves userOperation null, so the next
                // navigation tries again.
                userOperation = await new AuthenticationGuard(
                    userOperationFactory, applicationContext, authenticationManager)
                    .Authenticate(CredentialTypes.FaceToken);

                return userOperation != null;
            }
        }

        public async Task Enroll()
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    using (busyManager.GetBusyScope())
                    {
                        // The native enroll call blocks, so it runs on the thread pool while the
                        // busy scope is held. The scope is released before State changes.
                        await Task.Run(() => { tokenProvider.Enroll(userOperation); });
                    }

                    // State is set directly here rather than recomputed through UpdateState.
                    State = EnrolledState;

                    var viewModel = new PopupMessageViewModel(windowManager);

                    viewModel.ConductWith(this);

                    viewModel.Content = Resources.Enrollment_Message_EnrollSuccess;

                    viewModel.Show();
                }
                catch (Exception e) when (e.HResult == -1610612680)
                {
                    // An exception with exactly this HResult is only traced: no popup, no
                    // HandleException, and State stays unchanged.
                    DP.Trace.Error(e);
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);

                    e.HandleException();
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
                        await Task.Run(() => { tokenProvider.Delete(userOperation); });
                    }

                    State = PreEnrolledState;

                    var viewModel = new PopupMessageViewModel(windowManager);

                    viewModel.ConductWith(this);

                    viewModel.Content = Resources.Enrollment_Message_DeleteSuccess;

                    viewModel.Show();
                }
                catch (Exception e) when (e.HResult == -1610612655)
                {
                    // Same treatment as in Enroll, for a different HResult value.
                    DP.Trace.Error(e);
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);

                    e.HandleException();
                }
            }
        }

        public void OpenSignInOptions()
        {
            // Opens the system sign-in options page through the shell's URI handler. The view
            // re-checks state when its window is activated again.
            Process.Start("ms-settings:signinoptions");
        }

        public void UpdateState()
        {
            using (DP.Trace.Hdr(this))
            {
                // Order matters: an enrolled face credential wins even with no camera attached.
                // For example, enrolled plus an unplugged camera gives EnrolledState, not
                // NoCompatibleCameraState.
                if (userOperation.EnrolledCredentials.HasFlag(CredentialTypes.FaceToken))
                {
                    State = EnrolledState;
                    return;
                }

                // Camera presence is checked before pre-enrollment, so without a camera the
                // pre-enrollment query is never made.
                if (!tokenProvider.IsConnected())
                {
                    State = NoCompatibleCameraState;
                    return;
                }

                if (tokenProvider.IsPreEnrolled(userOperation))
                {
                    State = PreEnrolledState;
                    return;
                }

                // Reached when the face credential is not enrolled, a camera is present and the
                // user is not pre-enrolled.
                State = DefaultState;
            }
        }
    }
}
