using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Face;
using NorteNor.OBVIZA.Face.Properties;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.Face
{
    /// <summary>
    /// 007: the face token provider and the face sign-in pane over the DPFPApi, RenvaRa and Winbio
    /// stand-ins, for a user of a fresh store, as the console's DPEnvironment holds the core.
    /// </summary>
    [Collection("Face")]
    public class FaceTests : IDisposable
    {
        private readonly DPApiCore core;
        private readonly IUserOperation operation;
        private readonly string sid;
        private readonly FaceTokenProvider provider = new FaceTokenProvider();

        public FaceTests()
        {
            Fresh();
            DPEnvironment.DPApiCore = core = new DPApiCore();
            operation = core.CreateUser(NewUserName(), Secure(Password));
            sid = core.TranslateName(operation.UserName.GetFullSamName(), UserNameType.NT4, UserNameType.Sid);
        }

        public void Dispose()
        {
            operation.Dispose();
            core.Dispose();
            DPEnvironment.DPApiCore = null;
        }

        [Fact]
        public void FaceIsFoundPreEnrolledEnrolledAndDeleted()
        {
            using (new FaceDevice(0))
            {
                Assert.True(FaceTokenProvider.IsSupported());
                Assert.False(provider.IsConnected());
                Assert.False(provider.IsPreEnrolled(operation));
            }
            using (new FaceDevice(1, "S-1-5-21-9-9-9-1000;" + sid))
            {
                Assert.True(provider.IsConnected());
                Assert.True(provider.IsPreEnrolled(operation));

                provider.Enroll(operation);
                Assert.True(operation.EnrolledCredentials.HasFlag(CredentialTypes.FaceToken));
                using (var again = new UserOperationFactory().Create(operation.UserName))
                    Assert.True(again.EnrolledCredentials.HasFlag(CredentialTypes.FaceToken));

                provider.Delete(operation);
                Assert.False(operation.EnrolledCredentials.HasFlag(CredentialTypes.FaceToken));
            }
        }

        [Fact]
        public void SignInPaneShowsEachRejectedCaptureThenAFailedMatch()
        {
            using (new FaceDevice(1, sid, "0x20000,0x3,S-1-5-21-9-9-9-1000"))
            {
                provider.Enroll(operation);
                var pane = SignIn(out var messages);
                Assert.Equal(AuthenticationViewModel.ErrorState, pane.State);
                Assert.Equal(new[] { Resources.Authentication_InProgress, Resources.Face_QualityFeedback_TooLow, Resources.Face_QualityFeedback_TooDark, Resources.Authentication_Failed }, messages);
                Assert.False(operation.VerifiedCredentials.HasFlag(CredentialTypes.FaceToken));
            }
        }

        [Fact]
        public void UsersOwnFaceVerifiesTheOperation()
        {
            using (new FaceDevice(1, sid, sid))
            {
                provider.Enroll(operation);
                var pane = SignIn(out var messages);
                Assert.Equal(AuthenticationViewModel.CompleteState, pane.State);
                Assert.Equal(Resources.Authentication_Success, pane.Message);
                Assert.True(operation.VerifiedCredentials.HasFlag(CredentialTypes.FaceToken));
            }
        }

        [Fact]
        public void WithoutCameraTheTileSaysSoAndNothingStarts()
        {
            using (new FaceDevice(0))
            {
                var pane = SignIn(out var messages);
                Assert.Equal(AuthenticationViewModel.CompleteState, pane.State);
                Assert.Equal(Resources.Authentication_NoCameras, pane.Message);
            }
        }

        [Fact]
        public void ScopeStartsOnceUntilStoppedAndNotOnceDisposed()
        {
            using (new FaceDevice(1, sid, ""))
            {
                SynchronizationContext.SetSynchronizationContext(new UiThread());
                var scope = provider.GetAuthenticationScope(operation);
                scope.Stop();
                scope.Start();
                Assert.Throws<InvalidOperationException>(() => scope.Start());
                scope.Stop();
                scope.Start();
                scope.Dispose();
                scope.Dispose();
                Assert.Throws<ObjectDisposedException>(() => scope.Start());
            }
        }

        [Fact]
        public void DeletingAFaceNotEnrolledFailsAndKeepsTheOtherCredentials()
        {
            using (new FaceDevice(1, sid))
            {
                var enrolled = operation.EnrolledCredentials;
                Assert.ThrowsAny<Exception>(() => provider.Delete(operation));
                Assert.Equal(enrolled, operation.EnrolledCredentials);
            }
        }

        /// <summary>
        /// Activates the face tile of the sign-in pane and runs what the match posts, as the UI
        /// thread would, until the match ends.
        /// </summary>
        private AuthenticationViewModel SignIn(out List<string> messages)
        {
            var seen = messages = new List<string>();
            var uiThread = new UiThread();
            SynchronizationContext.SetSynchronizationContext(uiThread);
            var tile = new AuthenticationTileViewModel(null);
            var pane = new AuthenticationViewModel(new ModuleContext { UserOperation = operation }, provider, tile, new DefaultPlatformProvider());
            pane.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(pane.Message)) seen.Add(pane.Message); };
            ((IActivate)tile).Activate();
            uiThread.RunUntil(() => pane.State != AuthenticationViewModel.AuthenticationState);
            return pane;
        }

        private sealed class UiThread : SynchronizationContext
        {
            private readonly BlockingCollection<System.Action> posted = new BlockingCollection<System.Action>();

            public override void Post(SendOrPostCallback d, object state) => posted.Add(() => d(state));

            public void RunUntil(Func<bool> done)
            {
                System.Action next;
                while (!done() && posted.TryTake(out next, 5000))
                    next();
            }
        }
    }
}
