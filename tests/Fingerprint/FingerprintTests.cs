using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LansaTo;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.Fingerprint;
using NorteNor.OBVIZA.Fingerprint;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.Fingerprint
{
    /// <summary>
    /// 009's token provider and 040's elevated settings over the engine stand-in: the reader is
    /// plugged in, and fingers touch it, through FingerprintReader.
    /// </summary>
    [Collection("DPApiCore")]
    public class FingerprintTests : IDisposable
    {
        private readonly string store;
        private readonly DPApiCore core;
        private readonly FingerprintTokenProvider provider = new FingerprintTokenProvider();

        public FingerprintTests()
        {
            store = Fresh();
            DPEnvironment.DPApiCore = core = new DPApiCore();
            DPEnvironment.UserOperationFactory = new UserOperationFactory();
            core.RegisterPolicyFingerprint();
            FingerprintReader.Connect();
        }

        public void Dispose()
        {
            FingerprintReader.IsMultifinger = false;
            while (FingerprintReader.IsConnected)
                FingerprintReader.Disconnect();
            core.Dispose();
            DPEnvironment.DPApiCore = null;
            DPEnvironment.UserOperationFactory = null;
        }

        /// <summary>
        /// Initializes the provider on a context that runs the posted work in order, as the
        /// console's UI thread does.
        /// </summary>
        private void InitializeProvider()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new OrderedContext());
            provider.Initialize();
            SynchronizationContext.SetSynchronizationContext(previous);
        }

        private sealed class OrderedContext : SynchronizationContext
        {
            private Task last = Task.FromResult(0);

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (this)
                    last = last.ContinueWith(_ => d(state));
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 20000)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        /// <summary>Enrolls the finger with this print through the enrollment scope, as the enrollment page does.</summary>
        private IEnrollmentScope Enroll(IUserOperation operation, FingerPositions finger, string print, Action<ISingleFingerEnrollmentScope> beforeScans = null)
        {
            var scope = provider.GetEnrollmentScope(operation);
            ISingleFingerEnrollmentScope fingerScope = null;
            var selecting = 0;
            var completed = false;
            scope.FingerSelecting += (s, e) => selecting++;
            scope.FingerEnrollmentStarted += (s, e) => fingerScope = (ISingleFingerEnrollmentScope)e.FingerEnrollmentScope;
            scope.Activate();
            WaitFor(() => selecting == 1);

            scope.SelectFinger(finger);
            WaitFor(() => fingerScope != null);
            fingerScope.Completed += (s, e) => completed = true;
            beforeScans?.Invoke(fingerScope);
            for (var i = 0; i < FingerprintReader.ScansPerFinger; i++)
                FingerprintReader.Touch(print, 90);
            WaitFor(() => completed && scope.CanSave);
            Assert.Equal(FingerprintReader.ScansPerFinger, fingerScope.ScanNumber);
            scope.Save();
            return scope;
        }

        [Fact]
        public void TokenProviderInitializesAndReportsTheReader()
        {
            Assert.Throws<InvalidOperationException>(() => provider.GetAuthenticationScope());
            provider.Initialize();
            Assert.Throws<InvalidOperationException>(() => provider.Initialize());

            Assert.True(provider.IsReaderConnected());
            Assert.True(provider.IsSupported(PolicyKeysFingerprint.PowerManagementLevel));
            FingerprintReader.Disconnect();
            Assert.False(provider.IsReaderConnected());
            Assert.False(provider.IsSupported("CleanupReader"));
            Assert.Throws<ArgumentException>(() => provider.IsSupported(" "));
        }

        [Fact]
        public void FingerIsEnrolledScanByScanAndAPoorScanIsRejected()
        {
            InitializeProvider();
            var operation = core.CreateUser(NewUserName(), Secure(Password));
            var print = Guid.NewGuid().ToString();

            var scope = Enroll(operation, FingerPositions.RightIndex, print, fingerScope =>
            {
                Assert.Equal(FingerPositions.RightIndex, fingerScope.CurrentFinger);
                Assert.Equal(4, fingerScope.ScanRange);
                FingerprintReader.Touch(print, 10);
                WaitFor(() => fingerScope.IsScanFailure);
                Assert.Contains("quality is too low", fingerScope.Message);
                Assert.Equal(0, fingerScope.ScanNumber);
            });

            Assert.Equal(FingerPositions.RightIndex, scope.EnrolledFingers);
            Assert.Equal(2, scope.RequiredFingersCount);
            Assert.Equal(ReaderType.Touch, scope.ReaderType);
            Assert.True(operation.EnrolledCredentials.HasFlag(CredentialTypes.Fingerprint));
            // One finger enrollment at a time, and only while the scope is active.
            scope.Deactivate();
            Assert.Throws<InvalidOperationException>(() => scope.SelectFinger(FingerPositions.LeftIndex));
            scope.Dispose();
            Assert.Throws<ObjectDisposedException>(() => scope.Activate());
        }

        [Fact]
        public void AuthenticationIdentifiesTheEnrolledFingerAndRefusesAnother()
        {
            InitializeProvider();
            var name = NewUserName();
            var print = Guid.NewGuid().ToString();
            Enroll(core.CreateUser(name, Secure(Password)), FingerPositions.LeftThumb, print).Dispose();

            using (var scope = provider.GetAuthenticationScope())
            {
                var failed = 0;
                var succeeded = 0;
                scope.AuthenticationFailed += (s, e) => failed++;
                scope.AuthenticationSucceeded += (s, e) => succeeded++;
                scope.Activate();
                Assert.True(scope.IsConnected);

                FingerprintReader.Touch(Guid.NewGuid().ToString(), 90);
                WaitFor(() => failed == 1);
                Assert.Null(scope.UserOperation);

                FingerprintReader.Touch(print, 90);
                WaitFor(() => succeeded == 1);
                Assert.Equal(name.GetFullSamName(), scope.UserOperation.UserName.GetFullSamName());
                Assert.Equal("Fingerprint recognized.", scope.Message);
                // The service verified the operation with the enrolled finger.
                Assert.Equal(CredentialTypes.Fingerprint, scope.UserOperation.VerifiedCredentials);
            }
        }

        [Fact]
        public void PoliciesAreReadAndWrittenWithinTheirLimits()
        {
            core.SetPolicyValue(PolicyKeysFingerprint.FalseAcceptRateLevel, FalseAcceptRateLevel.High);
            core.SetPolicyValue(PolicyKeysFingerprint.MinimumEnrolledFingers, 3);
            core.SetPolicyValue(PolicyKeysFingerprint.MaximumEnrolledFingers, 4);
            core.SetPolicyValue(PolicyKeysFingerprint.PowerManagementLevel, PowerManagementLevel.SelectiveSuspendOff);
            core.SetPolicyValue(PolicyKeysFingerprint.IsSoundFeedbackEnabled, false);

            Assert.Equal(FalseAcceptRateLevel.High, core.GetPolicyValue(PolicyKeysFingerprint.FalseAcceptRateLevel, FalseAcceptRateLevel.Low));
            Assert.Equal(3, core.GetPolicyValue(PolicyKeysFingerprint.MinimumEnrolledFingers, 0));
            Assert.Equal(4, core.GetPolicyValue(PolicyKeysFingerprint.MaximumEnrolledFingers, 0));
            Assert.Equal(PowerManagementLevel.SelectiveSuspendOff, core.GetPolicyValue(PolicyKeysFingerprint.PowerManagementLevel, PowerManagementLevel.SelectiveSuspendOn));
            Assert.False(core.GetPolicyValue(PolicyKeysFingerprint.IsSoundFeedbackEnabled, true));

            Assert.Throws<ArgumentOutOfRangeException>(() => core.SetPolicyValue(PolicyKeysFingerprint.MaximumEnrolledFingers, 11));
            Assert.Throws<ArgumentOutOfRangeException>(() => core.SetPolicyValue(PolicyKeysFingerprint.MinimumEnrolledFingers, 0));
            Assert.Throws<ArgumentException>(() => core.SetPolicyValue(PolicyKeysFingerprint.MinimumEnrolledFingers, "3"));
            Assert.Throws<InvalidEnumArgumentException>(() => core.SetPolicyValue(PolicyKeysFingerprint.FalseAcceptRateLevel, (FalseAcceptRateLevel)3));
            Assert.Equal(4, core.GetPolicyValue(PolicyKeysFingerprint.MaximumEnrolledFingers, 0));
        }

        [Fact]
        public void AdminSettingsAreSavedRestoredAndTheReaderIsCleanedUp()
        {
            InitializeProvider();
            var print = Guid.NewGuid().ToString();
            Enroll(core.CreateUser(NewUserName(), Secure(Password)), FingerPositions.RightThumb, print).Dispose();
            IFingerprintElevatedSettings settings = new FingerprintElevatedSettings();

            settings.Save(1, 6, (int)FalseAcceptRateLevel.Low);
            Assert.Equal(1, core.GetPolicyValue(PolicyKeysFingerprint.MinimumEnrolledFingers, 0));
            Assert.Equal(6, core.GetPolicyValue(PolicyKeysFingerprint.MaximumEnrolledFingers, 0));
            Assert.Equal(FalseAcceptRateLevel.Low, core.GetPolicyValue(PolicyKeysFingerprint.FalseAcceptRateLevel, FalseAcceptRateLevel.High));

            settings.RestoreDefaults();
            Assert.Equal(2, core.GetPolicyValue(PolicyKeysFingerprint.MinimumEnrolledFingers, 0));
            Assert.Equal(10, core.GetPolicyValue(PolicyKeysFingerprint.MaximumEnrolledFingers, 0));
            Assert.Equal(FalseAcceptRateLevel.Medium, core.GetPolicyValue(PolicyKeysFingerprint.FalseAcceptRateLevel, FalseAcceptRateLevel.High));

            settings.CleanupReader();
            using (var scope = provider.GetAuthenticationScope())
            {
                var failed = false;
                scope.AuthenticationFailed += (s, e) => failed = true;
                scope.Activate();
                FingerprintReader.Touch(print, 90);
                WaitFor(() => failed);
            }
            FingerprintReader.Disconnect();
            Assert.Throws<InvalidOperationException>(() => settings.CleanupReader());
        }

        [Fact]
        public void AdminSettingsAreEditableUnlessGroupPolicyOwnsThem()
        {
            core.Dispose();
            SetGroupPolicy(store, "MinNumberOfFingerprints", 4, "3");
            using (var seeded = new DPApiCore())
            {
                DPEnvironment.DPApiCore = seeded;
                seeded.RegisterPolicyFingerprint();
                var page = new AdminSettingsViewModel(ModuleContext.Moniker<IFingerprintElevatedSettings, FingerprintElevatedSettings>(), new RecordingWindowManager());

                ((Caliburn.Micro.IActivate)page).Activate();

                Assert.False(page.IsEditableMinimumFingers);
                Assert.True(page.IsEditableMaximumFingers && page.IsEditableFalseAcceptRateValue && page.CanSave);
            }
        }

        [Fact]
        public void StoredPolicyValuesOutsideTheLevelsAndLimitsAreReadAsTheNearest()
        {
            core.Dispose();
            SetGroupPolicy(store, "FalseAcceptRate", 4, "5000");
            SetGroupPolicy(store, "MinNumberOfFingerprints", 4, "0");
            SetGroupPolicy(store, "MaxNumberOfFingerprints", 4, "15");
            using (var seeded = new DPApiCore())
            {
                seeded.RegisterPolicyFingerprint();
                Assert.Equal(FalseAcceptRateLevel.Low, seeded.GetPolicyValue(PolicyKeysFingerprint.FalseAcceptRateLevel, FalseAcceptRateLevel.High));
                Assert.Equal(1, seeded.GetPolicyValue(PolicyKeysFingerprint.MinimumEnrolledFingers, 0));
                Assert.Equal(10, seeded.GetPolicyValue(PolicyKeysFingerprint.MaximumEnrolledFingers, 0));
            }
            SetGroupPolicy(store, "FalseAcceptRate", 4, "2000000");
            using (var seeded = new DPApiCore())
            {
                seeded.RegisterPolicyFingerprint();
                Assert.Equal(FalseAcceptRateLevel.High, seeded.GetPolicyValue(PolicyKeysFingerprint.FalseAcceptRateLevel, FalseAcceptRateLevel.Low));
            }
        }

        [Fact]
        public void AnEnrolledFingerIsDeletedOnlyWhenTheUserAnswersYes()
        {
            InitializeProvider();
            var operation = core.CreateUser(NewUserName(), Secure(Password));
            Enroll(operation, FingerPositions.LeftIndex, Guid.NewGuid().ToString()).Dispose();

            using (var scope = provider.GetEnrollmentScope(operation))
            {
                var messages = new List<IMessageScope>();
                scope.MessageReceived += (s, e) => messages.Add(e.MessageScope);
                scope.Activate();
                WaitFor(() => scope.EnrolledFingers == FingerPositions.LeftIndex);

                scope.SelectFinger(FingerPositions.LeftIndex);
                WaitFor(() => messages.Count == 1);
                Assert.Equal(MessageType.Question, messages[0].MessageType);
                Assert.Equal(MessageButtons.Yes | MessageButtons.No, messages[0].MessageButtons);
                Assert.Throws<ArgumentOutOfRangeException>(() => messages[0].Select(MessageButtons.Yes | MessageButtons.No));
                messages[0].Select(MessageButtons.No);
                scope.SelectFinger(FingerPositions.LeftIndex);
                WaitFor(() => messages.Count == 2);
                Assert.Equal(FingerPositions.LeftIndex, scope.EnrolledFingers);

                messages[1].Select(MessageButtons.Yes);
                WaitFor(() => scope.EnrolledFingers == FingerPositions.Unknown && scope.CanSave);
                scope.Save();
                Assert.False(operation.EnrolledCredentials.HasFlag(CredentialTypes.Fingerprint));

                FingerprintReader.Disconnect();
                Assert.Throws<InvalidOperationException>(() => scope.SelectFinger(FingerPositions.LeftIndex));
            }
        }

        [Fact]
        public void WithSeveralReadersTheTouchedOneIsSelectedFirst()
        {
            InitializeProvider();
            FingerprintReader.Connect();
            using (var scope = provider.GetEnrollmentScope(core.CreateUser(NewUserName(), Secure(Password))))
            {
                IReaderSelectionScope readerScope = null;
                var selected = false;
                var selecting = false;
                scope.ReaderSelecting += (s, e) => readerScope = e.ReaderSelectionScope;
                scope.FingerSelecting += (s, e) => selecting = true;
                scope.Activate();
                WaitFor(() => readerScope != null);
                Assert.Equal(FeedbackStatus.Ready, readerScope.Status);
                readerScope.ReaderSelected += (s, e) => selected = true;
                Assert.False(selecting);

                FingerprintReader.Touch("any", 90);
                WaitFor(() => selected && selecting);
            }
        }

        [Fact]
        public void AuthenticationForAGivenUserRefusesTheFingerOfAnother()
        {
            InitializeProvider();
            var owner = core.CreateUser(NewUserName(), Secure(Password));
            var ownerPrint = Guid.NewGuid().ToString();
            var otherPrint = Guid.NewGuid().ToString();
            Enroll(owner, FingerPositions.RightRing, ownerPrint).Dispose();
            Enroll(core.CreateUser(NewUserName(), Secure(Password)), FingerPositions.RightRing, otherPrint).Dispose();

            using (var scope = provider.GetAuthenticationScope())
            {
                var failed = false;
                var verified = CredentialTypes.None;
                owner.VerifiedCredentialsChanged += (s, e) => verified = e.CredentialType;
                scope.AuthenticationFailed += (s, e) => failed = true;
                scope.SetUserOperation(owner);
                scope.Activate();
                Assert.Throws<InvalidOperationException>(() => scope.Activate());

                FingerprintReader.Touch(otherPrint, 90);
                WaitFor(() => failed);
                FingerprintReader.Touch(ownerPrint, 90);
                WaitFor(() => verified == CredentialTypes.Fingerprint);
                Assert.Same(owner, scope.UserOperation);
                scope.Deactivate();
            }
        }

        [Fact]
        public void AuthenticationWithTheUserOperationClearedIdentifiesTheTouchedUser()
        {
            InitializeProvider();
            var owner = core.CreateUser(NewUserName(), Secure(Password));
            var name = NewUserName();
            var print = Guid.NewGuid().ToString();
            Enroll(core.CreateUser(name, Secure(Password)), FingerPositions.LeftThumb, print).Dispose();

            using (var scope = provider.GetAuthenticationScope())
            {
                var succeeded = false;
                scope.AuthenticationSucceeded += (s, e) => succeeded = true;
                scope.SetUserOperation(owner);
                scope.SetUserOperation(null);
                scope.Activate();

                FingerprintReader.Touch(print, 90);
                WaitFor(() => succeeded);
                Assert.Equal(name.GetFullSamName(), scope.UserOperation.UserName.GetFullSamName());
                scope.Deactivate();
            }
        }

        [Fact]
        public void AMultiFingerReaderEnrollsTheToggledFingersTogether()
        {
            InitializeProvider();
            FingerprintReader.IsMultifinger = true;
            using (var scope = provider.GetEnrollmentScope(core.CreateUser(NewUserName(), Secure(Password))))
            {
                IMultiFingerEnrollmentScope fingerScope = null;
                var completed = false;
                var selecting = false;
                scope.FingerEnrollmentStarted += (s, e) => fingerScope = (IMultiFingerEnrollmentScope)e.FingerEnrollmentScope;
                scope.FingerSelecting += (s, e) => selecting = true;
                scope.Activate();
                WaitFor(() => selecting);
                scope.SelectFinger(FingerPositions.RightIndex);
                WaitFor(() => fingerScope != null);
                fingerScope.Completed += (s, e) => completed = true;
                fingerScope.ToogleFinger(FingerPositions.RightMiddle);
                WaitFor(() => fingerScope.CurrentFingers == (FingerPositions.RightIndex | FingerPositions.RightMiddle));

                FingerprintReader.Touch("two fingers", 10);
                WaitFor(() => fingerScope.ScanQuality != null && fingerScope.ScanQuality.All(p => p == ScanQuality.Insufficient));
                for (var i = 0; i < FingerprintReader.ScansPerFinger; i++)
                    FingerprintReader.Touch("two fingers", 90);
                WaitFor(() => completed && scope.EnrolledFingers == (FingerPositions.RightIndex | FingerPositions.RightMiddle));
                Assert.Equal(ReaderType.TouchMultifinger, scope.ReaderType);
            }
        }
    }
}
