/*
 * Reads TPM device details through Windows TPM Base Services. With PreserveSig = false, a failing
 * result throws instead of being returned, and Size should be the struct's 16 bytes.
 */
using System.Runtime.InteropServices;

namespace NorteNor.PInvoke
{
    public static class Tbs
    {
        public struct TPM_DEVICE_INFO
        {
            public uint structVersion;
            public uint tpmVersion;
            uint tpmInterfaceType;
            uint tpmImpRevision;
        }
        [DllImport("Tbs.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        public static extern void Tbsi_GetDeviceInfo(int Size, out TPM_DEVICE_INFO Info);
    }
}
