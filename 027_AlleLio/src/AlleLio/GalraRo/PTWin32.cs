/*
 * Enables the shutdown privilege on the current process token and asks Windows to shut down or
 * restart the local computer through a platform-call wrapper class. ShutdownWindows first resolves
 * the privilege's LUID with GetLuid, then opens the process token and adjusts it. It calls
 * InitiateSystemShutdownEx only if each of those steps reports success. Each failure is written
 * through the inherited LogErrorMessage with the Win32 error code in hexadecimal, and the method
 * returns the success flag of the last step it reached.
 */
using System;
using System.Runtime.InteropServices;

using AlleLio.PTLog;


namespace AlleLio.GalraRo
{
    using ApiClass = ChpqPlatformSDKFun;

    /// <summary>
    /// Logs through its base class, and the constructor that takes a log instance is private, so
    /// outside code creates this class with the default constructor.
    /// </summary>
    [ComVisible(false)]
    public class PTWin32 : CPTLoggerValidator
    {
        /// <summary>
        /// Win32 attribute value that marks a privilege entry as enabled when it is passed to
        /// AdjustTokenPrivileges.
        /// </summary>
        private const uint SE_PRIVILEGE_ENABLED = 0x00000002;
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x00000020;

        public PTWin32() : base()
        {
        }


        private PTWin32(CPTLog log) : base(log)
        {
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="sMessage">Message string to display in the message box opened during the shutdown period.</param>
        /// <param name="dwTimeout">Message time-out period (in seconds).</param>
        /// <param name="bForceAppsClosed">Specifies whether user applications should be forced to close. If this flag is FALSE and at least one user application is running, InitiateSystemShutdownEx notifies the user to close the applications and returns without shutting the system down.</param>
        /// <param name="bRebootAfterShutdown">Specifies whether the computer should reboot after it shuts down.  If TRUE, the computer is rebooted after shutdown.  If FALSE, the computer is shut off after shutdown.</param>
        public bool ShutdownWindows(string sMessage, uint dwTimeout, bool bForceAppsClosed, bool bRebootAfterShutdown, uint dwReason)
        {
            // Holds the last Win32 error only for the log text and has no effect on the returned
            // value.
            uint iRet = uint.MaxValue;

            LUID luid;
            string sSeShutdownPrivilege = "SeShutdownPrivilege";
            bool bRet = GetLuid(sSeShutdownPrivilege, out luid);
            if (bRet)
            {
                // A privilege set with one entry, holding the shutdown privilege's LUID marked as
                // enabled.
                TOKEN_PRIVILEGES tokenPrivileges = new TOKEN_PRIVILEGES(1);
                tokenPrivileges.Privileges[0].Luid = luid;
                tokenPrivileges.Privileges[0].Attributes = SE_PRIVILEGE_ENABLED;

                IntPtr hProcess = ApiClass.GetCurrentProcess();
                IntPtr hToken = IntPtr.Zero;
                bRet = ApiClass.OpenProcessToken(hProcess, TOKEN_ADJUST_PRIVILEGES, ref hToken);
                if (bRet)
                {
                    // Whatever pointer UnmanagedData yields is released below with FreeHGlobal
                    // after the adjust and shutdown calls, whether or not they succeeded.
                    IntPtr pTokenPrivileges = tokenPrivileges.UnmanagedData;
                    if (hToken != IntPtr.Zero)
                    {
                        // Passing false leaves other privileges alone, and a zero length with null
                        // pointers means no previous state is returned, so only the enabled
                        // shutdown entry is applied.
                        bRet = ApiClass.AdjustTokenPrivileges(
                            hToken,
                            false,
                            pTokenPrivileges,
                            0,
                            IntPtr.Zero,
                            IntPtr.Zero
                            );
                        if (bRet)
                        {
                            // A null machine name targets the local computer, and dwReason is
                            // passed through as the shutdown reason code.
                            bRet = ApiClass.InitiateSystemShutdownEx(
                                null,
                                sMessage,
                                dwTimeout,
                                bForceAppsClosed,
                                bRebootAfterShutdown,
                                dwReason
                                );
                            if (!bRet)
                            {
                                // GetLastError is read straight after the failing call, so the
                                // logged code belongs to that call.
                                iRet = ApiClass.GetLastError();
                                LogErrorMessage(this.GetType().ToString(),
                                    "ShutdownWindows()",
                                    "InitiateSystemShutdownEx() failed.  Error == " + iRet.ToString("X"));
                            }
                        }
                        else
                        {
                            iRet = ApiClass.GetLastError();
                            LogErrorMessage(this.GetType().ToString(),
                                "ShutdownWindows()",
                                "AdjustTokenPrivileges() failed.  Error == " + iRet.ToString("X"));
                        }
                    }
                    else
                    {
                        LogErrorMessage(this.GetType().ToString(),
                            "ShutdownWindows()",
                            "OpenProcessToken() returned a NULL pointer.");
                    }
                    if (pTokenPrivileges != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pTokenPrivileges);
                    }
                    // Any exception from closing the token handle is swallowed, so cleanup cannot
                    // turn an already logged result into a throw.
                    try
                    {
                        ApiClass.CloseHandle(hToken);
                    }
                    catch { }
                }
                else
                {
                    iRet = ApiClass.GetLastError();
                    LogErrorMessage(this.GetType().ToString(),
                        "ShutdownWindows()",
                        "Could not open the current process token.  Error == " + iRet.ToString("X"));
                }
            }
            else
            {
                iRet = ApiClass.GetLastError();
                LogErrorMessage(this.GetType().ToString(),
                    "ShutdownWindows()",
                    "Could not retrieve the LUID for privilege, " + sSeShutdownPrivilege + ".  Error == " + iRet.ToString("X"));
            }

            // True only when every step, ending with InitiateSystemShutdownEx, reported success.
            return bRet;
        }


        /// <summary>
        /// Stages an LUID structure in unmanaged memory, passes that block to LookupPrivilegeValue
        /// for this machine's name and the given privilege name, reads the block back and frees it.
        /// </summary>
        public static bool GetLuid(string sPrivilegeName, out LUID luid)
        {
            luid = new LUID();
            string sMachineName = System.Environment.MachineName;
            IntPtr pLuid = Marshal.AllocHGlobal(Marshal.SizeOf((object)luid));
            if (pLuid != IntPtr.Zero)
            {
                Marshal.StructureToPtr((object)luid, pLuid, false);
            }
            bool bRet = ApiClass.LookupPrivilegeValue(sMachineName, sPrivilegeName, pLuid);
            if (pLuid != IntPtr.Zero)
            {
                Marshal.PtrToStructure(pLuid, (object)luid);
                Marshal.FreeHGlobal(pLuid);
            }
            else
            {
                // Without a buffer the lookup had nowhere to write, so the result is forced to
                // false.
                bRet = false;
            }
            return bRet;
        }
    }
}
