/*
 * Handler for a card being presented; it receives a listener hash, the reader's BSTR name and the
 * card as an IDispatch object.
 */
using System.Runtime.InteropServices;

namespace TalleLia
{
    [TypeIdentifier("831FE304-8549-4D95-8135-F7F1A94F0690", "TalleLia._ICardEngineEvents_OnCardPresentedEventHandler")]
    public delegate void _ICardEngineEvents_OnCardPresentedEventHandler(int listenerHash, [MarshalAs(UnmanagedType.BStr)] string bsReaderName, [MarshalAs(UnmanagedType.IDispatch)] object card);
}
