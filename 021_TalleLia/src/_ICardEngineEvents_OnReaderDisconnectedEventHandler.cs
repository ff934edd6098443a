/*
 * Handler for a reader being disconnected; its one argument is the reader name, marshaled from a
 * BSTR.
 */
using System.Runtime.InteropServices;

namespace TalleLia
{
    [TypeIdentifier("831FE304-8549-4D95-8135-F7F1A94F0690", "TalleLia._ICardEngineEvents_OnReaderDisconnectedEventHandler")]
    public delegate void _ICardEngineEvents_OnReaderDisconnectedEventHandler([MarshalAs(UnmanagedType.BStr)] string bsReaderName);
}
