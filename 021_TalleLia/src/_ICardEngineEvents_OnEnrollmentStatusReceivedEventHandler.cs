/*
 * Handler for a received enrollment status; it gets the reader name, the status as a plain int,
 * and a byte SAFEARRAY token identifier passed by reference.
 */
using System.Runtime.InteropServices;

namespace TalleLia
{
    [TypeIdentifier("831FE304-8549-4D95-8135-F7F1A94F0690", "TalleLia._ICardEngineEvents_OnEnrollmentStatusReceivedEventHandler")]
    public delegate void _ICardEngineEvents_OnEnrollmentStatusReceivedEventHandler([MarshalAs(UnmanagedType.BStr)] string bsReaderName, int uEnrollmentStatus, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] ref byte[] ppTokenId);
}
