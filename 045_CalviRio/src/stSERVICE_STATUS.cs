using System.Runtime.InteropServices;

namespace AlleLio.GalraRo
{
    /// <summary>
    /// This matches the native SERVICE_STATUS layout: seven 32-bit fields in this exact order, 28
    /// bytes in all. Sequential layout keeps that order when marshaling. Reordering, removing or
    /// widening a field shifts every field after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct stSERVICE_STATUS {
        public int dwServiceType;
        public int dwCurrentState;
        public int dwControlsAccepted;
        public int dwWin32ExitCode;
        public int dwServiceSpecificExitCode;
        public int dwCheckPoint;
        public int dwWaitHint;
    }
}
