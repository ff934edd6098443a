/*
 * Decides whether a user account has administrator rights. IsAdministrator prefers the UPN,
 * building a Windows identity and looking for the built-in Administrators group SID among its
 * claims. With no UPN it falls back to the SAM name, reading level-11 account data from the local
 * machine through NetUserGetInfo and checking the privilege level.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Security.Principal;
using NorteNor.Interop;

namespace NorteNor.OBVIZA.Management
{
    internal static class UserNameExtensions
    {
        #region Inner classes

        /// <summary>
        /// Managed mirror of the level-11 record NetUserGetInfo returns; the sequential field order
        /// must match the native layout because Marshal.PtrToStructure reads it field by field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct USER_INFO_11
        {
            internal IntPtr name;
            internal IntPtr comment;
            internal IntPtr usr_comment;
            internal IntPtr full_name;
            internal int priv;
            internal int auth_flags;
            internal float password_age;
            internal IntPtr home_dir;
            internal IntPtr parms;
            internal float last_logon;
            internal float last_logoff;
            internal float bad_pw_count;
            internal float num_logons;
            internal IntPtr logon_server;
            internal float country_code;
            internal IntPtr workstations;
            internal float max_storage;
            internal float units_per_week;
            internal IntPtr logon_hours;
            internal float code_page;
        }

        /// <summary>
        /// Returns 0 on success and allocates the buffer behind BufPtr, which the caller must
        /// release with NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int NetUserGetInfo(IntPtr ServerName,
            [MarshalAs(UnmanagedType.LPWStr)] string UserName,
            int level,
            out IntPtr BufPtr);

        [DllImport("Netapi32.dll", SetLastError = true)]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        #endregion

        #region Public methods

        public static bool IsAdministrator(this IUserName userName)
        {
            if (userName == null) throw new ArgumentNullException("userName");

            // A null or empty UPN selects the SAM path, even when SamName itself is null.
            return !string.IsNullOrEmpty(userName.UpnName)
                ? IsAdministratorUpn(userName.UpnName)
                : IsAdministratorSam(userName.SamName);
        }

        #endregion

        #region Private methods

        private static bool IsAdministratorUpn(string upnName)
        {
            try {
                // WindowsIdentity holds a token handle, so the using block disposes it once the
                // claim check is done.
                using (var winid = new WindowsIdentity(upnName)) {
                    return winid.Claims.Any(p => p.Value == "S-1-5-32-544" /*WindowsBuiltInRole.Administrator*/);
                }
            }
            catch (System.Security.SecurityException) {
                // See http://stackoverflow.com/questions/961943/new-windowsidentityupn-raises-securityexception
                return false;
            }
        }

        private static bool IsAdministratorSam(string samName)
        {
            var bufPtr = IntPtr.Zero;
            try {
                // A zero server pointer queries the local computer, and level 11 matches
                // USER_INFO_11; any nonzero status, such as an unknown user, falls through to
                // false.
                if (0 == NetUserGetInfo(new IntPtr(0),
                    samName, 11, out bufPtr)) {
                    var userinfo = (USER_INFO_11) Marshal.PtrToStructure(bufPtr, typeof(USER_INFO_11));
                    // Level 2 is USER_PRIV_ADMIN, so guest (0) and user (1) accounts return false.
                    return userinfo.priv == 2;
                }
            }
            finally {
                // Runs even after the return inside try, so the buffer is never leaked; it stays
                // Zero when nothing was allocated.
                if (bufPtr != IntPtr.Zero) {
                    NetApiBufferFree(bufPtr);
                }
            }
            return false;
        }

        #endregion
    }
}
