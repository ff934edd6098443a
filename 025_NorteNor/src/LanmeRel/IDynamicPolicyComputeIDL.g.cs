using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LanmeRel {

    [ComImport]
    [Guid("F2B97E6F-FC0B-484C-9877-674F1AC7FCD8")]
    [TypeIdentifier]
    public interface IDynamicPolicyCompute
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI8)]
        ulong[] GetPolicyByUserName([MarshalAs(UnmanagedType.BStr), In] string userName, [In] uint type);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI8)]
        ulong[] GetPolicyByOperation([In] uint hOperation);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI8)]
        ulong[] GetIdentificationPolicy();
    }
}
