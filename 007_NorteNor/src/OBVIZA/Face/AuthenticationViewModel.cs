/*
 * Drives the face sign-in tile. When the tile activates and a face camera is present, it gets an
 * authentication scope from the token provider, subscribes to its events and starts it on the UI
 * thread. When the tile deactivates, it stops the scope, unsubscribes and disposes it. Scope
 * events set Message and State, which holds one of four string constants the view binds to.
 * Success and failure also clear the tile's notification. With no camera, it shows a warning
 * notification and goes straight to CompleteState.
 */
using System;
using System.IO;
using Caliburn.Micro;
using NorteNor.OBVIZA.Face.Properties;
using static NorteNor.PInvoke.WinBio;

namespace NorteNor.OBVIZA.Face
{
    [Extension("5EBB2728-3455-4843-B52E-E14FEF819280", "31183B31-37D0-4AFA-B581-FDAC3E3A239D")]
    public class AuthenticationViewModel : Screen, IExtension
    {
        private readonly IAuthenticationState authenticationState;

        private readonly IFaceTokenProvider tokenProvider;

        private readonly AuthenticationTileViewModel tile;

        private readonly IPlatformProvider platformProvider;

        /// <summary>
        /// The view compares State against these four strings, and State starts at DefaultState.
        /// </summary>
        public const string DefaultState = "DefaultState";
        public const string AuthenticationState = "AuthenticationState";
        public const string ErrorState = "ErrorState";
        public const string CompleteState = "CompleteState";

        private string _state = DefaultState;
        private string _message;
        /// <summary>
        /// Non-null only from a tile activation with a camera present until the next deactivation.
        /// </summary>
        private IAuthenticationScope authenticationScope;

        public string State
        {
            get => _state;

            private set => Set(ref _state, value);
        }

        public string Message
        {
            get => _message;

            private set => Set(ref _message, value);
        }

        public AuthenticationViewModel(IAuthenticationState authenticationState,
            IFaceTokenProvider tokenProvider,
            AuthenticationTileViewModel tile,
            IPlatformProvider platformProvider)
        {
            this.authenticationState = authenticationState;
            this.tokenProvider = tokenProvider;
            this.tile = tile;
            this.platformProvider = platformProvider;

            Ctor();
        }

        private void Ctor()
        {
            // The scope's whole lifecycle follows the tile's activation, not this screen's.
            tile.Activated += Tile_Activated;
            tile.Deactivated += Tile_Deactivated;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // A leftover error is cleared when the screen is shown again, while CompleteState and
            // AuthenticationState are kept.
            if (State == ErrorState)
            {
                State = DefaultState;
            }
        }

        private void Tile_Activated(object sender, ActivationEventArgs e)
        {
            if (tokenProvider.IsConnected())
            {
                // A fresh scope is built for each activation from the shared authentication
                // state's user operation.
                authenticationScope = tokenProvider.GetAuthenticationScope(authenticationState.UserOperation);

                authenticationScope.Completed += AuthenticationScope_Completed;
                authenticationScope.Progress += AuthenticationScope_Progress;
                authenticationScope.Error += AuthenticationScope_Error;

                // Start is deferred to the UI thread. By the time it runs, the tile may already be
                // inactive, and Start checks for that.
                platformProvider.BeginOnUIThread(Start);

                return;
            }

            // With no camera, the message is shown both on the screen and as the tile's warning
            // notification. No scope is created, so deactivation has nothing to tear down.
            Message = Face.Properties.Resources.Authentication_NoCameras;
            tile.Notification = new TriangleNotificationViewModel(Message);
            State = CompleteState;
        }

        private void Tile_Deactivated(object sender, DeactivationEventArgs e)
        {
            if (authenticationScope != null)
            {
                // Stop runs before unsubscribing and disposing, and it also resets State to
                // DefaultState.
                Stop();

                authenticationScope.Completed -= AuthenticationScope_Completed;
                authenticationScope.Progress -= AuthenticationScope_Progress;
                authenticationScope.Error -= AuthenticationScope_Error;

                // Dispose leaves this scope unusable, so the field is cleared and the next
                // activation builds a new one.
                authenticationScope.Dispose();
                authenticationScope = null;
            }
        }

        private void AuthenticationScope_Completed(object sender, EventArgs e)
        {
            using (DP.Trace.Hdr(this))
            {
                Message = Resources.Authentication_Success;

                tile.Notification = null;

                State = CompleteState;
            }
        }

        private void AuthenticationScope_Progress(object sender, AcquisitionEventArgs e)
        {
            using (DP.Trace.Hdr(this))
            {
                DP.Trace.Message($"e.Status: {e.Status}; {(int) e.Status}");

                // Each listed reject detail maps to one resource string. Every progress event
                // replaces the message, so only the latest feedback shows.
                switch (e.Status)
                {
                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_POOR_QUALITY:
                        Message = Resources.Face_QualityFeedback_PoorQuality;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_TOO_BRIGHT:
                        Message = Resources.Face_QualityFeedback_TooBright;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_TOO_DARK:
                        Message = Resources.Face_QualityFeedback_TooDark;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_SPOOF_DETECTED:
                        Message = Resources.Face_QualityFeedback_SpoofDetected;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_AMBIGUOUS_TARGET:
                        Message = Resources.Face_QualityFeedback_AmbiguousTarget;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_EYES_OCCLUDED:
                        Message = Resources.Face_QualityFeedback_EyesOccluded;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_WRONG_ORIENTATION:
                        Message = Resources.Face_QualityFeedback_WrongOrentation;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_TOO_HIGH:
                        Message = Resources.Face_QualityFeedback_TooHigh;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_TOO_LOW:
                        Message = Resources.Face_QualityFeedback_TooLow;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_TOO_LEFT:
                        Message = Resources.Face_QualityFeedback_TooLeft;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_TOO_RIGHT:
                        Message = Resources.Face_QualityFeedback_TooRight;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_TOO_NEAR:
                        Message = Resources.Face_QualityFeedback_ToNear;
                        break;

                    case WINBIO_REJECT_DETAIL.WINBIO_FACE_TOO_FAR:
                        Message = Resources.Face_QualityFeedback_TooFar;
                        break;

                    // Any unlisted detail falls back to the generic in-progress text.
                    default:
                        Message = Resources.Authentication_InProgress;
                        break;
                }
            }
        }

        private void AuthenticationScope_Error(object sender, ErrorEventArgs e)
        {
            using (DP.Trace.Hdr(this))
            {
                var error = e.GetException();

                DP.Trace.Error(error);

                // A non-matching face gets a fixed failure text, and any other error shows the
                // exception's formatted display message.
                if (error is AuthenticationFailedException)
                {
                    Message = Face.Properties.Resources.Authentication_Failed;
                }
                else
                {
                    Message = ExceptionFormatter.GetDisplayMessage(error);
                }

                // The notification is cleared on both failure and success; in this class, only the
                // no-camera path sets one.
                tile.Notification = null;

                State = ErrorState;
            }
        }

        public void Start()
        {
            // Guards the deferred call from Tile_Activated. If the tile was deactivated first, the
            // scope has already been disposed and cleared, so nothing is started.
            if (!tile.IsActive)
            {
                return;
            }

            authenticationScope.Start();

            Message = Face.Properties.Resources.Authentication_InProgress;

            State = AuthenticationState;
        }

        public void Stop()
        {
            // Needs a live scope; Tile_Deactivated checks for one before calling.
            authenticationScope.Stop();

            State = DefaultState;
        }
    }
}
