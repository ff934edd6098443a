/*
 * Asks Windows, through NetGetJoinInformation in Netapi32.dll, whether and how a computer is
 * joined to a domain or workgroup. GetJoinedDomain returns the joined name and the status, and
 * releases the API's buffer with NetApiBufferFree. IsSystemDomainMember builds on it for the local
 * machine. The overloads without a status or a computer name forward to the full overload, passing
 * null for the computer name.
 */
namespace AlleLio.GalraRo
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Principal;

    internal class DomainMembership
    {
        /// <summary>
        /// Matches the Win32 NERR_Success return value of 0 from NetGetJoinInformation.
        /// </summary>
        private const int ErrorSuccess = 0;

        // Methods
        [DllImport("Netapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// True only when a non-empty name comes back with status NetSetupDomainName; a workgroup
        /// name, with status 2, gives false.
        /// </summary>
        public static bool IsSystemDomainMember()
        {
            bool flag = false;
            NetJoinStatus unknown = NetJoinStatus.NetSetupUnknownStatus;

            // Get name of joined domain.
            string stJoinedDomain = GetJoinedDomain(null, ref unknown);
            if (((stJoinedDomain == null) || (stJoinedDomain.Length == 0)) == false)
            {
                if (unknown == NetJoinStatus.NetSetupDomainName)
                {
                    flag = true;
                }
            }
            return flag;
        }

        public static string GetJoinedDomain(string computerName)
        {
            NetJoinStatus status = NetJoinStatus.NetSetupUnknownStatus;
            return GetJoinedDomain(computerName, ref status);
        }

        public static string GetJoinedDomain(string computerName, ref NetJoinStatus JoinStatus)
        {
            // An empty computer name becomes null, which makes NetGetJoinInformation query the
            // local computer.
            if ((computerName != null) && (computerName.Length == 0))
            {
                computerName = null;
            }
            int iResult = 0;
            string sDomain = null;
            IntPtr pDomain = IntPtr.Zero;
            NetJoinStatus status = NetJoinStatus.NetSetupUnknownStatus;
            JoinStatus = NetJoinStatus.NetSetupUnknownStatus;
            try
            {
                iResult = NetGetJoinInformation(computerName, out pDomain, out status);
                if (iResult == ErrorSuccess)
                {
                    JoinStatus = status;
                    // Only workgroup and domain statuses carry a name to read; for other statuses
                    // the buffer is not read but is still freed below.
                    if ((status == NetJoinStatus.NetSetupWorkgroupName) || (status == NetJoinStatus.NetSetupDomainName))
                    {
                        sDomain = Marshal.PtrToStringUni(pDomain);
                    }
                }
            }
            finally
            {
                if (pDomain != IntPtr.Zero)
                {
                    NetApiBufferFree(pDomain);
                    pDomain = IntPtr.Zero;
                }
            }
            // When there is no name, whether from a failed call or an unjoined machine, the method
            // returns "" and resets the status to NetSetupUnknownStatus, so callers never receive
            // NetSetupUnjoined from it.
            if (sDomain == null)
            {
                sDomain = "";
                JoinStatus = NetJoinStatus.NetSetupUnknownStatus;
            }
            return sDomain;
        }

        public static string GetJoinedDomain()
        {
            return GetJoinedDomain(null);
        }

        /// <summary>
        /// The API allocates the buffer that domain points to, and GetJoinedDomain releases it with
        /// NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        private static extern int NetGetJoinInformation([In, MarshalAs(UnmanagedType.LPWStr)] string server, out IntPtr domain, out NetJoinStatus status);

        // Nested Types
        public enum NetJoinStatus
        {
            /// <summary>
            /// The values follow the Win32 NETSETUP_JOIN_STATUS enumeration returned by
            /// NetGetJoinInformation.
            /// </summary>
            NetSetupDomainName = 3,
            NetSetupUnjoined = 1,
            NetSetupUnknownStatus = 0,
            NetSetupWorkgroupName = 2
        }
    }
}
