/*
 * Describes, as a COM interface matched by its GUID and extending IPhysicalCard, a card presented
 * in a reader. Callers read its type, name, PIN and read-only flags, token identifier, enrollment
 * status and reader name, then authenticate, enroll, delete or clear it. Authenticate, Enroll and
 * Delete each take an IDPUserOperation, while ClearData takes a numeric operation code instead.
 * Strings cross the boundary as BSTRs, and byte data crosses as SAFEARRAYs of unsigned bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using RenvaRa;

namespace TalleLia
{
    /// <summary>
    /// Smart card presented by the user.
    /// </summary>
    [ComImport]
    [Guid("F7FCA0D9-A6FC-4092-9A38-FD80BA541AFA")]
    [TypeIdentifier]
    public interface IUserInsertedCard : IPhysicalCard
    {
        /// <summary>
        /// The runtime lays out this interface's vtable in declaration order, so reordering or
        /// inserting members here would send calls to the wrong slots of the COM object.
        /// </summary>
        [DispId(0x60020000)]
        uint Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60020000)]
            get;
        }

        [DispId(0x60020001)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60020001)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(0x60020003)]
        bool HasPIN
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60020003)]
            get;
        }

        [DispId(0x60020007)]
        bool ReadOnly
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60020007)]
            get;
        }

        [DispId(0x60060000)]
        byte[] TokenId
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60060000)]
            [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
            get;
        }

        [DispId(0x60060001)]
        CARD_ENROLLMENT_STATUS EnrollmentStatus
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60060001)]
            get;
        }

        [DispId(0x60060005)]
        string ReaderName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60060005)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60060006)]
        void Authenticate([In][MarshalAs(UnmanagedType.Interface)] IDPUserOperation pUserOperation, [In][MarshalAs(UnmanagedType.BStr)] string bsPIN);

        /// <summary>
        /// The nickname comes before the PIN, and both are BSTR strings, so swapped arguments still
        /// compile but send the wrong values.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60060007)]
        void Enroll([In][MarshalAs(UnmanagedType.Interface)] IDPUserOperation pUserOperation, [In][MarshalAs(UnmanagedType.BStr)] string bsNickname, [In][MarshalAs(UnmanagedType.BStr)] string bsPIN);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60060008)]
        void Delete([In][MarshalAs(UnmanagedType.Interface)] IDPUserOperation pUserOperation);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x6006000B)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
        byte[] GetCardId();

        /// <summary>
        /// bClearAll is a managed bool, which COM interop marshals by default as a VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x6006000D)]
        void ClearData([In] uint operation, [In][MarshalAs(UnmanagedType.BStr)] string bsPIN, [In] bool bClearAll);
    }
}
