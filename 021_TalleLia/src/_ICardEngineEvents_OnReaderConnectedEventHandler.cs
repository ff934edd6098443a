/*
 * Handler for a reader being connected; it receives the reader's name, marshaled from a BSTR.
 */
using System.Runtime.InteropServices;

namespace TalleLia
{
    [TypeIdentifier("831FE304-8549-4D95-8135-F7F1A94F0690", "TalleLia._ICardEngineEvents_OnReaderConnectedEventHandler")]
    public delegate void _ICardEngineEvents_OnReaderConnectedEventHandler([MarshalAs(UnmanagedType.BStr)] string bsReaderName);
}
