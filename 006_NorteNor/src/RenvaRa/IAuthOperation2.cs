/*
 * Declares the COM operation interface, derived from IAuthOperation, that IntelUserOperation uses
 * for token authentication. It covers the authenticated state, token stepping and selection,
 * cancellation, switching to enrollment or UAC policy, reading the subject under a requested name
 * type, and starting authentication with an owner window and context bytes. Tokens travel as ulong
 * flag values that callers cast to and from CredentialTypes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RenvaRa
{
    [ComImport]
    [Guid("18F084F6-93AE-4F9A-A586-FA6D83B5D9DA")]
    [TypeIdentifier]
    public interface IAuthOperation2 : IAuthOperation
    {
        [DispId(9)]
        bool IsAuthenticated { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(9)] get; }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        ulong GetNextToken([In] ulong TreatAsVerifiedTokens);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        void SwitchToEnrollmentPolicy([In] ulong Token);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        void SelectAuthenticationToken([In] ulong Token);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        void CancelTokenAuthentication();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(26)]
        void GetSubjectEx([In] int desiredNameType, [MarshalAs(UnmanagedType.BStr)] out string pDesiredUserName);
        
        [MethodImpl(MethodImplOptions.InternalCall)] 
        [DispId(37)] 
        void SwitchToUacPolicy();
        
        /// <summary>
        /// The context is marshaled as a SAFEARRAY of unsigned bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809346)]
        bool StartTokenAuthentication2(
            [In] IntPtr OwnerWindow, 
            [In]
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
            byte[] Ctx);

        // The face sign-in pane (007) matches the token asynchronously and ends the match by its
        // cookie; the face token provider enrolls under the operation's id for DPFPApi. Their
        // DispIds are not known here.
        [MethodImpl(MethodImplOptions.InternalCall)]
        void MatchTokenAsyncEx([In] uint Action, [In] uint InSize, [In] ref byte InData,
            [In, MarshalAs(UnmanagedType.Interface)] ITokenDataAsyncCallback Callback,
            [In, MarshalAs(UnmanagedType.IUnknown)] object State, out uint Cookie);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void DestroyAsyncOperation([In] uint Cookie);

        [MethodImpl(MethodImplOptions.InternalCall)]
        uint GetOperationId([In] _OperationIdType IdType);
    }
}
