/*
 * Declares managed mirrors of a native smart-card, token and platform-credential service library
 * and binds its exported functions through stdcall P/Invoke. Reader and card queries fill
 * DPCE_GETREADERINFO and DPCE_GETCARDINFO in place. The subscription struct carries delegates that
 * the native side calls with reader names and, on card presentation, a card-info struct.
 * Enrollment queries return arrays of DPCE_ENROLLEDCARDINFO. Every function returns the native int
 * status unchanged; nothing here turns a status into an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace NorteNor.PInvoke
{
#pragma warning disable IDE1006  // Missing Prefix 'm_' or Suffix '_' on instance field name
    public static class DPSCApi
    {
        #region ENUM: Calculators
        /// <summary>
        /// Type bits combine with bitwise OR. DP_eCE_AllTypes is -1, with all 32 bits set, so it
        /// contains every defined type bit; for example, HasFlag(DP_eCE_Type_TPM) is true on it.
        /// </summary>
        [Flags]
        public enum DP_eCE_Type : int
        {
            None = 0,
            DP_eCE_Type_SC = 0x00000001,
            DP_eCE_Type_CONTACTLESS = 0x00000002,
            DP_eCE_Type_PROXY = 0x00000004,
            DP_eCE_Type_NFC = 0x00000008,
            DP_eCE_Type_TPM = 0x00000010,
            DP_eCE_AllTypes = -1
        }
        #endregion ENUM: Calculators

        #region ENUM: Smart Card
        /// <summary>
        /// The enum is uint because DP_eCE_Attribs_ReadOnly is bit 31 (0x80000000), which is not a
        /// positive int value.
        /// </summary>
        [Flags]
        public enum DP_eCE_Attribs : uint
        {
            None = 0x00000000,
            DP_eCE_Attribs_Pin = 0x00000001,
            DP_eCE_Attribs_UID = 0x00000002,
            DP_eCE_Attribs_PKI = 0x00010000,
            DP_eCE_Attribs_PIV = 0x00020000,
            DP_eCE_Attribs_ReadOnly = 0x80000000
        }
        /// <summary>
        /// Also uint, so that DP_eCE_Options_NoCache can use bit 31; the other options are single
        /// bits that combine with OR.
        /// </summary>
        [Flags]
        public enum DP_eCE_Options : uint
        {
            None = 0x00000000,
            DP_eCE_Options_Authenticate = 0x00000001,
            DP_eCE_Options_Identify = 0x00000002,
            DP_eCE_Options_ChangePin = 0x00000010,
            DP_eCE_Options_Certificate = 0x00000020,
            DP_eCE_Options_CachedPIN = 0x00000040,
            DP_eCE_Options_NoCache = 0x80000000
        }
        /// <summary>
        /// Field order and sizes must match the native struct: five 4-byte fields and then a
        /// 64-byte inline buffer, 84 bytes in all. Passed by ref, it is copied in and back out, so
        /// values the native side writes reach the caller.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DPCE_GETCARDINFO
		{
			public int ulVersion;
			public DP_eCE_Type ulType;
            public int ulSubType;
            public DP_eCE_Attribs ulAttributes;
            public DP_eCE_Options ulOptions;
			/// <summary>
			/// ByValArray embeds the 64 bytes directly in the struct instead of a pointer, and the
			/// marshaler copies between this array and that inline buffer.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			public byte[] Uid;
			/// <summary>
			/// Shows only type, attributes and options; version, subtype and Uid are left out.
			/// </summary>
			public override string ToString()
			{
				return String.Format("{0}, {1}, {2}",
					ulType, ulAttributes, ulOptions);
			}
		}

        /// <summary>
        /// CharSet.Unicode makes the nickname 256 UTF-16 units (512 bytes). With 4 bytes of type,
        /// the 8-byte FILETIME and the 16-byte Guid, each element is 540 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DPCE_ENROLLEDCARDINFO
        {
            /// <summary>
            /// The count includes the terminating null, so a nickname keeps at most 255 characters
            /// when marshaled.
            /// </summary>
            public const int MAX_NICKNAME_SIZE = 256;

            public DP_eCE_Type ulType;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftEnrolled;
            public Guid TokenUniqueId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_NICKNAME_SIZE)]
            public string szCardNickName;

            public override string ToString()
            {
                return String.Format("{0}, {1}: {2}, {3}: {4}",
                    ulType, "TokenUniqueId", TokenUniqueId, "szCardNickName", szCardNickName);
            }
        }

		#endregion ENUM: Smart Card

		#region ENUM: Readers
		/// <summary>
		/// Only the first member is numbered and the rest count up from it: NORMAL is 2, LOW 3 and
		/// PASSIVE 4. Each _EXCLUSIVE value is its plain group plus 4, so LOW_EXCLUSIVE is 7.
		/// </summary>
		public enum DP_SUB_GROUP
		{
			DP_SUB_GROUP_HIGH = 1,
			DP_SUB_GROUP_NORMAL,
			DP_SUB_GROUP_LOW,
			DP_SUB_GROUP_PASSIVE,
			DP_SUB_GROUP_HIGH_EXCLUSIVE,
			DP_SUB_GROUP_NORMAL_EXCLUSIVE,
			DP_SUB_GROUP_LOW_EXCLUSIVE,
			DP_SUB_GROUP_PASSIVE_EXCLUSIVE,
		};
		/// <summary>
		/// Three 4-byte fields, 12 bytes, copied both ways when passed by ref to DPSCGetReaderInfo.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct DPCE_GETREADERINFO
		{
			public int ulVersion;
			public int Type;
			public int ulAttributes;
			public override string ToString()
			{
				return String.Format("{0}: {1}, {2}: {3}",
					"Type", Type, "ulAttributes", ulAttributes);
			}
		}
		/// <summary>
		/// The native side receives function pointers for the delegates, not the delegates
		/// themselves. Each delegate must stay referenced from managed code for as long as it may
		/// be called, or the garbage collector can reclaim it behind the pointer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct DPSC_SUBSCRIBE_CALLBACK
		{
			public int uiVersion;
			public IntPtr pvCallbackData;

			[MarshalAs(UnmanagedType.FunctionPtr)]
			public DPCECallback0 OnReaderConnected;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public DPCECallback0 OnReaderDisconnected;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public DPCECallback1 OnCardPresented;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public DPCECallback0 OnCardRemoved;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public DPCECallback0 OnCardReady;
			/// <summary>
			/// dwGroup's offset depends on pointer size. On 64-bit, uiVersion is padded to 8, the
			/// pointer fields fill 8 through 55, and dwGroup sits at 56. On 32-bit it sits at 28.
			/// </summary>
			public DP_SUB_GROUP dwGroup;
			public override string ToString()
			{
				return String.Format("{0}: {1}", "dwGroup", dwGroup);
			}
		}
		#endregion ENUM: Readers

		#region DELEGATE: Callbacks
		/// <summary>
		/// Without an explicit convention, the delegate is exposed as a Winapi function pointer,
		/// which is stdcall on Windows. The null-terminated UTF-16 reader name is copied into a
		/// managed string for the call.
		/// </summary>
		public delegate int /*WINAPI*/ DPCECallback0(
            [MarshalAs(UnmanagedType.LPWStr)] string szReaderName,
            IntPtr pvCallbackData);

		/// <summary>
		/// Because the card info is passed by ref, changes the callback makes to it are copied back
		/// to native memory when the callback returns.
		/// </summary>
		public delegate int /*WINAPI*/ DPCECallback1(
            [MarshalAs(UnmanagedType.LPWStr)] string szReaderName,
            [MarshalAs(UnmanagedType.LPWStr)] string szCardName,
            ref DPCE_GETCARDINFO ceCardInfo,
            IntPtr pvCallbackData);
		#endregion DELEGATE: Callbacks

		#region Service API
		/// <summary>
		/// The argument is a raw pointer, so no marshaling happens here; the caller supplies the
		/// address.
		/// </summary>
		[DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int /*WINAPI*/DPSCInit(IntPtr subscriptionInfo);
		[DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int /*WINAPI*/DPSCTerm();
		/// <summary>
		/// The reader list comes back as a native pointer plus a count, and nothing here copies or
		/// frees it.
		/// </summary>
		[DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int /*WINAPI*/DPSCEnumReaders(
			out int pnReadersCount,
			out IntPtr pszReaders);
		[DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int /*WINAPI*/DPSCGetReaderInfo(
			[In, MarshalAs(UnmanagedType.LPWStr)] string szReaderName,
			[In, Out] ref DPCE_GETREADERINFO ReaderInfo);
		[DllImport("DPSCApi.dll", EntryPoint = "DPSCSubscribeCallbacks", CallingConvention = CallingConvention.StdCall)]
		private static extern int /*WINAPI*/DPSCSubscribeCallbacksNative(
			[In] ref DPSC_SUBSCRIBE_CALLBACK pSubscriptionInfo);
		/// <summary>
		/// The wrapper takes the struct by value and passes a reference to its own copy. Because
		/// the native parameter is [In], nothing is copied back to the caller.
		/// </summary>
		public static int /*WINAPI*/DPSCSubscribeCallbacks(
			DPSC_SUBSCRIBE_CALLBACK pSubscriptionInfo)
		{
			return DPSCSubscribeCallbacksNative(ref pSubscriptionInfo);
		}
		/// <summary>
		/// The marshaler copies the returned BSTR card name into a managed string and frees the
		/// BSTR.
		/// </summary>
		[DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int /*WINAPI*/DPSCGetCardInfo(
			[In, MarshalAs(UnmanagedType.LPWStr)] string szReaderName,
			[Out, MarshalAs(UnmanagedType.BStr)] out string pbsCardName,
            [In, Out] ref DPCE_GETCARDINFO CardInfo);

        #endregion Service API

		#region Smart Card API
		/// <summary>
		/// The PIN is a raw pointer, so its memory stays with the caller. clearAll marshals as a
		/// 4-byte BOOL by default.
		/// </summary>
		[DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int /*WINAPI*/DPSCClearCard(
            [In, MarshalAs(UnmanagedType.LPWStr)] string readerName,
            IntPtr pin,
            bool clearAll);
		/// <summary>
		/// SizeParamIndex 3 is zero-based and names pdwNumber (szUserName is 0, NameType 1, ulTypes
		/// 2). The marshaler builds that many 540-byte elements into the managed array and frees
		/// the native block with CoTaskMemFree.
		/// </summary>
		[DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int /*WINAPI*/DPSCGetEnrolledCards(
			[In, MarshalAs(UnmanagedType.LPWStr)] string szUserName,
			int NameType,
			[In] DP_eCE_Type ulTypes,
			out int pdwNumber,
			[Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] out DPCE_ENROLLEDCARDINFO[] ppEnrolled);
        #endregion Smart Card API

        #region Token API
		[DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int /*WINAPI*/DPSCTokenAuthenticate(
			uint hOperation,
            [In, MarshalAs(UnmanagedType.LPWStr)] string szReaderName,
            IntPtr szPIN);
		[DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int /*WINAPI*/DPSCTokenIdentify(
			[In, MarshalAs(UnmanagedType.LPWStr)] string szReaderName,
            int NameType,
			[Out, MarshalAs(UnmanagedType.BStr)] out string pbsUserName);
		[DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int /*WINAPI*/DPSCTokenEnroll(
            uint hOperation,
            [In, MarshalAs(UnmanagedType.LPWStr)] string szReaderName,
            [In, MarshalAs(UnmanagedType.LPWStr)] string szTokenNickName,
            IntPtr szPIN,
            out Guid pTokenId);
        /// <summary>
        /// The byte array crosses as a bare pointer with no length, so cbInData carries the count
        /// and must agree with it.
        /// </summary>
        [DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int /*WINAPI*/DPSCIsTokenEnrolled(
            [In, MarshalAs(UnmanagedType.LPWStr)] string szReaderName,
            int cbInData,
            byte[] pbInData,
            out Guid pTokenId);
        /// <summary>
        /// [In] ref hands over the Guid's address only; nothing is copied back.
        /// </summary>
        [DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int /*WINAPI*/DPSCDeleteToken(
            uint hOperation,
            [In] ref Guid TokenId,
            [In] DP_eCE_Type ulTypes);
        #endregion Token API

        #region Platform Credential API
        [DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int /*WINAPI*/DPSC_VSCEnroll(
            uint hOperation,
            IntPtr szPIN,
            out Guid pTokenId);
        [DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int /*WINAPI*/DPSC_VSCAuthenticate(
            uint hOperation,
            IntPtr szPIN);
        [DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int /*WINAPI*/DPSC_VSCIsEnrolled(uint hOperation);
        [DllImport("DPSCApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int /*WINAPI*/DPSC_VSCDestroy(uint hOperation);
        #endregion Platform Credential API
    }
#pragma warning restore IDE1006  // Missing Prefix 'm_' or Suffix '_' on instance field name
}
