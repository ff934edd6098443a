/*
 * Handler for a card being removed; its only argument is the reader name, marshaled from a BSTR.
 */
using System.Runtime.InteropServices;

namespace TalleLia
{
    [TypeIdentifier("831FE304-8549-4D95-8135-F7F1A94F0690", "TalleLia._ICardEngineEvents_OnCardRemovedEventHandler")]
    public delegate void _ICardEngineEvents_OnCardRemovedEventHandler([MarshalAs(UnmanagedType.BStr)] string bsReaderName);
}
