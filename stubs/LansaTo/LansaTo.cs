// Stand-in for the fingerprint engine's COM type library LansaTo (called DPFPTokenIALib by 040 and
// 037): authentication, enrollment with its views, settings and preferences. There is no COM
// here, so they are .NET classes over the reader stand-in (FingerprintReader.cs); an identified
// user gets an authentication operation of the DPFPApi stand-in through RenvaRa, and enrolled
// fingers are the credential data of its fingerprint token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace LansaTo
{
    /// <summary>
    /// Shadows the embedded-type marker on 009's declarations compiled here, so they are plain
    /// interop types that other assemblies can name (Mono has no type equivalence).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }

    internal static class Operations
    {
        private const ulong Fingerprint = 0x2;
        private static readonly Guid fingerprintToken = new Guid("13646B11-6C11-42AD-990F-5737E38F41D8");

        public static string GetUser(uint operation) => Attach(operation).UserName.UserName;

        /// <summary>Enrolls the fingers for the operation's user in the service; with none, its fingerprint is deleted.</summary>
        public static void Enroll(uint operation, Dictionary<uint, string> fingers)
        {
            var userOperation = Attach(operation);
            if (fingers.Count > 0)
            {
                RenvaRa.TokenCall.Enroll(fingerprintToken, operation, Data(fingers));
                return;
            }
            userOperation.LoadEnrolledCredentials();
            if ((userOperation.EnrolledCredentials & Fingerprint) != 0)
                RenvaRa.TokenDeletion.Delete(userOperation, Fingerprint);
        }

        /// <summary>Verifies the operation with the enrolled fingers that a print matched; false when the service refuses.</summary>
        public static bool Authenticate(uint operation, Dictionary<uint, string> fingers)
        {
            return RenvaRa.TokenCall.Authenticate(fingerprintToken, operation, Data(fingers), false) >= 0;
        }

        private static RenvaRa.DPUserOperation Attach(uint operation)
        {
            var userOperation = new RenvaRa.DPUserOperation();
            userOperation.Attach(operation, false);
            return userOperation;
        }

        /// <summary>The token's data: each finger and its template, one a line (UTF-8).</summary>
        private static byte[] Data(Dictionary<uint, string> fingers)
        {
            return System.Text.Encoding.UTF8.GetBytes(string.Join("\n", fingers.OrderBy(p => p.Key).Select(p => p.Key + "\t" + p.Value)));
        }
    }

    /// <summary>Fingerprint authentication (CLSID of the library's FingerprintAuth class).</summary>
    public class FingerprintAuth
    {
        public FingerprintAuth()
        {
            CurrentView = new FingerprintAuthenticationView { FingerprintAuth = this };
        }

        public FingerprintAuthenticationView CurrentView { get; }

        /// <summary>0: identify any enrolled user; else verify the user of this operation.</summary>
        public uint OperationHandle { get; set; }

        public bool IsReaderConnected => FingerprintReader.IsConnected;

        public event _IFingerprintAuthEvents_AuthenticationSucceededEventHandler AuthenticationSucceeded = delegate { };
        public event _IFingerprintAuthEvents_AuthenticationFailedEventHandler AuthenticationFailed = delegate { };
        public event _IFingerprintAuthEvents_IsReaderConnectedChangedEventHandler IsReaderConnectedChanged = delegate { };

        internal void OnConnectionChanged() => IsReaderConnectedChanged();

        internal void OnTouched(FingerprintAuthenticationView view, string print, int quality)
        {
            if (quality < FingerprintReader.MinimumQuality)
            {
                view.SetFeedback("The scan quality is too low. Touch the reader again.");
                return;
            }
            var user = FingerprintReader.Identify(print);
            var recognized = user != null && (OperationHandle == 0 || string.Equals(user, Operations.GetUser(OperationHandle), StringComparison.OrdinalIgnoreCase));
            if (recognized && OperationHandle == 0)
            {
                var userOperation = new RenvaRa.DPUserOperation();
                userOperation.Create(user, 3);
                recognized = Operations.Authenticate(userOperation.Operation, FingerprintReader.GetTemplates(user));
                if (recognized)
                    OperationHandle = userOperation.Operation;
                else
                    userOperation.Destroy();
            }
            else if (recognized)
            {
                recognized = Operations.Authenticate(OperationHandle, FingerprintReader.GetTemplates(user));
            }
            view.SetFeedback(recognized ? "Fingerprint recognized." : "Fingerprint not recognized. Touch the reader again.");
            if (recognized)
                AuthenticationSucceeded();
            else
                AuthenticationFailed();
        }
    }

    public class FingerprintAuthenticationView : IViewInformation
    {
        private bool isListening;

        public FingerprintAuth FingerprintAuth { get; set; }

        public string ViewName => "FingerprintAuthentication";

        public string FeedbackText { get; private set; }

        public event _IFingerprintAuthenticationViewEvents_FeedbackTextChangedEventHandler FeedbackTextChanged = delegate { };

        /// <summary>Opens the reader for this view.</summary>
        public Task OpenAsync()
        {
            SetFeedback(FingerprintReader.IsConnected ? "Touch the fingerprint reader." : "The fingerprint reader is not connected.");
            return Task.FromResult(0);
        }

        public void StartListening()
        {
            if (isListening)
                return;
            isListening = true;
            FingerprintReader.Touched += OnTouched;
            FingerprintReader.ConnectionChanged += FingerprintAuth.OnConnectionChanged;
        }

        public void StopListening()
        {
            isListening = false;
            FingerprintReader.Touched -= OnTouched;
            FingerprintReader.ConnectionChanged -= FingerprintAuth.OnConnectionChanged;
        }

        private void OnTouched(string print, int quality) => FingerprintAuth.OnTouched(this, print, quality);

        internal void SetFeedback(string text)
        {
            FeedbackText = text;
            FeedbackTextChanged();
        }
    }

    /// <summary>Enrollment of the fingers of an operation's user, one view at a time.</summary>
    public class FingerprintEnrollment
    {
        public uint OperationHandle { get; set; }

        public bool IsReaderConnected => FingerprintReader.IsConnected;

        /// <summary>The current view (each implements IViewInformation), null while inactive.</summary>
        public object CurrentView { get; private set; }

        public event _IFingerprintEnrollmentEvents_CurrentViewChangedEventHandler CurrentViewChanged = delegate { };
        public event _IFingerprintEnrollmentEvents_IsReaderConnectedChangedEventHandler IsReaderConnectedChanged = delegate { };

        /// <summary>Opens the user's fingers for editing; with several readers the user first picks one.</summary>
        public void Activate()
        {
            var selection = new FingerSelectionView(this, Operations.GetUser(OperationHandle));
            FingerprintReader.Touched += OnTouched;
            FingerprintReader.ConnectionChanged += OnConnectionChanged;
            Show(FingerprintReader.ReaderCount > 1 ? (object)new ReaderSelectionView(() => Show(selection)) : selection);
        }

        public void Deactivate()
        {
            FingerprintReader.Touched -= OnTouched;
            FingerprintReader.ConnectionChanged -= OnConnectionChanged;
            Show(null);
        }

        internal void Show(object view)
        {
            CurrentView = view;
            CurrentViewChanged();
        }

        private void OnConnectionChanged() => IsReaderConnectedChanged();

        private void OnTouched(string print, int quality) => (CurrentView as IScanTarget)?.Scan(print, quality);
    }

    internal interface IScanTarget
    {
        void Scan(string print, int quality);
    }

    /// <summary>The user's enrolled fingers; a click enrolls a finger, or offers to delete an enrolled one.</summary>
    public class FingerSelectionView : IViewInformation
    {
        private readonly FingerprintEnrollment enrollment;
        private readonly string user;
        private readonly Dictionary<uint, string> fingers;

        internal FingerSelectionView(FingerprintEnrollment enrollment, string user)
        {
            this.enrollment = enrollment;
            this.user = user;
            fingers = FingerprintReader.GetTemplates(user);
        }

        public string ViewName => "FingerSelection";

        public uint EnrolledFingers => fingers.Keys.Aggregate(0u, (mask, finger) => mask | finger);

        /// <summary>True while there are changes to commit.</summary>
        public bool IsCommitEnabled { get; private set; }

        public event _IFingerSelectionViewEvents_EnrolledFingersChangedEventHandler EnrolledFingersChanged = delegate { };
        public event _IFingerSelectionViewEvents_IsCommitEnabledChangedEventHandler IsCommitEnabledChanged = delegate { };

        public void FingerClicked(uint finger)
        {
            if (fingers.ContainsKey(finger))
                enrollment.Show(new MessageView("Do you want to delete this fingerprint?", 3, true, () => { Change(finger, null); enrollment.Show(this); }, () => enrollment.Show(this)));
            else if (FingerprintReader.IsMultifinger)
                enrollment.Show(new MultiFingerEnrollmentView(this, finger));
            else
                enrollment.Show(new FingerEnrollmentView(this, finger));
        }

        /// <summary>The fingers go to the service first, then to the reader.</summary>
        public void CommitChanges()
        {
            Operations.Enroll(enrollment.OperationHandle, fingers);
            FingerprintReader.SetTemplates(user, fingers);
            SetCommitEnabled(false);
        }

        internal void Back() => enrollment.Show(this);

        /// <summary>Stores (or with null removes) the finger's template, to be committed.</summary>
        internal void Change(uint finger, string print)
        {
            if (print == null)
                fingers.Remove(finger);
            else
                fingers[finger] = print;
            EnrolledFingersChanged();
            SetCommitEnabled(true);
        }

        private void SetCommitEnabled(bool value)
        {
            IsCommitEnabled = value;
            IsCommitEnabledChanged();
        }
    }

    /// <summary>Scans one finger ScansPerFinger times; a poor scan or another finger is rejected.</summary>
    public class FingerEnrollmentView : IViewInformation, IScanTarget
    {
        private readonly FingerSelectionView selection;
        private readonly uint finger;
        private string print;

        internal FingerEnrollmentView(FingerSelectionView selection, uint finger)
        {
            this.selection = selection;
            this.finger = finger;
            FeedbackText = "Touch the fingerprint reader with the selected finger.";
        }

        public string ViewName => "FingerEnrollment";

        public int ScanRange => FingerprintReader.ScansPerFinger;

        public int ScanNumber { get; private set; }

        public string FeedbackText { get; private set; }

        public event _IFingerEnrollmentViewEvents_FeedbackTextChangedEventHandler FeedbackTextChanged = delegate { };
        public event _IFingerEnrollmentViewEvents_ScanNumberChangedEventHandler ScanNumberChanged = delegate { };
        public event _IFingerEnrollmentViewEvents_ScanRangeChangedEventHandler ScanRangeChanged = delegate { };
        public event _IFingerEnrollmentViewEvents_ScanRejectedEventHandler ScanRejected = delegate { };

        public void CancelClick() => selection.Back();

        void IScanTarget.Scan(string scannedPrint, int quality)
        {
            if (quality < FingerprintReader.MinimumQuality || (print != null && print != scannedPrint))
            {
                FeedbackText = quality < FingerprintReader.MinimumQuality ? "The scan quality is too low. Touch the reader again." : "Use the same finger for every scan.";
                FeedbackTextChanged();
                ScanRejected();
                return;
            }
            print = scannedPrint;
            ScanNumber++;
            FeedbackText = ScanNumber < ScanRange ? "Scan accepted. Touch the reader again." : "The fingerprint is enrolled.";
            FeedbackTextChanged();
            ScanNumberChanged();
            if (ScanNumber == ScanRange)
            {
                selection.Change(finger, print);
                selection.Back();
            }
        }
    }

    /// <summary>Scans the current fingers at once; each touch gives one quality value per finger.</summary>
    public class MultiFingerEnrollmentView : IViewInformation, IScanTarget
    {
        private readonly FingerSelectionView selection;

        internal MultiFingerEnrollmentView(FingerSelectionView selection, uint finger)
        {
            this.selection = selection;
            CurrentFingerMask = finger;
            FeedbackText = "Touch the fingerprint reader with the selected fingers.";
        }

        public string ViewName => "MultiFingerEnrollment";

        public int ScanRange => FingerprintReader.ScansPerFinger;

        public int ScanNumber { get; private set; }

        public int[] Quality { get; private set; }

        public uint CurrentFingerMask { get; private set; }

        /// <summary>All ten fingers.</summary>
        public uint MaximumFingerMask => 0x3FF;

        public string FeedbackText { get; private set; }

        /// <summary>No preview image: the reader stand-in has no sensor.</summary>
        public uint PreviewBitmapHandle => 0;

        public event _IMultiFingerEnrollmentViewEvents_CurrentFingerMaskChangedEventHandler CurrentFingerMaskChanged = delegate { };
        public event _IMultiFingerEnrollmentViewEvents_FeedbackTextChangedEventHandler FeedbackTextChanged = delegate { };
        public event _IMultiFingerEnrollmentViewEvents_MaximumFingerMaskChangedEventHandler MaximumFingerMaskChanged = delegate { };
        public event _IMultiFingerEnrollmentViewEvents_PreviewBitmapHandleChangedEventHandler PreviewBitmapHandleChanged = delegate { };
        public event _IMultiFingerEnrollmentViewEvents_QualityChangedEventHandler QualityChanged = delegate { };
        public event _IMultiFingerEnrollmentViewEvents_ScanNumberChangedEventHandler ScanNumberChanged = delegate { };
        public event _IMultiFingerEnrollmentViewEvents_ScanRangeChangedEventHandler ScanRangeChanged = delegate { };

        public void FingerToggleClick(uint finger)
        {
            CurrentFingerMask ^= finger & MaximumFingerMask;
            CurrentFingerMaskChanged();
        }

        public void CancelClick() => selection.Back();

        /// <summary>Quality values follow ScanQuality: 5 insufficient, 6 good.</summary>
        void IScanTarget.Scan(string print, int quality)
        {
            var good = quality >= FingerprintReader.MinimumQuality;
            Quality = Enumerable.Repeat(good ? 6 : 5, Fingers.Count()).ToArray();
            QualityChanged();
            if (!good)
                return;
            ScanNumber++;
            ScanNumberChanged();
            if (ScanNumber < ScanRange)
                return;
            foreach (var finger in Fingers)
                selection.Change(finger, print + "/" + finger);
            selection.Back();
        }

        private IEnumerable<uint> Fingers => Enumerable.Range(0, 10).Select(i => 1u << i).Where(p => (CurrentFingerMask & p) != 0);
    }

    /// <summary>Shown when several readers are connected: the reader that is touched is used.</summary>
    public class ReaderSelectionView : IViewInformation, IScanTarget
    {
        private readonly Action selected;

        internal ReaderSelectionView(Action selected)
        {
            this.selected = selected;
            FeedbackText = "Several fingerprint readers are connected. Touch the one to use.";
            FeedbackIcon = 3;
        }

        public string ViewName => "ReaderSelection";

        public string FeedbackText { get; private set; }

        /// <summary>Follows FeedbackStatus: 3 ready, 5 success.</summary>
        public int FeedbackIcon { get; private set; }

        public event _IReaderSelectionViewEvents_FeedbackIconChangedEventHandler FeedbackIconChanged = delegate { };
        public event _IReaderSelectionViewEvents_FeedbackTextChangedEventHandler FeedbackTextChanged = delegate { };

        void IScanTarget.Scan(string print, int quality)
        {
            FeedbackIcon = 5;
            FeedbackIconChanged();
            selected();
        }
    }

    /// <summary>A question to the user; StatusIcon follows MessageType (3 question).</summary>
    public class MessageView : IViewInformation
    {
        private readonly Action yes, no;

        internal MessageView(string text, int icon, bool isQuestion, Action yes, Action no)
        {
            MessageText = text;
            StatusIcon = icon;
            IsYesVisible = IsNoVisible = isQuestion;
            IsOKVisible = !isQuestion;
            this.yes = yes;
            this.no = no;
        }

        public string ViewName => "Message";

        public string MessageText { get; }

        public int StatusIcon { get; }

        public bool IsYesVisible { get; }

        public bool IsNoVisible { get; }

        public bool IsOKVisible { get; }

        public bool IsCancelVisible => false;

        public void YesClick() => yes();

        public void OKClick() => yes();

        public void NoClick() => no();

        public void CancelClick() => no();
    }

    public interface IFingerprintSettings
    {
        bool IsPowerManagementSupported { get; }
        bool IsReaderCleanupSupported { get; }
        void CleanupReader();
    }

    /// <summary>Reader settings: a connected reader supports power management and cleanup.</summary>
    public class FingerprintSettings : IFingerprintSettings
    {
        public bool IsPowerManagementSupported => FingerprintReader.IsConnected;

        public bool IsReaderCleanupSupported => FingerprintReader.IsConnected;

        public void CleanupReader() => FingerprintReader.Cleanup();
    }

    /// <summary>User preferences: a connected reader can be calibrated; the stand-in has nothing to calibrate.</summary>
    public class FingerprintPreferences
    {
        public bool IsReaderCalibrationSupported => FingerprintReader.IsConnected;

        public void CalibrateReader()
        {
            if (!FingerprintReader.IsConnected)
                throw new COMException("The fingerprint reader is not connected.");
        }
    }

    /// <summary>The engine's enrollment for the secure (IA) reader: there is no such reader here.</summary>
    public class FingerprintEnrollmentLite
    {
        public bool IsIAAvailable => false;
    }
}
