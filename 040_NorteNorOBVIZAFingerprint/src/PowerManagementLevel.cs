/*
 * Names the reader's power management levels as selective suspend off, optimized or on.
 */
namespace NorteNor.OBVIZA.Fingerprint
{
    public enum PowerManagementLevel
    {
        SelectiveSuspendOff = 0,
        SelectiveSuspendOptimized = 1,
        SelectiveSuspendOn = 2,
    }
}
