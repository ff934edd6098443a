/*
 * Binds the TPM Base Services device-info query and the struct it fills with the TPM version.
 */
using System.Runtime.InteropServices;

namespace NorteNor.OBVIZA.VirtualCard.Interop
{
    internal static class NativeMethods
    {
        /// <summary>
        /// PreserveSig false makes a failing native result throw instead of returning a code.
        /// </summary>
        [DllImport("Tbs.dll", EntryPoint = "Tbsi_GetDeviceInfo", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        public static extern void GetTpmDeviceInfo(int size, out TpmDeviceInfo deviceInfo);
    
        internal struct TpmDeviceInfo
        {
            uint StructVersion;
            public uint Version;
            uint InterfaceType;
            uint ImpRevision;
        }
    }
}
