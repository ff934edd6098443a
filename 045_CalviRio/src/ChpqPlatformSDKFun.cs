/*
 * Gathers Win32 P/Invoke declarations with the constants, enums and structs they take: registry
 * hive loading, DPAPI protection, named events, mutexes and file mappings, token privileges,
 * shutdown, service control, GDI screen copying and keyboard state. The class holds no state.
 * Handles and buffers returned by these calls belong to the caller and are released through
 * partner calls, many of them declared here, such as LocalFree, CloseHandle, RegCloseKey,
 * UnmapViewOfFile, DeleteDC and ReleaseDC. The registry imports and SHLoadIndirectString return
 * status codes rather than bool.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo
{
	[ComVisible(false)]
	public static class ChpqPlatformSDKFun
	{
		// DPAPI CryptProtectData flags (wincrypt.h)
		public const uint CRYPTPROTECT_UI_FORBIDDEN = 0x1;
		/// <summary>
		/// The flags combine by bitwise OR into dwFlags; for example UI_FORBIDDEN | LOCAL_MACHINE
		/// is 0x5, which fails instead of prompting and lets any user on the machine unprotect the
		/// result, not only the user who protected it.
		/// </summary>
		public const uint CRYPTPROTECT_LOCAL_MACHINE = 0x4;
		public const uint CRYPTPROTECT_AUDIT = 0x10;
		public const uint CRYPTPROTECT_VERIFY_PROTECTION = 0x40;
		// LogonUser provider (winbase.h)
		public const uint LOGON32_PROVIDER_DEFAULT = 0;

		/// <summary>
		/// ERROR_ACCOUNT_RESTRICTION is the last error a failed LogonUser reports when account
		/// restrictions, such as a blank password or logon-hour limits, block the logon.
		/// </summary>
		public enum SystemErrorCodes : uint
		{
			ERROR_ACCOUNT_RESTRICTION = 1327
		}

		// ***************************************************
		// Shlwapi.dll
		// http://msdn.microsoft.com/en-us/library/bb773384.aspx
		//
		[DllImport("Shlwapi.dll", CharSet=CharSet.Unicode)]
		public static extern uint SHLoadIndirectString(
			[MarshalAs(UnmanagedType.LPWStr)]
			string pszSource,
			StringBuilder pszOutBuf,
			[MarshalAs(UnmanagedType.U4)]
			uint cchOutBuf,
			IntPtr ppvReserved);
		// ***************************************************
		// Advapi32.dll
		//
		[DllImport("Advapi32.dll")]
		public static extern int RegNotifyChangeKeyValue(
			IntPtr hKey,
			bool bWatchSubtree,
			int dwNotifyFilter,
			IntPtr hEvent,
			bool fAsynchronous);
		/// <summary>
		/// hKey must be HKEY_USERS or HKEY_LOCAL_MACHINE, and the restore and backup privileges
		/// must be enabled first through OpenProcessToken, LookupPrivilegeValue and
		/// AdjustTokenPrivileges. The result is a Win32 error code, 0 on success.
		/// </summary>
		[DllImport("Advapi32.dll")]
		public static extern int RegLoadKey(
			IntPtr hKey,
			string lpSubKey,
			string lpFile);
		[DllImport("Advapi32.dll")]
		public static extern int RegUnLoadKey(IntPtr hKey, string lpSubKey);
		/// <summary>
		/// Loads a hive privately without those privileges; it is unloaded when phkResult is passed
		/// to RegCloseKey.
		/// </summary>
		[DllImport("Advapi32.dll")]
		public static extern int RegLoadAppKey(
			string lpFile,
			out IntPtr phkResult,
			int samDesired,
			uint dwOptions,
			uint Reserved);
		/// <summary>
		/// phkResult is valid only when the return value is 0 and must be closed with RegCloseKey.
		/// In asynchronous mode RegNotifyChangeKeyValue signals hEvent once per registration, so it
		/// has to be called again after each signal.
		/// </summary>
		[DllImport("Advapi32.dll")]
		public static extern int RegOpenKeyEx(
			IntPtr hKey,
			string lpSubKey,
			int ulOptions,
			int samDesired,
			out IntPtr phkResult);
		[DllImport("Advapi32.dll")]
		public static extern int RegCloseKey(IntPtr hKey);

		// ***************************************************
		// Crypt32.dll
		//
		[DllImport("Crypt32.dll", CharSet=CharSet.Unicode)]
		public static extern bool CryptUnprotectData(
			ref DATA_BLOB pDataIn,
			out IntPtr ppszDataDescr,
			ref DATA_BLOB pOptionalEntropy,
			IntPtr pvReserved,
			IntPtr pPromptStruct,
			[MarshalAs(UnmanagedType.U4)]
			uint dwFlags,
			out DATA_BLOB pDataOut);
		/// <summary>
		/// The entropy blob given here must be passed again to CryptUnprotectData. The system
		/// allocates pDataOut.pbData, which is freed with LocalFree, as are the outputs of
		/// CryptUnprotectData, including ppszDataDescr.
		/// </summary>
		[DllImport("Crypt32.dll", CharSet=CharSet.Unicode)]
		public static extern bool CryptProtectData(
			ref DATA_BLOB pDataIn,
			[MarshalAs(UnmanagedType.LPWStr)]
			string szDataDescr,
			ref DATA_BLOB pOptionalEntropy,
			IntPtr pReserved,
			IntPtr pPromptStruct,
			[MarshalAs(UnmanagedType.U4)]
			uint dwFlags,
			out DATA_BLOB pDataOut);

		// ***************************************************
		// msvcrt.dll
		//
		[DllImport("msvcrt.dll")]
		public static extern IntPtr memset(IntPtr dest, int c, int count);
		[DllImport("msvcrt.dll")]
		public static extern int	memcpy(IntPtr dest, IntPtr src, int count);
		/// <summary>
		/// These calls work on raw addresses, so count must fit within both buffers; memcpy_s
		/// returns nonzero instead of copying when count exceeds numberOfElements.
		/// </summary>
		[DllImport("msvcrt.dll")]
		public static extern int	memcpy_s(IntPtr dest, int numberOfElements, IntPtr src, int count);

		// ***************************************************
		// Kernel32.dll
		//
		[DllImport("Kernel32.dll")]
		public static extern IntPtr LocalFree(IntPtr hMem);
		/// <summary>
		/// uBytes is pointer-sized; with LMEM_ZEROINIT (0x40) the block starts zeroed. A zero
		/// return means failure, and LocalFree returns IntPtr.Zero on success.
		/// </summary>
		[DllImport("Kernel32.dll")]
		public static extern IntPtr LocalAlloc(
			[MarshalAs(UnmanagedType.U4)]
			uint uFlags,
			[MarshalAs(UnmanagedType.SysUInt)]
			IntPtr uBytes);
		/// <summary>
		/// The 64-bit offset is split into halves, so offset 0x100000000 is high 1, low 0. It must
		/// be a multiple of SYSTEM_INFO.dwAllocationGranularity, and a byte count of 0 maps to the
		/// end of the mapping.
		/// </summary>
		[DllImport("Kernel32.dll")]
		public static extern IntPtr MapViewOfFile(
			IntPtr hFileMappingObject,
			[MarshalAs(UnmanagedType.U4)]
			uint dwDesiredAccess,
			[MarshalAs(UnmanagedType.U4)]
			uint dwFileOffsetHigh,
			[MarshalAs(UnmanagedType.U4)]
			uint dwFileOffsetLow,
			[MarshalAs(UnmanagedType.U4)]
			int dwNumberOfBytesToMap);
		[DllImport("Kernel32.dll")]
		public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);
		[DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
		public static extern IntPtr OpenFileMapping(
			[MarshalAs(UnmanagedType.U4)]
			uint dwDesiredAccess,
			bool bInheritHandle,
			[MarshalAs(UnmanagedType.LPWStr)]
			string lpName);
		/// <summary>
		/// An hFile of new IntPtr(-1) backs the mapping with the paging file and needs a nonzero
		/// size, for example 4096 bytes as high 0, low 4096. If lpName already exists, that mapping
		/// is returned and the last error is ERROR_ALREADY_EXISTS.
		/// </summary>
		[DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
		public static extern IntPtr CreateFileMapping(
			IntPtr hFile,
			IntPtr lpAttributes,
			[MarshalAs(UnmanagedType.U4)]
			uint flProtect,
			[MarshalAs(UnmanagedType.U4)]
			uint dwMaximumSizeHigh,
			[MarshalAs(UnmanagedType.U4)]
			uint dwMaximumSizeLow,
			[MarshalAs(UnmanagedType.LPWStr)]
			string lpName);
		[DllImport("Kernel32.dll")]
		public static extern bool CloseHandle(IntPtr hObject);
		[DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
		public static extern IntPtr OpenEvent(
			[MarshalAs(UnmanagedType.U4)]
			uint dwDesiredAccess,
			bool bInheritHandle,
			[MarshalAs(UnmanagedType.LPWStr)]
			string lpName);
		/// <summary>
		/// With bManualReset false, each signal releases one waiter and the event resets itself;
		/// with true, it stays signaled until ResetEvent.
		/// </summary>
		[DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
		public static extern IntPtr CreateEvent(
			IntPtr lpEventAttributes,
			bool bManualReset,
			bool bInitialState,
			[MarshalAs(UnmanagedType.LPWStr)]
			string lpName);
		[DllImport("Kernel32.dll")]
		public static extern bool SetEvent(IntPtr hEvent);
		[DllImport("Kernel32.dll")]
		public static extern bool SetEvent(Microsoft.Win32.SafeHandles.SafeWaitHandle hEvent);
		[DllImport("Kernel32.dll")]
		public static extern bool ResetEvent(IntPtr hEvent);
		[DllImport("Kernel32.dll")]
		public static extern bool ResetEvent(Microsoft.Win32.SafeHandles.SafeWaitHandle hEvent);
		[DllImport("Kernel32.dll")]
		[Obsolete("Win32 documentation states that this should not be used")]
		public static extern bool PulseEvent(IntPtr hEvent);
		[DllImport("Kernel32.dll")]
		[Obsolete("Win32 documentation states that this should not be used")]
		public static extern bool PulseEvent(Microsoft.Win32.SafeHandles.SafeWaitHandle hEvent);
		/// <summary>
		/// If the name already exists, the existing mutex is opened and bInitialOwner is ignored,
		/// so ownership must be taken by waiting.
		/// </summary>
		[DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
		public static extern IntPtr CreateMutex(
			IntPtr lpMutexAttributes,
			bool bInitialOwner,
			[MarshalAs(UnmanagedType.LPWStr)]
			string lpName);
		[DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
		public static extern IntPtr OpenMutex(
			[MarshalAs(UnmanagedType.U4)]
			uint dwDesiredAccess,
			bool bInheritHandle,
			[MarshalAs(UnmanagedType.LPWStr)]
			string lpName);
		[DllImport("Kernel32.dll")]
		public static extern bool ReleaseMutex(IntPtr hMutex);
		/// <summary>
		/// Returns 0 when signaled, 0x80 when a mutex owner exited without releasing it, 0x102 on
		/// timeout and 0xFFFFFFFF on failure; dwMilliseconds 0xFFFFFFFF waits without limit.
		/// </summary>
		[DllImport("Kernel32.dll")]
		public static extern uint WaitForSingleObject(
			IntPtr hHandle,
			[MarshalAs(UnmanagedType.U4)]
			uint dwMilliseconds);
		[DllImport("Kernel32.dll")]
		public static extern uint WaitForSingleObjectEx(
			IntPtr hHandle,
			[MarshalAs(UnmanagedType.U4)]
			uint dwMilliseconds,
			bool bAlertable);
		[DllImport("Kernel32.dll")]
		public static extern uint GetLastError();
		// ***************************************************
		// User32.dll
		//
		[DllImport("User32.dll")]
		public static extern uint SendMessage(
			IntPtr hWnd,
			[MarshalAs(UnmanagedType.U4)]
			uint Msg,
			IntPtr wParam,
			IntPtr lParam);

		// ***************************************************
		// Advapi32.dll
		//
		[DllImport("Advapi32.dll", CharSet=CharSet.Unicode)]
		public static extern bool LogonUser(
			[MarshalAs(UnmanagedType.LPTStr)]
			string lpszUsername,
			[MarshalAs(UnmanagedType.LPTStr)]
			string lpszDomain,
			IntPtr lpszPassword,
			[MarshalAs(UnmanagedType.U4)]
			uint dwLogonType,
			[MarshalAs(UnmanagedType.U4)]
			uint dwLogonProvider,
			out IntPtr phToken);

		/// <summary>
		/// uFlags is one EWX_FLAGS action, optionally ORed with EWX_FORCE or EWX_FORCEIFHUNG, and
		/// dwReason ORs SHTDN_REASON parts. For example EWX_REBOOT | EWX_FORCE is 0x6, and PLANNED
		/// | MAJOR_APPLICATION | MINOR_MAINTENANCE is 0x80040001.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern bool ExitWindowsEx(
			[MarshalAs(UnmanagedType.U4)]
			uint uFlags,
			[MarshalAs(UnmanagedType.U4)]
			uint dwReason);
		[ComVisible(false)]
		public enum EWX_FLAGS : uint
		{
			EWX_LOGOFF            = 0x00000000,
			EWX_SHUTDOWN          = 0x00000001,
			EWX_REBOOT            = 0x00000002,
			EWX_POWEROFF          = 0x00000008,
			EWX_RESTARTAPPS       = 0x00000040,
			EWX_FORCE             = 0x00000004,
			EWX_FORCEIFHUNG       = 0x00000010,
		}

		/// <summary>
		/// The flags sit in the top bits, the major reason in the third byte and the minor reason
		/// in the low word; several names share 0.
		/// </summary>
		[ComVisible(false)]
		public enum SHTDN_REASON : uint
		{
			SHTDN_REASON_FLAG_USER_DEFINED    = 0x40000000,
			SHTDN_REASON_FLAG_PLANNED         = 0x80000000,
			SHTDN_REASON_MAJOR_OTHER          = 0x00000000,
			SHTDN_REASON_MAJOR_NONE           = 0x00000000,
			SHTDN_REASON_MAJOR_HARDWARE       = 0x00010000,
			SHTDN_REASON_MAJOR_OPERATINGSYSTEM = 0x00020000,
			SHTDN_REASON_MAJOR_SOFTWARE       = 0x00030000,
			SHTDN_REASON_MAJOR_APPLICATION    = 0x00040000,
			SHTDN_REASON_MAJOR_SYSTEM         = 0x00050000,
			SHTDN_REASON_MAJOR_POWER          = 0x00060000,
			SHTDN_REASON_MAJOR_LEGACY_API     = 0x00070000,
			SHTDN_REASON_MINOR_OTHER          = 0x00000000,
			SHTDN_REASON_MINOR_NONE           = 0x000000ff,
			SHTDN_REASON_MINOR_MAINTENANCE    = 0x00000001,
			SHTDN_REASON_MINOR_INSTALLATION   = 0x00000002,
			SHTDN_REASON_MINOR_UPGRADE        = 0x00000003,
			SHTDN_REASON_MINOR_RECONFIG       = 0x00000004,
			SHTDN_REASON_MINOR_HUNG           = 0x00000005,
			SHTDN_REASON_MINOR_UNSTABLE       = 0x00000006,
			SHTDN_REASON_MINOR_DISK           = 0x00000007,
			SHTDN_REASON_MINOR_PROCESSOR      = 0x00000008,
			SHTDN_REASON_MINOR_NETWORKCARD    = 0x00000009,
			SHTDN_REASON_MINOR_POWER_SUPPLY   = 0x0000000a,
			SHTDN_REASON_MINOR_CORDUNPLUGGED  = 0x0000000b,
			SHTDN_REASON_MINOR_ENVIRONMENT    = 0x0000000c,
			SHTDN_REASON_MINOR_HARDWARE_DRIVER= 0x0000000d,
			SHTDN_REASON_MINOR_OTHERDRIVER    = 0x0000000e,
			SHTDN_REASON_MINOR_BLUESCREEN     = 0x0000000F,
			SHTDN_REASON_MINOR_SERVICEPACK    = 0x00000010,
			SHTDN_REASON_MINOR_HOTFIX         = 0x00000011,
			SHTDN_REASON_MINOR_SECURITYFIX    = 0x00000012,
			SHTDN_REASON_MINOR_SECURITY       = 0x00000013,
			SHTDN_REASON_MINOR_NETWORK_CONNECTIVITY = 0x00000014,
			SHTDN_REASON_MINOR_WMI            = 0x00000015,
			SHTDN_REASON_MINOR_SERVICEPACK_UNINSTALL = 0x00000016,
			SHTDN_REASON_MINOR_HOTFIX_UNINSTALL = 0x00000017,
			SHTDN_REASON_MINOR_SECURITYFIX_UNINSTALL = 0x00000018,
			SHTDN_REASON_MINOR_MMC            = 0x00000019,
			SHTDN_REASON_MINOR_SYSTEMRESTORE    = 0x0000001A,
			SHTDN_REASON_MINOR_TERMSRV        = 0x00000020,
			SHTDN_REASON_MINOR_DC_PROMOTION   = 0x00000021,
			SHTDN_REASON_MINOR_DC_DEMOTION    = 0x00000022,
		}

		/// <summary>
		/// A null lpMachineName means the local computer, and dwTimeout is in seconds, during which
		/// lpMessage is shown. The shutdown privilege must be enabled.
		/// </summary>
		[DllImport("Advapi32.dll", CharSet=CharSet.Unicode)]
		public static extern bool InitiateSystemShutdownEx(
			string lpMachineName,
			string lpMessage,
			[MarshalAs(UnmanagedType.U4)]
			uint dwTimeout,
			bool bForceAppsClosed,
			bool bRebootAfterShutdown,
			[MarshalAs(UnmanagedType.U4)]
			uint dwReason);
		
		/// <summary>
		/// A true return can still leave privileges unassigned; the last error is then
		/// ERROR_NOT_ALL_ASSIGNED (1300).
		/// </summary>
		[DllImport("Advapi32.dll")]
		public static extern bool AdjustTokenPrivileges(
			IntPtr TokenHandle,
			bool DisableAllPrivileges,
			IntPtr NewState,
			[MarshalAs(UnmanagedType.U4)]
			uint BufferLength,
			IntPtr PreviousState,
			IntPtr ReturnLength);
		[DllImport("Advapi32.dll")]
		public static extern bool LookupPrivilegeValue(
			string lpSystemName,
			string lpName,
			IntPtr lpLuid);
		[DllImport("Advapi32.dll")]
		public static extern bool OpenProcessToken(
			IntPtr ProcessHandle,
			[MarshalAs(UnmanagedType.U4)]
			uint DesiredAccess,
			ref IntPtr TokenHandle);
		/// <summary>
		/// This is usually called twice: first with a zero buffer, which fails but sets
		/// ReturnLength, then with a buffer of that size. An elevation-type query fills 4 bytes
		/// holding a TOKEN_ELEVATION_TYPE value.
		/// </summary>
		[DllImport("Advapi32.dll")]
		public static extern bool GetTokenInformation(
			IntPtr TokenHandle,
			TOKEN_INFORMATION_CLASS TokenInformationClass,
			IntPtr TokenInformation,
			[MarshalAs(UnmanagedType.U4)]
			uint TokenInformationLength,
			ref uint ReturnLength);
		// ***************************************************
		// Kernel32.dll
		//
		[DllImport("Kernel32.dll")]
		public static extern IntPtr GetCurrentProcess();
		[DllImport("Kernel32.dll")]
		public static extern uint GetCurrentProcessId();
		[DllImport("Kernel32.dll")]
		public static extern IntPtr OpenProcess(
			uint dwDesiredAccess,
			bool bInheritHandle,
			uint dwProcessId);

		/// <summary>
		/// On success it returns the length without the null terminator; if the buffer is too
		/// small, it returns the size needed including the null. For a 20-character path and a
		/// 10-character buffer it returns 21, and a retry with capacity 21 returns 20.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern uint GetLongPathName(
			string lpszShortPath,
			StringBuilder lpszLongPath,
			uint cchBuffer);
		[DllImport("kernel32.dll")]
		public static extern uint GetShortPathName(
			string lpszLongPath,
			StringBuilder lpszShortPatch,
			uint cchBuffer);

		// ***************************************************
		// gdi32.dll
		//
		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);
		/// <summary>
		/// A screen copy runs GetDC, CreateCompatibleDC, CreateDIBSection, SelectObject, then
		/// BitBlt with SRCCOPY (0x00CC0020). Cleanup runs in reverse: reselect the old object,
		/// DeleteObject, DeleteDC, ReleaseDC.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetDC(IntPtr hwnd);
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hwnd,IntPtr hdc);
		[DllImport("gdi32.dll")]
		public static extern int DeleteDC(IntPtr hdc);
		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc,IntPtr hgdiobj);
		[DllImport("gdi32.dll")]
		public static extern int BitBlt(IntPtr hdcDst,int xDst, int yDst,int w, int h,IntPtr hdcSrc, int xSrc, int ySrc,int rop);
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO bmi, uint Usage,out IntPtr bits, IntPtr hSection, uint dwOffset);

		// ***************************************************
		// User32.dll
		//
		[DllImport("User32.dll")]
		public static extern uint GetKeyboardLayout(uint idThread);

		// ***************************************************
		// Advapi32.dll
		//
		[DllImport("Advapi32.dll")]
		public static extern bool SetServiceStatus(IntPtr hServiceStatus,ref stSERVICE_STATUS lpServiceStatus);
		/// <summary>
		/// The buffer needs capacity for at least 9 characters: eight hex digits plus the null.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern bool GetKeyboardLayoutName(
			[Out] StringBuilder pwszKLID);
		[DllImport("Kernel32.dll")]
		public static extern bool SetProcessDEPPolicy(
			uint dwFlags);

		/// <summary>
		/// The high bit means the key is down and the low bit means it is toggled; 0x8001 passes
		/// both (state &amp; 0x8000) != 0 and (state &amp; 1) != 0.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern ushort GetKeyState(
			int nVirtKey);

		// ***************************************************
		// Advapi32.dll
		//
		[DllImport("Advapi32.dll", CharSet=CharSet.Unicode)]
		public static extern bool ChangeServiceConfig2(
			System.Runtime.InteropServices.SafeHandle hService,
			[MarshalAs(UnmanagedType.U4)]
			uint dwInfoLevel,
			IntPtr lpInfo);
		/// <summary>
		/// A value of 0xFFFFFFFF in a numeric field, or null in a string, leaves that setting
		/// unchanged.
		/// </summary>
		[DllImport("Advapi32.dll")]
		public static extern bool ChangeServiceConfig(
			System.Runtime.InteropServices.SafeHandle hService,
			[MarshalAs(UnmanagedType.U4)]
			uint dwServiceType,
			[MarshalAs(UnmanagedType.U4)]
			uint dwStartType,
			[MarshalAs(UnmanagedType.U4)]
			uint dwErrorControl,
			[MarshalAs(UnmanagedType.LPTStr)]
			string lpBinaryPathName,
			[MarshalAs(UnmanagedType.LPTStr)]
			string lpLoadOrderGroup,
			IntPtr lpdwTagId,
			[MarshalAs(UnmanagedType.LPTStr)]
			string lpDependencies,
			[MarshalAs(UnmanagedType.LPTStr)]
			string lpServiceStartName,
			[MarshalAs(UnmanagedType.LPTStr)]
			string lpPassword,
			[MarshalAs(UnmanagedType.LPTStr)]
			string lpDisplayName);
		/// <summary>
		/// The service is only marked for deletion; it is removed once it has stopped and all
		/// handles to it are closed.
		/// </summary>
		[DllImport("Advapi32.dll")]
		public static extern bool DeleteService(IntPtr hService);
		[DllImport("Advapi32.dll")]
		public static extern IntPtr OpenService(
			IntPtr hSvcCntrlMgr,
			string sServiceName,
			[MarshalAs(UnmanagedType.U4)]
			uint dwDesiredAccess);
		[DllImport("Advapi32.dll")]
		public static extern IntPtr OpenSCManager(
			[MarshalAs(UnmanagedType.LPWStr)]
			string sMachineName,
			[MarshalAs(UnmanagedType.LPWStr)]
			string sDatabaseName,
			[MarshalAs(UnmanagedType.U4)]
			uint dwDesiredAccess);

		[ComVisible(false)] public enum SC_ACTION_TYPE : uint
		{
			SC_ACTION_NONE        = 0,
			SC_ACTION_REBOOT      = 2,
			SC_ACTION_RESTART     = 1,
			SC_ACTION_RUN_COMMAND = 3
		}

		[ComVisible(false)]
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		public struct SC_ACTION
		{
			[MarshalAs(UnmanagedType.U4)]
			public SC_ACTION_TYPE Type;
			[MarshalAs(UnmanagedType.U4)]
			public uint Delay;
		};

		/// <summary>
		/// lpsaActions points to cActions consecutive 8-byte SC_ACTION entries; three actions take
		/// a 24-byte block at offsets 0, 8 and 16. That block must outlive the ChangeServiceConfig2
		/// call.
		/// </summary>
		[ComVisible(false)]
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		public struct SERVICE_FAILURE_ACTIONS
		{
			[MarshalAs(UnmanagedType.U4)]
			public uint dwResetPeriod;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpRebootMsg;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpCommand;
			[MarshalAs(UnmanagedType.U4)]
			public uint cActions;
			public IntPtr lpsaActions;
		};

		/// <summary>
		/// Three fields are pointer-sized, so the struct is 36 bytes in a 32-bit process and 48
		/// bytes in a 64-bit one.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		public struct SYSTEM_INFO
		{
			[MarshalAs(UnmanagedType.U2)]
			public ushort wProcessorArchitecture; 
			[MarshalAs(UnmanagedType.U2)]
			public ushort wReserved;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwPageSize;
			public IntPtr lpMinimumApplicationAddress; 
			public IntPtr lpMaximumApplicationAddress; 
			public IntPtr dwActiveProcessorMask;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwNumberOfProcessors;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwProcessorType;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwAllocationGranularity;
			[MarshalAs(UnmanagedType.U2)]
			public ushort wProcessorLevel;
			[MarshalAs(UnmanagedType.U2)]
			public ushort wProcessorRevision;
		}
		[DllImport("Kernel32.dll")]
		public static extern void GetSystemInfo(ref SYSTEM_INFO lpSystemInfo);
	}
}
