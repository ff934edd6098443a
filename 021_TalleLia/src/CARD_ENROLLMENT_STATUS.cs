/*
 * Four card enrollment states whose implicit values run from zero to three in declaration order.
 */
using System.Runtime.InteropServices;

namespace TalleLia
{
    [TypeIdentifier("831FE304-8549-4D95-8135-F7F1A94F0690", "TalleLia.CARD_ENROLLMENT_STATUS")]
    public enum CARD_ENROLLMENT_STATUS
    {
        CES_PENDING,
        CES_TRUE,
        CES_FALSE,
        CES_UNKNOWN
    }
}
