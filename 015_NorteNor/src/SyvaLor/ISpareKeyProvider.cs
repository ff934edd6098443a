/*
 * Declares a COM interface through which managed code reads question models, asks whether a user
 * operation is allowed, and passes answers to an enrollment call; ComImport means each call goes
 * to the COM object behind it.
 */
namespace SyvaLor
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeIdentifier, ComImport, Guid("56FF6FC5-1A1B-47B2-BF2C-62774A5E53FE")]
    public interface ISpareKeyProvider
    {
        /// <summary>
        /// The getter returns a SAFEARRAY of dispatch objects, marshaled into the model array.
        /// </summary>
        [DispId(0x60020000)]
        SpareKeyQuestionModel[] Questions { [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_DISPATCH)] get; }


        [DispId(0x60020001)]
        bool IsCustomQuestionsAllowed { [DispId(0x60020001), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020002)]
        bool IsAllowed([In, MarshalAs(UnmanagedType.Interface)] RenvaRa.IDPUserOperation userOperation);
        /// <summary>
        /// Answers are passed in the same SAFEARRAY form.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020003)]
        void Enroll([In, MarshalAs(UnmanagedType.Interface)] RenvaRa.IDPUserOperation userOperation, [In] uint threadId, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_DISPATCH)] SpareKeyAnswerModel[] answers);
    }
}
