/*
 * Declares a COM interface to an enrolled card, embedded as an interop type that is matched to
 * other assemblies by its GUID. Callers read the card's token identifier, type and nickname, and
 * pass an IDPUserOperation to delete the card or change its nickname. Each call is routed through
 * the COM runtime to the underlying object rather than to managed code.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using RenvaRa;

namespace TalleLia
{
    /// <summary>
    /// Interface to operate enrolled cards.
    /// </summary>
    [ComImport]
    [Guid("C5D315B8-6E0B-4C8F-AEEB-8D5AB203AF76")]
    [TypeIdentifier]
    public interface IUserEnrolledCard
    {
        /// <summary>
        /// The token identifier arrives as a SAFEARRAY of unsigned bytes and is converted into a
        /// managed byte array.
        /// </summary>
        [DispId(0x60020000)]
        byte[] TokenId
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60020000)]
            [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
            get;
        }

        [DispId(0x60020001)]
        uint Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60020001)]
            get;
        }

        [DispId(0x60020002)]
        string Nickname
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60020002)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020004)]
        void Delete([In][MarshalAs(UnmanagedType.Interface)] IDPUserOperation pUserOperation);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020005)]
        void ChangeNickname([In][MarshalAs(UnmanagedType.Interface)] IDPUserOperation pUserOperation, [In][MarshalAs(UnmanagedType.BStr)] string bsNickname);
    }
}
