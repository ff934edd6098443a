/*
 * Handler for a card becoming ready; it receives only the reader name, marshaled from a BSTR.
 */
using System.Runtime.InteropServices;

namespace TalleLia
{
    [TypeIdentifier("831FE304-8549-4D95-8135-F7F1A94F0690", "TalleLia._ICardEngineEvents_OnCardReadyEventHandler")]
    public delegate void _ICardEngineEvents_OnCardReadyEventHandler([MarshalAs(UnmanagedType.BStr)] string bsReaderName);
}
