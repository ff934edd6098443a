/*
 * Declares local definitions of COM types that are marked for type equivalence, so the runtime can
 * match them with types of the same identity in other assemblies without a shared interop
 * assembly. One interface exposes a single read-only string through COM. The rest are
 * parameterless delegates for event notifications, grouped by the event interface named in each
 * identifier. No delegate carries arguments, so a handler receives no value with the notification.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LansaTo
{
    /// <summary>
    /// ComImport means the runtime supplies no managed implementation: calls go to a COM object,
    /// and the Guid is the interface ID used to query for it. TypeIdentifier with no arguments
    /// relies on that Guid for type equivalence, so the Guid must match the interface ID of the COM
    /// type.
    /// </summary>
    [ComImport]
    [Guid("14EBB678-8287-4891-BF82-4A544387739E")]
    [TypeIdentifier]
    public interface IViewInformation
    {
        /// <summary>
        /// The property and its getter share dispatch ID 256, so late-bound callers through
        /// IDispatch reach the same member. In a ComImport interface, declaration order sets the
        /// vtable slot, so this getter must stay at the position the COM object expects.
        /// </summary>
        [DispId(256)]
        string ViewName
        {
            // InternalCall leaves the body to the runtime's COM call path. The BStr return
            // marshaling converts the COM string into a managed string and frees the original.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(256)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    /// <summary>
    /// For delegates, TypeIdentifier takes an explicit scope GUID and an identifier name. Every
    /// delegate here uses the same scope. Two types count as equivalent only when both strings
    /// match, so the identifier must stay in step with the delegate's full name.
    /// </summary>
    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerEnrollmentViewEvents_FeedbackTextChangedEventHandler")]
    public delegate void _IFingerEnrollmentViewEvents_FeedbackTextChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerEnrollmentViewEvents_ScanNumberChangedEventHandler")]
    public delegate void _IFingerEnrollmentViewEvents_ScanNumberChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerEnrollmentViewEvents_ScanRangeChangedEventHandler")]
    public delegate void _IFingerEnrollmentViewEvents_ScanRangeChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerEnrollmentViewEvents_ScanRejectedEventHandler")]
    public delegate void _IFingerEnrollmentViewEvents_ScanRejectedEventHandler();

    /// <summary>
    /// Like every delegate here, this one passes no sender or event data, only the fact that the
    /// event fired.
    /// </summary>
    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerSelectionViewEvents_EnrolledFingersChangedEventHandler")]
    public delegate void _IFingerSelectionViewEvents_EnrolledFingersChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerSelectionViewEvents_IsCommitEnabledChangedEventHandler")]
    public delegate void _IFingerSelectionViewEvents_IsCommitEnabledChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerprintAuthEvents_AuthenticationFailedEventHandler")]
    public delegate void _IFingerprintAuthEvents_AuthenticationFailedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerprintAuthEvents_AuthenticationSucceededEventHandler")]
    public delegate void _IFingerprintAuthEvents_AuthenticationSucceededEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerprintAuthEvents_IsReaderConnectedChangedEventHandler")]
    public delegate void _IFingerprintAuthEvents_IsReaderConnectedChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerprintAuthenticationViewEvents_FeedbackTextChangedEventHandler")]
    public delegate void _IFingerprintAuthenticationViewEvents_FeedbackTextChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerprintEnrollmentEvents_CurrentViewChangedEventHandler")]
    public delegate void _IFingerprintEnrollmentEvents_CurrentViewChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IFingerprintEnrollmentEvents_IsReaderConnectedChangedEventHandler")]
    public delegate void _IFingerprintEnrollmentEvents_IsReaderConnectedChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IMultiFingerEnrollmentViewEvents_CurrentFingerMaskChangedEventHandler")]
    public delegate void _IMultiFingerEnrollmentViewEvents_CurrentFingerMaskChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IMultiFingerEnrollmentViewEvents_FeedbackTextChangedEventHandler")]
    public delegate void _IMultiFingerEnrollmentViewEvents_FeedbackTextChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IMultiFingerEnrollmentViewEvents_MaximumFingerMaskChangedEventHandler")]
    public delegate void _IMultiFingerEnrollmentViewEvents_MaximumFingerMaskChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IMultiFingerEnrollmentViewEvents_PreviewBitmapHandleChangedEventHandler")]
    public delegate void _IMultiFingerEnrollmentViewEvents_PreviewBitmapHandleChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IMultiFingerEnrollmentViewEvents_QualityChangedEventHandler")]
    public delegate void _IMultiFingerEnrollmentViewEvents_QualityChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IMultiFingerEnrollmentViewEvents_ScanNumberChangedEventHandler")]
    public delegate void _IMultiFingerEnrollmentViewEvents_ScanNumberChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IMultiFingerEnrollmentViewEvents_ScanRangeChangedEventHandler")]
    public delegate void _IMultiFingerEnrollmentViewEvents_ScanRangeChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IReaderSelectionViewEvents_FeedbackIconChangedEventHandler")]
    public delegate void _IReaderSelectionViewEvents_FeedbackIconChangedEventHandler();

    [TypeIdentifier("ADF1ADB3-326C-4024-8C8B-DCA6088C40C9", "LansaTo._IReaderSelectionViewEvents_FeedbackTextChangedEventHandler")]
    public delegate void _IReaderSelectionViewEvents_FeedbackTextChangedEventHandler();
}
