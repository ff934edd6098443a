/*
 * Declares the COM contract, extending IPasswordProvider, through which managed code
 * authenticates, enrolls, resets and randomizes passwords held by the native token library.
 * Passwords cross as BSTR strings, and the user operation crosses as a COM interface pointer.
 * Authenticate, Enroll, IsAccountRestriction and ResetPassword also take the calling thread's id.
 */
using System;
using System.Runtime.InteropServices;

namespace DPTokens01Lib
{
    /// <summary>
    /// ComImport ties this interface to an existing COM type by its Guid, so member order and
    /// signatures must stay as declared to line up with the native layout.
    /// </summary>
    [ComImport()]
    [Guid("36044908-0921-41D2-8643-1CC18050E558")]
    [TypeLibType(4160)]
    public interface IPasswordProvider2 : IPasswordProvider
    {
        [DispId(0x60020003)]
        void Authenticate([ComAliasName("DPTokens01Lib.DPTokens01.uintptr_t")] [In] uint uiThreadId, [ComAliasName("DPLocDBLib.SZ")] [In, MarshalAs(UnmanagedType.BStr)] string password, [ComAliasName("RenvaRa.CDPUserOperation")] [In, MarshalAs(UnmanagedType.Interface)] RenvaRa.IDPUserOperation userOperation);

        [DispId(0x60020004)]
        void Enroll([ComAliasName("DPTokens01Lib.DPTokens01.uintptr_t")] [In] uint uiThreadId, [ComAliasName("DPLocDBLib.SZ")] [In, MarshalAs(UnmanagedType.BStr)] string oldpassword, [ComAliasName("DPLocDBLib.SZ")] [In, MarshalAs(UnmanagedType.BStr)] string password, [ComAliasName("RenvaRa.CDPUserOperation")] [In, MarshalAs(UnmanagedType.Interface)] RenvaRa.IDPUserOperation userOperation);

        [DispId(0x60020005)]
        bool IsAccountRestriction([ComAliasName("DPTokens01Lib.DPTokens01.uintptr_t")] [In] uint uiThreadId, [ComAliasName("RenvaRa.CDPUserOperation")] [In, MarshalAs(UnmanagedType.Interface)] RenvaRa.IDPUserOperation userOperation);

        [DispId(0x60070000)]
        bool IsRandomizedPassword([ComAliasName("RenvaRa.CDPUserOperation")] [In, MarshalAs(UnmanagedType.Interface)] RenvaRa.IDPUserOperation userOperation);

        /// <summary>
        /// Returns no result; the caller confirms success afterwards through IsRandomizedPassword.
        /// </summary>
        [DispId(0x60070001)]
        void RerandomizePassword([ComAliasName("RenvaRa.CDPUserOperation")] [In, MarshalAs(UnmanagedType.Interface)] RenvaRa.IDPUserOperation userOperation);

        [DispId(0x60070002)]
        void ResetPassword([ComAliasName("DPTokens01Lib.DPTokens01.uintptr_t")] [In] uint uiThreadId, [ComAliasName("DPLocDBLib.SZ")] [In, MarshalAs(UnmanagedType.BStr)] string password, [ComAliasName("RenvaRa.CDPUserOperation")] [In, MarshalAs(UnmanagedType.Interface)] RenvaRa.IDPUserOperation userOperation);

        /// <summary>
        /// The returned BSTR becomes a managed string, which the caller copies into a SecureString.
        /// </summary>
        [DispId(0x60070004)]
        [return: ComAliasName("DPLocDBLib.SZ")]
        [return: MarshalAs(UnmanagedType.BStr)]
        string CreateRandomPassword();
    }
}
